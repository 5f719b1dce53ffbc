using System.IO;
using System.Windows.Input;
using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits the project template: the configuration file whose slaves replace matching scanned or
    /// appended slaves, whether it is used, and whether the revision must match.
    /// </summary>
    public class ProjectTemplateDialogViewModel : DialogViewModelBase
    {
        private string _projectTemplatePath;
        private RelayCommand _browseCommand;

        public ProjectTemplateDialogViewModel(MainDialogViewModel mainDialogVm)
        {
        }

        public string ProjectTemplatePath
        {
            get { return _projectTemplatePath; }
            set
            {
                if (_projectTemplatePath == value)
                    return;
                _projectTemplatePath = value;
                OnPropertyChanged("ProjectTemplatePath");
            }
        }

        public bool Activate { get; set; }

        public bool IgnoreRevision { get; set; }

        public ICommand BrowseCommand
        {
            get { return _browseCommand ?? (_browseCommand = new RelayCommand(param => Browse())); }
        }

        public override bool CanOk
        {
            get { return !Activate || !string.IsNullOrEmpty(ProjectTemplatePath); }
        }

        private void Browse()
        {
            var dialog = new OpenFileDialogViewModel
            {
                FileName = ProjectTemplatePath ?? string.Empty,
                Filter = "*.ecc|*.ecc"
            };
            if (ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(this, dialog))
                ProjectTemplatePath = dialog.FileName;
        }

        /// <summary>
        /// Opens the template as the project. The change baseline is kept, so the loaded template
        /// counts as unsaved changes. False when the file does not exist or does not load.
        /// </summary>
        public static bool LoadProjectTemplate(MainDialogViewModel mainDialogVm, string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;
            return mainDialogVm.LoadConfiguration(path, false);
        }
    }
}
