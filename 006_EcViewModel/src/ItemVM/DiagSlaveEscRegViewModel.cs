using System.Collections.ObjectModel;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Reads a block of ESC registers of a slave and shows them decoded; a register value can be
    /// written back.
    /// </summary>
    public class DiagSlaveEscRegViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;
        private ReadOnlyCollection<EcSlaveDiagEscReg.Entry> _entries;
        private EcSlaveDiagEscReg _escReg;
        private RelayCommand _readCommand;
        private RelayCommand _writeCommand;

        public DiagSlaveEscRegViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
            _slave = slave;
            Offset = 0;
            // The default reads 0x1000 (4096) bytes starting at register offset 0.
            Length = 0x1000;
            Compact = true;
        }

        public ushort Offset { get; set; }

        public ushort Length { get; set; }

        /// <summary>
        /// Only the registers the catalog names, instead of every byte.
        /// </summary>
        public bool Compact { get; set; }

        public ReadOnlyCollection<EcSlaveDiagEscReg.Entry> Entries
        {
            get { return _entries; }
            private set
            {
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }

        public EcSlaveDiagEscReg.Entry SelectedEntry { get; set; }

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
                // Entries marked read-only can never be written. An EscReg object must also exist
                // from an earlier Read.
                return _writeCommand ?? (_writeCommand = new RelayCommand(param => Write(),
                    param => IsOnline && _deviceVm.IsNotCaptureFileMode && SelectedEntry != null && !SelectedEntry.ReadOnly && _escReg != null));
            }
        }

        private void Read()
        {
            // Offset, Length and Compact are taken as they are at the moment Read runs. A new
            // object replaces the old one before the result is checked, so after a failed read
            // Write uses the new object while Entries still lists the old registers.
            _escReg = EcSlaveDiagEscReg.Create(_slave);
            if (_escReg == null || !_escReg.Read(Offset, Length, Compact))
            {
                _deviceVm.ShowMasterError(3671);
                return;
            }
            Entries = _escReg.Entries;
        }

        private void Write()
        {
            if (!_escReg.WriteEscReg(SelectedEntry, ValueToWrite))
            {
                _deviceVm.ShowMasterError(3670);
                return;
            }
            // Reads the same block again so the list shows the written value.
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
