using System.Collections.Generic;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Timing of the master's jobs (minimum, average, maximum and histogram), read from the
    /// master's performance measurements; the measurements can be reset.
    /// </summary>
    public class DiagMasterPerformanceViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private EcDeviceDiagPerformance _performance;
        private RelayCommand _resetCommand;

        public DiagMasterPerformanceViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
        }

        public List<EcDeviceDiagPerformance.MasterJob> MasterJobs
        {
            // Returns an empty list, never null, until a read has succeeded.
            get { return _performance != null ? _performance.MasterJobs : new List<EcDeviceDiagPerformance.MasterJob>(); }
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
            // A new performance object is created for the reset. The refresh below then replaces
            // the stored one.
            EcDeviceDiagPerformance.Create(_deviceVm.Device).PerfMeasReset();
            Update();
        }

        public void Update()
        {
            if (!IsOnline)
                return;
            var performance = EcDeviceDiagPerformance.Create(_deviceVm.Device);
            // A failed read keeps the previously stored measurements rather than clearing them.
            if (performance != null && performance.UpdatePerfInfo())
                _performance = performance;
            // Raised even when the read failed, so the view always re-reads MasterJobs after an
            // update.
            OnPropertyChanged("MasterJobs");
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
            // Only the slowest cyclic notification refreshes, and only while this view is active.
            if (code == NotificationCode.ECyclicSlowest && _mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                Update();
        }
    }
}
