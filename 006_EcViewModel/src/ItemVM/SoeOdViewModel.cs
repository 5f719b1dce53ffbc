using System.Collections.Generic;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The SoE (servo drive) IDNs of a slave: offline as the ESI describes them, online read from
    /// the drive of the chosen channel.
    /// </summary>
    public class SoeOdViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;
        private readonly SlaveViewModel _slaveVm;
        private IEnumerable<EcSlaveDiagSoe.OdEntry> _onlineEntries;
        private RelayCommand _readCommand;

        public SoeOdViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave, SlaveViewModel slaveVm)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
            _slave = slave;
            _slaveVm = slaveVm;
        }

        /// <summary>
        /// The drive channel the online IDNs are read from.
        /// </summary>
        public byte Channel { get; set; }

        public List<EcSlaveCfgSoe.OdEntry> Entries
        {
            // Without a slave or SoE data this returns a new empty list, so bindings never see
            // null.
            get { return _slave != null && _slave.SoeData != null ? _slave.SoeData.OdEntries : new List<EcSlaveCfgSoe.OdEntry>(); }
        }

        public IEnumerable<EcSlaveDiagSoe.OdEntry> OnlineEntries
        {
            get { return _onlineEntries; }
            private set
            {
                _onlineEntries = value;
                OnPropertyChanged("OnlineEntries");
            }
        }

        private bool IsOnline
        {
            // This is false while disposing, so the read command cannot run during teardown.
            get { return !IsDisposing && _deviceVm != null && _deviceVm.Device != null && _deviceVm.Device.IsConnected; }
        }

        public ICommand ReadCommand
        {
            // The command is created once, on first access. It can run only while the device is
            // connected.
            get { return _readCommand ?? (_readCommand = new RelayCommand(param => Read(), param => IsOnline)); }
        }

        private void Read()
        {
            EcSlaveDiagSoe soe = EcSlaveDiagSoe.Create(_slave);
            // Create may return null. On a failed read the error is shown and OnlineEntries keeps
            // its earlier value.
            if (soe == null || !soe.ReadOdEnties(Channel))
            {
                _deviceVm.ShowMasterError(3671);
                return;
            }
            OnlineEntries = soe.OdEntries;
        }

        public override void OnActivation()
        {
            base.OnActivation();
            OnPropertyChanged("Entries");
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // The tab change is only acted on while this is the active view.
            if (code == NotificationCode.EOnSoeOdTabChanged && _mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                OnPropertyChanged("Entries");
        }
    }
}
