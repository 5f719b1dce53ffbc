namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits the name of a trace variable, or of a filter when Filter is set.
    /// </summary>
    public class TraceVariableEditDialogViewModel : DialogViewModelBase
    {
        public string Name { get; set; }

        public bool EditMode { get; set; }

        public bool Filter { get; set; }

        public override bool CanOk
        {
            get { return !string.IsNullOrEmpty(Name); }
        }
    }
}
