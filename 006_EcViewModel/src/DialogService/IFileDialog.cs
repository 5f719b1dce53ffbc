namespace EcViewModel.DialogService
{
    /// <summary>
    /// The settings and results shared by the open and save file dialogs.
    /// </summary>
    public interface IFileDialog
    {
        bool AddExtension { get; set; }
        bool CheckFileExists { get; set; }
        bool CheckPathExists { get; set; }
        string DefaultExt { get; set; }
        string FileName { get; set; }
        /// <summary>
        /// With Multiselect every chosen file is here; FileName holds the first.
        /// </summary>
        string[] FileNames { get; set; }
        string Filter { get; set; }
        string InitialDirectory { get; set; }
        bool RestoreDirectory { get; set; }
        string Title { get; set; }
    }

    public interface IOpenFileDialog : IFileDialog
    {
        bool Multiselect { get; set; }
    }

    public interface ISaveFileDialog : IFileDialog
    {
        bool OverwritePrompt { get; set; }
        bool CreatePrompt { get; set; }
    }

    /// <summary>
    /// Not an IFileDialog; the folder browser shares none of the file settings.
    /// </summary>
    public interface IFolderBrowserDialog
    {
        string Description { get; set; }
        string SelectedPath { get; set; }
        bool ShowNewFolderButton { get; set; }
    }
}
