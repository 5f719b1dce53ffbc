using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The raw EEPROM content of a slave as hex rows of 16 bytes; it can be saved to a file and a
    /// file can be written to the EEPROM.
    /// </summary>
    public class DiagSlaveEepromHexViewModel : ViewModelBase
    {
        /// <summary>
        /// Timeout in milliseconds (10 s) for writing a whole file into the EEPROM.
        /// </summary>
        private const uint WriteTimeoutMs = 10000;

        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;
        private byte[] _data;
        private RelayCommand _readCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _loadCommand;

        public DiagSlaveEepromHexViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            _deviceVm = deviceVm;
            _slave = slave;
        }

        public IEnumerable<string> Rows
        {
            get
            {
                if (_data == null)
                    return Enumerable.Empty<string>();
                // Row count rounds up: 20 bytes give (20 + 15) / 16 = 2 rows, and the second row
                // holds 4 bytes. Each row starts with its byte offset as at least four hex digits,
                // e.g. "0010:". The dashes of BitConverter become spaces.
                return Enumerable.Range(0, (_data.Length + 15) / 16)
                    .Select(row => string.Format("{0:X4}: {1}", row * 16,
                        BitConverter.ToString(_data, row * 16, Math.Min(16, _data.Length - row * 16)).Replace('-', ' ')));
            }
        }

        private bool IsOnline
        {
            get { return !IsDisposing && _deviceVm != null && _deviceVm.Device != null && _deviceVm.Device.IsConnected; }
        }

        public ICommand ReadCommand
        {
            get { return _readCommand ?? (_readCommand = new RelayCommand(param => Read(), param => IsOnline)); }
        }

        public ICommand SaveCommand
        {
            // Saving needs data from an earlier read. It writes that data without reading the
            // EEPROM again.
            get { return _saveCommand ?? (_saveCommand = new RelayCommand(param => Save(), param => _data != null)); }
        }

        /// <summary>
        /// Writes the content of a binary file to the EEPROM.
        /// </summary>
        public ICommand LoadCommand
        {
            get { return _loadCommand ?? (_loadCommand = new RelayCommand(param => Load(), param => IsOnline && _deviceVm.IsNotCaptureFileMode)); }
        }

        private void Read()
        {
            EcSlaveDiagEeprom eeprom = EcSlaveDiagEeprom.Create(_slave);
            if (eeprom == null || !eeprom.Read())
            {
                _deviceVm.ShowMasterError(3671);
                return;
            }
            // This is reached only after a successful read. After a failure, the previous rows
            // stay shown.
            _data = eeprom.Data;
            OnPropertyChanged("Rows");
        }

        private void Save()
        {
            ISaveFileDialog dialog = new SaveFileDialogViewModel { FileName = _slave.Name + ".bin", Filter = string.Format(LangMan[342].Text, "bin") };
            if (ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(_deviceVm.MainDialogVm, dialog))
                File.WriteAllBytes(dialog.FileName, _data);
        }

        private void Load()
        {
            IOpenFileDialog dialog = new OpenFileDialogViewModel { Filter = string.Format(LangMan[342].Text, "bin"), Multiselect = false };
            if (!ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(_deviceVm.MainDialogVm, dialog))
                return;

            // The file is written unchanged, starting at EEPROM offset 0.
            byte[] data = File.ReadAllBytes(dialog.FileName);
            EcSlaveDiagEeprom eeprom = EcSlaveDiagEeprom.Create(_slave);
            if (eeprom == null || !eeprom.WriteCompleteEeprom(0, data, WriteTimeoutMs))
            {
                _deviceVm.ShowMasterError(3670);
                return;
            }
            // Reads back so the rows show what the EEPROM now holds.
            Read();
        }

        public override void OnActivation()
        {
            base.OnActivation();
            // Only the first activation reads. Later activations keep the shown data until Read or
            // a refresh.
            if (IsOnline && _data == null)
                Read();
        }

        public override void OnRefresh()
        {
            if (IsOnline)
                Read();
        }
    }
}
