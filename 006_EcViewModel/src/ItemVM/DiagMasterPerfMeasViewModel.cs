using System.Collections.Generic;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The list of performance measurements the master offers (name, bins, current, minimum,
    /// maximum and average ticks); the measurements can be reset.
    /// </summary>
    public class DiagMasterPerfMeasViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the parent dialog only so that notifications can be limited to the active view.
        /// </summary>
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private List<PerfMeasInfo> _measurements = new List<PerfMeasInfo>();
        private RelayCommand _resetCommand;

        public DiagMasterPerfMeasViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
        }

        public List<PerfMeasInfo> Measurements
        {
            get { return _measurements; }
            private set
            {
                // Null becomes an empty list, so bindings never see null. Update passes null when
                // the master reports no measurements.
                _measurements = value ?? new List<PerfMeasInfo>();
                OnPropertyChanged("Measurements");
            }
        }

        private bool IsOnline
        {
            get { return !IsDisposing && _deviceVm != null && _deviceVm.Device != null && _deviceVm.Device.IsConnected; }
        }

        public ICommand ResetCommand
        {
            get { return _resetCommand ?? (_resetCommand = new RelayCommand(param => Reset(), param => IsOnline && _deviceVm.IsNotCaptureFileMode)); }
        }

        private void Reset()
        {
            EcDeviceDiagPerformance.Create(_deviceVm.Device).PerfMeasReset();
            // Reads again so the list shows the counters right after they were reset.
            Update();
        }

        public void Update()
        {
            if (!IsOnline)
                return;
            EcDeviceDiagPerformance performance = EcDeviceDiagPerformance.Create(_deviceVm.Device);
            uint count = performance.PerfMeasGetNumOf();
            // With a count of zero the info is not queried, and the list becomes empty.
            Measurements = count > 0 ? performance.PerfMeasGetInfo(count) : null;
        }

        public override void OnActivation()
        {
            base.OnActivation();
            Update();
        }

        public override void OnRefresh()
        {
            Update();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Reacts only to the slowest cyclic notification, and only while this view is active,
            // so hidden views do not poll the master.
            if (code == NotificationCode.ECyclicSlowest && _mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                Update();
        }
    }
}
