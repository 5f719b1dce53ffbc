using System.Collections.Generic;
using System.Linq;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a notification trigger: which notification of which slave triggers, whether it is
    /// enabled and whether it stops the recording.
    /// </summary>
    public class NotificationTriggerEditDialogViewModel : DialogViewModelBase
    {
        private EcDeviceCfgTrigger.NotificationSlave _selectedSlave;

        public NotificationTriggerEditDialogViewModel(DeviceViewModel deviceVm)
        {
            Slaves = deviceVm.Device.Slaves
                .Select(s => new EcDeviceCfgTrigger.NotificationSlave { Name = s.Name, PhysAddr = s.Address })
                .ToList();
            Notifications = EcDeviceCfgTrigger.NotificationTrigger.Notifications;
        }

        public List<EcDeviceCfgTrigger.NotificationSlave> Slaves { get; private set; }

        public string[] Notifications { get; private set; }

        /// <summary>
        /// Set to a slave, this takes the entry of Slaves with the same station address.
        /// </summary>
        public EcDeviceCfgTrigger.NotificationSlave SelectedSlave
        {
            get { return _selectedSlave; }
            set
            {
                _selectedSlave = value == null ? null : (Slaves.FirstOrDefault(s => s.PhysAddr == value.PhysAddr) ?? value);
                OnPropertyChanged("SelectedSlave");
            }
        }

        public string SelectedNotification { get; set; }

        public bool Enable { get; set; }

        public bool DoNotStop { get; set; }

        /// <summary>
        /// While online only Enable and DoNotStop may change.
        /// </summary>
        public bool Online { get; set; }

        public bool EditMode { get; set; }

        public override bool CanOk
        {
            get { return SelectedSlave != null && !string.IsNullOrEmpty(SelectedNotification); }
        }
    }
}
