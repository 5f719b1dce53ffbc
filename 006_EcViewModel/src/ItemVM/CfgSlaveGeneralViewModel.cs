using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// General page of a slave: name and station address (editable) and what its ESI says.
    /// </summary>
    public class CfgSlaveGeneralViewModel : ViewModelBase
    {
        private readonly DeviceViewModel _deviceVm;
        /// <summary>
        /// Set when a change arrives while the page is hidden; the next activation then refreshes
        /// once.
        /// </summary>
        private bool _isRefreshPending;

        public CfgSlaveGeneralViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            _deviceVm = deviceVm;
            Slave = slave;
        }

        public EcSlave Slave { get; private set; }

        public string SlaveName
        {
            get { return Slave == null ? "" : Slave.Name; }
            set
            {
                // An empty or unchanged name is ignored and raises no change.
                if (Slave == null || string.IsNullOrEmpty(value) || Slave.Name == value)
                    return;
                Slave.Name = value;
                OnPropertyChanged("SlaveName");
            }
        }

        public string SlaveDescription
        {
            get { return Slave == null ? "" : Slave.Description; }
        }

        public string SlaveVendor
        {
            get { return Slave == null ? "" : Slave.VendorName; }
        }

        /// <summary>
        /// The ESI file the slave is described in.
        /// </summary>
        public string SlaveEsi
        {
            get { return Slave == null ? "" : Slave.EsiFileName; }
        }

        public string SlaveProductCode
        {
            // Shows hex and decimal, e.g. 4096 gives "0x00001000 / 4096".
            get { return Slave == null ? "" : string.Format("0x{0:X8} / {0}", Slave.ProductCode); }
        }

        public string SlaveRevisionNo
        {
            get { return Slave == null ? "" : string.Format("0x{0:X8} / {0}", Slave.RevisionNo); }
        }

        /// <summary>
        /// The station address; a non-numeric or zero entry is ignored.
        /// </summary>
        public string PhysAddrAsStr
        {
            get { return Slave == null ? "" : Slave.Address.ToString(); }
            set
            {
                uint address;
                // Only decimal text parses; hex such as "0x10" is ignored, as is 0.
                if (Slave == null || !uint.TryParse(value, out address) || address == 0 || address == Slave.Address)
                    return;
                Slave.Address = address;
                OnPropertyChanged("PhysAddrAsStr");
            }
        }

        public bool IsEditable
        {
            // Name and address may be edited only in configuration mode.
            get { return _deviceVm != null && _deviceVm.MainDialogVm != null && _deviceVm.MainDialogVm.CurrOpMode == OperationMode.EConfig; }
        }

        private void Update()
        {
            OnPropertyChanged(string.Empty);
        }

        public override void OnActivation()
        {
            base.OnActivation();
            // Without a pending change, activation leaves the values as they were.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnRefresh()
        {
            // Refreshes whether or not the page is shown.
            Update();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code != NotificationCode.EOnGeneralTabChanged && code != NotificationCode.EOnUpdateTree)
                return;
            if (_deviceVm != null && _deviceVm.MainDialogVm != null && _deviceVm.MainDialogVm.IsActiveView(this))
                Update();
            else
                _isRefreshPending = true;
        }
    }
}
