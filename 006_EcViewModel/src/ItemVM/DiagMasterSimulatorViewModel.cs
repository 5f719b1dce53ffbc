using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Simulator controls for the whole simulated bus: switch a slave's power, and clear the CRC
    /// errors and link-downs injected into all slaves.
    /// </summary>
    public class DiagMasterSimulatorViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private EcSlave _selectedSlave;
        private RelayCommand _powerOnCommand;
        private RelayCommand _powerOffCommand;
        private RelayCommand _resetErrorsCommand;

        public DiagMasterSimulatorViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
        }

        public List<EcSlave> Slaves
        {
            // Builds a new list on every read, taken from the device's slaves at that moment.
            // Raising "Slaves" makes the view pick up the current bus.
            get { return _deviceVm != null && _deviceVm.Device != null ? _deviceVm.Device.Slaves.ToList() : new List<EcSlave>(); }
        }

        public EcSlave SelectedSlave
        {
            get { return _selectedSlave; }
            set
            {
                _selectedSlave = value;
                OnPropertyChanged("SelectedSlave");
            }
        }

        /// <summary>
        /// The commands need a connected master running in simulator mode. In any other mode every
        /// command here stays disabled.
        /// </summary>
        private bool IsSimulatorOnline
        {
            get
            {
                return !IsDisposing && _deviceVm != null && _deviceVm.Device != null && _deviceVm.Device.IsConnected &&
                       _deviceVm.CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator;
            }
        }

        public ICommand PowerOnCommand
        {
            get { return _powerOnCommand ?? (_powerOnCommand = new RelayCommand(param => Power(true), param => IsSimulatorOnline && SelectedSlave != null)); }
        }

        public ICommand PowerOffCommand
        {
            get { return _powerOffCommand ?? (_powerOffCommand = new RelayCommand(param => Power(false), param => IsSimulatorOnline && SelectedSlave != null)); }
        }

        public ICommand ResetErrorsCommand
        {
            get { return _resetErrorsCommand ?? (_resetErrorsCommand = new RelayCommand(param => ResetErrors(), param => IsSimulatorOnline)); }
        }

        private void Power(bool on)
        {
            // Acts on the selected slave only. A failed switch is reported as a master error, and
            // nothing is retried.
            if (!EcSlaveDiagSimulator.Create(SelectedSlave).PowerSlave(on))
                _deviceVm.ShowMasterError(3670);
        }

        private void ResetErrors()
        {
            // Covers every slave on the bus, not just the selected one. CRC errors and link-downs
            // are cleared in that order, and neither result is checked.
            foreach (EcSlave slave in _deviceVm.Device.Slaves)
            {
                EcSlaveDiagSimulator simulator = EcSlaveDiagSimulator.Create(slave);
                simulator.ResetCrcError();
                simulator.ResetLinkDown();
            }
        }

        public override void OnActivation()
        {
            base.OnActivation();
            // The slave list is announced again on each activation, because the bus may have
            // changed while the view was hidden.
            OnPropertyChanged("Slaves");
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Topology and tree changes refresh the list only while this view is active. Otherwise
            // the next activation does it.
            if ((code == NotificationCode.EBusTopologyChanged || code == NotificationCode.EOnUpdateTree) && _mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                OnPropertyChanged("Slaves");
        }
    }
}
