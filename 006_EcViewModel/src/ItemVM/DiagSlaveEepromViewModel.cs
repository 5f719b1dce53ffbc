using System.Collections.ObjectModel;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The EEPROM of a slave read online and shown decoded by its definition; an entry can be
    /// written back.
    /// </summary>
    public class DiagSlaveEepromViewModel : ViewModelBase
    {
        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;
        private EcSlaveDiagEeprom _eeprom;
        private ReadOnlyCollection<EcSlaveDiagEeprom.Entry> _entries;
        private RelayCommand _readCommand;
        private RelayCommand _writeCommand;

        public DiagSlaveEepromViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            _deviceVm = deviceVm;
            _slave = slave;
        }

        public ReadOnlyCollection<EcSlaveDiagEeprom.Entry> Entries
        {
            get { return _entries; }
            private set
            {
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }

        public EcSlaveDiagEeprom.Entry SelectedEntry { get; set; }

        public string ValueToWrite { get; set; }

        private bool IsOnline
        {
            get { return !IsDisposing && _deviceVm != null && _deviceVm.Device != null && _deviceVm.Device.IsConnected; }
        }

        public ICommand ReadCommand
        {
            get { return _readCommand ?? (_readCommand = new RelayCommand(param => Read(), param => IsOnline)); }
        }

        public ICommand WriteCommand
        {
            get
            {
                // Writing needs an EEPROM object, which only Read creates, and an entry chosen
                // from its list.
                return _writeCommand ?? (_writeCommand = new RelayCommand(param => Write(),
                    param => IsOnline && _deviceVm.IsNotCaptureFileMode && SelectedEntry != null && _eeprom != null));
            }
        }

        private void Read()
        {
            // Replaced before the read is checked. After a failed read this new object is the one
            // Write uses, while Entries still shows the previous list.
            _eeprom = EcSlaveDiagEeprom.Create(_slave);
            if (_eeprom == null || !_eeprom.Read())
            {
                _deviceVm.ShowMasterError(3671);
                return;
            }
            Entries = _eeprom.Entries;
        }

        private void Write()
        {
            // The typed text is handed over as it stands. Any parsing of ValueToWrite happens
            // inside Write.
            if (!_eeprom.Write(SelectedEntry, ValueToWrite))
            {
                _deviceVm.ShowMasterError(3670);
                return;
            }
            // Reads back so the entries show the value the slave now holds.
            Read();
        }

        public override void OnActivation()
        {
            base.OnActivation();
            // Reads automatically only when nothing has been read yet.
            if (IsOnline && Entries == null)
                Read();
        }

        public override void OnRefresh()
        {
            if (IsOnline)
                Read();
        }
    }
}
