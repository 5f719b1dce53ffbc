namespace EcViewModel.DialogService
{
    /// <summary>
    /// An XPS file to show in the print preview.
    /// </summary>
    public class PrintPreviewDialogViewModel
    {
        public string Title { get; set; }

        public string FileName { get; set; }
    }
}
