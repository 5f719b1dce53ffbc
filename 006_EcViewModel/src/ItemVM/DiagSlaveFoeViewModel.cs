using System.IO;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// File transfer over EtherCAT (FoE) to and from a slave: a local file is downloaded under a
    /// name on the slave, or a file of the slave is uploaded into a local file.
    /// </summary>
    public class DiagSlaveFoeViewModel : ViewModelBase
    {
        private readonly SlaveViewModel _slaveVm;
        private RelayCommand _downloadCommand;
        private RelayCommand _uploadCommand;
        private RelayCommand _browseCommand;
        private string _localFileName;

        public DiagSlaveFoeViewModel(SlaveViewModel slaveVm)
        {
            _slaveVm = slaveVm;
            Password = 0;
            // Defaults: a timeout of 5 s and an upload limit of 64 KiB.
            Timeout = 5;
            MaxFileSize = 64;
        }

        public string LocalFileName
        {
            get { return _localFileName; }
            set
            {
                _localFileName = value;
                OnPropertyChanged("LocalFileName");
                // FoeFileName is only defaulted when it is empty, e.g. "C:\fw\app.bin" gives
                // "app.bin". Its change is raised here because FoeFileName is an auto-property
                // that raises nothing itself.
                if (string.IsNullOrEmpty(FoeFileName) && !string.IsNullOrEmpty(value))
                {
                    FoeFileName = Path.GetFileName(value);
                    OnPropertyChanged("FoeFileName");
                }
            }
        }

        /// <summary>
        /// The name of the file on the slave.
        /// </summary>
        public string FoeFileName { get; set; }

        public uint Password { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        public uint Timeout { get; set; }

        /// <summary>
        /// The largest file accepted on upload, in KiB.
        /// </summary>
        public uint MaxFileSize { get; set; }

        private bool CanTransfer
        {
            get
            {
                // Both transfer directions need a connection outside capture-file mode, plus a
                // local and a slave file name.
                return !IsDisposing && _slaveVm.DeviceVm != null && _slaveVm.DeviceVm.Device != null && _slaveVm.DeviceVm.Device.IsConnected &&
                       _slaveVm.DeviceVm.IsNotCaptureFileMode && !string.IsNullOrEmpty(LocalFileName) && !string.IsNullOrEmpty(FoeFileName);
            }
        }

        public ICommand DownloadCommand
        {
            // Download also needs an existing local file. Upload does not, because it writes the
            // local file.
            get { return _downloadCommand ?? (_downloadCommand = new RelayCommand(param => Download(), param => CanTransfer && File.Exists(LocalFileName))); }
        }

        public ICommand UploadCommand
        {
            get { return _uploadCommand ?? (_uploadCommand = new RelayCommand(param => Upload(), param => CanTransfer)); }
        }

        public ICommand BrowseCommand
        {
            get { return _browseCommand ?? (_browseCommand = new RelayCommand(param => Browse())); }
        }

        private void Browse()
        {
            IOpenFileDialog dialog = new OpenFileDialogViewModel
            {
                InitialDirectory = string.IsNullOrEmpty(EcDefaultSettings.FoeFolderPath) ? EcAppInstance.GlobalIoManager.GetFoePath() : EcDefaultSettings.FoeFolderPath,
                CheckFileExists = false,
                Multiselect = false
            };
            if (ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(_slaveVm.MainDialogVm, dialog))
                LocalFileName = dialog.FileName;
        }

        private void Download()
        {
            bool success = false;
            // success is set inside the action run under the progress dialog and read after Show
            // returns. It stays false if the action never sets it.
            ProgressDialogViewModelHelper.Show(_slaveVm.MainDialogVm, LangMan[LanguageId.DiagFoeDownload].Text,
                () => success = _slaveVm.Slave.FoeDownload(LocalFileName, FoeFileName, Password, Timeout * 1000));
            if (!success)
                _slaveVm.DeviceVm.ShowMasterError(LanguageId.FoeDownloadFailed);
        }

        private void Upload()
        {
            bool success = false;
            ProgressDialogViewModelHelper.Show(_slaveVm.MainDialogVm, LangMan[LanguageId.DiagFoeUpload].Text,
                () => success = _slaveVm.Slave.FoeUpload(LocalFileName, FoeFileName, MaxFileSize * 1024, Password, Timeout * 1000));
            if (!success)
                _slaveVm.DeviceVm.ShowMasterError(LanguageId.ReadCreateFOeFileFailed);
        }
    }
}
