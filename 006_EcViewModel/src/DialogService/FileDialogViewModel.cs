namespace EcViewModel.DialogService
{
    /// <summary>
    /// Settings of an open file dialog, with the defaults of the Windows dialog.
    /// </summary>
    public class OpenFileDialogViewModel : IOpenFileDialog
    {
        /// <summary>
        /// Strings start empty rather than null. FileNames stays null until a dialog copies its
        /// result back. RestoreDirectory and Multiselect start false.
        /// </summary>
        public OpenFileDialogViewModel()
        {
            AddExtension = true;
            CheckFileExists = true;
            CheckPathExists = true;
            DefaultExt = string.Empty;
            FileName = string.Empty;
            Filter = string.Empty;
            InitialDirectory = string.Empty;
            Title = string.Empty;
        }

        public bool AddExtension { get; set; }
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; }
        public string DefaultExt { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Null until a shown dialog writes the chosen names back.
        /// </summary>
        public string[] FileNames { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public bool RestoreDirectory { get; set; }
        public string Title { get; set; }
        public bool Multiselect { get; set; }
    }

    /// <summary>
    /// Settings of a save file dialog, with the defaults of the Windows dialog.
    /// </summary>
    public class SaveFileDialogViewModel : ISaveFileDialog
    {
        /// <summary>
        /// CheckFileExists stays false, so a new file name can be entered. OverwritePrompt asks
        /// before an existing file is replaced.
        /// </summary>
        public SaveFileDialogViewModel()
        {
            AddExtension = true;
            CheckPathExists = true;
            DefaultExt = string.Empty;
            FileName = string.Empty;
            Filter = string.Empty;
            InitialDirectory = string.Empty;
            Title = string.Empty;
            OverwritePrompt = true;
        }

        public bool AddExtension { get; set; }
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; }
        public string DefaultExt { get; set; }
        public string FileName { get; set; }
        public string[] FileNames { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public bool RestoreDirectory { get; set; }
        public string Title { get; set; }
        public bool OverwritePrompt { get; set; }
        public bool CreatePrompt { get; set; }
    }

    /// <summary>
    /// Settings of a folder browser dialog.
    /// </summary>
    public class FolderBrowserDialogViewModel : IFolderBrowserDialog
    {
        /// <summary>
        /// Starts with an empty path and allows creating a new folder.
        /// </summary>
        public FolderBrowserDialogViewModel()
        {
            Description = string.Empty;
            SelectedPath = string.Empty;
            ShowNewFolderButton = true;
        }

        public string Description { get; set; }
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; }
    }
}
