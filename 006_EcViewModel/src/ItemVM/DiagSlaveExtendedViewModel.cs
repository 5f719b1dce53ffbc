using System.Collections.Generic;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The error counters of a slave's ESC: processing unit and PDI errors, and per port the
    /// invalid frames, receive errors, forwarded receive errors and lost links.
    /// </summary>
    public class DiagSlaveExtendedViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;
        /// <summary>
        /// Null until a read succeeds, and again after a failed read. Every counter then shows 0
        /// and Ports is empty.
        /// </summary>
        private SlaveErr _errorInfo;

        /// <summary>
        /// The counters of one port.
        /// </summary>
        public class PortCounters
        {
            public string Port { get; set; }
            public byte InvalidFrames { get; set; }
            public byte RxErrors { get; set; }
            public byte ForwardedRxErrors { get; set; }
            public byte LostLinks { get; set; }
        }

        public DiagSlaveExtendedViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
            _slave = slave;
        }

        public byte ProcUnitErrors
        {
            get { return _errorInfo != null ? _errorInfo.ProcUnitErrCntr : (byte)0; }
        }

        public byte PdiErrors
        {
            get { return _errorInfo != null ? _errorInfo.PdiErrorCntr : (byte)0; }
        }

        public uint ErrorCode
        {
            get { return _errorInfo != null ? _errorInfo.ErrCode : 0; }
        }

        public uint CyclicWcErrors
        {
            get { return _errorInfo != null ? _errorInfo.CyclicWcErrorCounter : 0; }
        }

        public List<PortCounters> Ports
        {
            get
            {
                var ports = new List<PortCounters>();
                if (_errorInfo == null)
                    return ports;
                // Four ports, A to D. Index i picks the counter of port names[i] from each array.
                string[] names = { "A", "B", "C", "D" };
                for (int i = 0; i < names.Length; i++)
                {
                    ports.Add(new PortCounters
                    {
                        Port = names[i],
                        InvalidFrames = Counter(_errorInfo.InvalidFrameCntr, i),
                        RxErrors = Counter(_errorInfo.RxErrCntr, i),
                        ForwardedRxErrors = Counter(_errorInfo.FwdRxErrCntr, i),
                        LostLinks = Counter(_errorInfo.LostLinkCntr, i)
                    });
                }
                return ports;
            }
        }

        private static byte Counter(byte[] counters, int index)
        {
            // Missing counters read as 0: a null array gives 0 for every port, and an array of 2
            // gives 0 for ports C and D.
            return counters != null && index < counters.Length ? counters[index] : (byte)0;
        }

        public void Update()
        {
            // Without a connection the previous counters stay shown.
            if (IsDisposing || _deviceVm == null || _deviceVm.Device == null || !_deviceVm.Device.IsConnected)
                return;
            SlaveErr errorInfo;
            // A failed read clears the old counters instead of keeping stale values.
            _errorInfo = _slave.GetSlaveErrorInfo(out errorInfo) ? errorInfo : null;
            // An empty property name announces every property as changed, so the counters and
            // Ports are all read again.
            OnPropertyChanged(string.Empty);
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
            // Refreshes on the slowest cyclic notification, and only while this view is active.
            if (code == NotificationCode.ECyclicSlowest && _mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                Update();
        }
    }
}
