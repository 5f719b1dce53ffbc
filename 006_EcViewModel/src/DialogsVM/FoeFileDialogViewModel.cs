using System.Windows.Input;
using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits the folder that FoE file transfers read from and write to.
    /// </summary>
    public class FoeFileDialogViewModel : DialogViewModelBase
    {
        private string _folder;
        private RelayCommand _browseFolderCommand;

        public FoeFileDialogViewModel(MainDialogViewModel mainDialogVm)
        {
        }

        public string Folder
        {
            get { return _folder; }
            set
            {
                if (_folder == value)
                    return;
                _folder = value;
                OnPropertyChanged("Folder");
            }
        }

        public ICommand BrowseFolderCommand
        {
            get { return _browseFolderCommand ?? (_browseFolderCommand = new RelayCommand(param => Folder = BrowseFolder(this, Folder))); }
        }

        /// <summary>
        /// Shows the folder browser starting at the folder; returns the chosen folder, or the given
        /// one when the browser is cancelled.
        /// </summary>
        internal static string BrowseFolder(ViewModelBase owner, string folder)
        {
            var dialog = new FolderBrowserDialogViewModel { SelectedPath = folder ?? string.Empty };
            if (!ServiceLocator.Resolve<IDialogService>().ShowFolderBrowserDialog(owner, dialog))
                return folder;
            return dialog.SelectedPath;
        }
    }
}
