using System.Windows.Input;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits where and how the pcap recording is written: folder, file name parts, format and when
    /// a new file is started.
    /// </summary>
    public class PcapFileDialogViewModel : DialogViewModelBase
    {
        private string _folder;
        private RelayCommand _browseFolderCommand;

        public PcapFileDialogViewModel(MainDialogViewModel mainDialogVm)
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

        public string BaseFileName { get; set; }
        public bool AddDateToFileName { get; set; }
        public bool AddTimeToFileName { get; set; }
        public bool UsePcap { get; set; }
        public bool UsePcapng { get; set; }
        public bool CreateNewFiles { get; set; }
        public bool UsePackets { get; set; }
        public bool UseMegabytes { get; set; }
        public uint NumOfPackets { get; set; }
        public uint NumOfMegabytes { get; set; }
        public uint NumOfFiles { get; set; }

        public ICommand BrowseFolderCommand
        {
            // Uses the same folder browser as the FoE dialog; cancelling keeps the current folder.
            get { return _browseFolderCommand ?? (_browseFolderCommand = new RelayCommand(param => Folder = FoeFileDialogViewModel.BrowseFolder(this, Folder))); }
        }

        public override bool CanOk
        {
            // OK needs a folder and a base file name; the format, splitting and count settings are
            // not checked here.
            get { return !string.IsNullOrEmpty(Folder) && !string.IsNullOrEmpty(BaseFileName); }
        }
    }
}
