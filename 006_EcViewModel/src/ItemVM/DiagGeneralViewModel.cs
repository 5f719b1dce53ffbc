using System.Linq;
using System.Windows.Media.Imaging;
using SeldaLor;
using EcViewResources;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// General diagnosis of the master or of a slave: the EtherCAT state, the cable quality per
    /// port and the worst error the diagnosis found for it.
    /// </summary>
    public class DiagGeneralViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private EcDeviceDiagDiagnostic.Slave _diagnosticResult;

        public DiagGeneralViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave = null)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
            Slave = slave;
        }

        public EcSlave Slave { get; private set; }

        /// <summary>
        /// The slave state, or for the master view the master state.
        /// </summary>
        public EcEtherCatState CurrentStateAsEnum
        {
            get
            {
                if (IsDisposing || _deviceVm == null || _deviceVm.Device == null || !_deviceVm.Device.IsConnected)
                    return EcEtherCatState.EUnknown;
                return Slave != null ? Slave.GetSlaveStateByAddressFromCache() : _deviceVm.Device.GetMasterState();
            }
        }

        public string CurrentState
        {
            get { return CurrentStateAsEnum.ToString(); }
        }

        /// <summary>
        /// One entry per port A to D; null for the master view or while offline.
        /// </summary>
        public EcSlave.ECableQuality[] CableQuality
        {
            get
            {
                if (Slave == null || IsDisposing || _deviceVm == null || _deviceVm.Device == null || !_deviceVm.Device.IsConnected)
                    return null;
                return Slave.GetCableQuality();
            }
        }

        public EcDeviceDiagDiagnostic.Error SoftwareError
        {
            get { return _diagnosticResult != null ? _diagnosticResult.SoftwareError : null; }
        }

        public EcDeviceDiagDiagnostic.Error HardwareError
        {
            get { return _diagnosticResult != null ? _diagnosticResult.HardwareError : null; }
        }

        /// <summary>
        /// The error icon for an error, the warning icon for a warning, else none.
        /// </summary>
        public BitmapImage SummaryAsIcon
        {
            get
            {
                if (_diagnosticResult == null)
                    return null;
                var worst = new[] { _diagnosticResult.SoftwareError, _diagnosticResult.HardwareError }
                    .Where(e => e != null)
                    .Select(e => (int)e.Type)
                    .DefaultIfEmpty(0)
                    .Max();
                if (worst >= (int)EcDeviceDiagDiagnostic.EErrorType.EErrBase)
                    return EcIconManager.Instance["error.png"];
                if (worst >= (int)EcDeviceDiagDiagnostic.EErrorType.EWrnBase)
                    return EcIconManager.Instance["warn.png"];
                return null;
            }
        }

        /// <summary>
        /// Takes over the latest result of the device diagnosis for this slave.
        /// </summary>
        public void UpdateDiagnosticResult()
        {
            EcDeviceDiagDiagnostic diagnostic = _deviceVm != null && _deviceVm.Device != null ? _deviceVm.Device.DiagDiagnostic : null;
            _diagnosticResult = Slave != null && diagnostic != null && diagnostic.CurResult != null && diagnostic.CurResult.Slaves != null
                ? diagnostic.CurResult.Slaves.FirstOrDefault(s => s.Address == Slave.Address)
                : null;
            OnPropertyChanged(string.Empty);
        }

        public override void OnActivation()
        {
            base.OnActivation();
            UpdateDiagnosticResult();
        }

        public override void OnRefresh()
        {
            UpdateDiagnosticResult();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code != NotificationCode.EMasterStateChanged && code != NotificationCode.ESlaveStateChanged && code != NotificationCode.ECyclicSlower)
                return;
            if (_mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                UpdateDiagnosticResult();
        }
    }
}
