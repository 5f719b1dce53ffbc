using System.Collections.Generic;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The E-bus current budget along the bus: what each slave draws (a negative value is what a
    /// coupler feeds in) and what is left after it.
    /// </summary>
    public class CfgSlaveEbusCurrentViewModel : ViewModelBase
    {
        private readonly EcSlave _slave;
        private readonly SlaveViewModel _slaveVm;

        /// <summary>
        /// One slave of the budget, in mA.
        /// </summary>
        public class Entry
        {
            public string Name { get; set; }
            public int Current { get; set; }
            public int Remaining { get; set; }
            public bool IsSelected { get; set; }
            public bool IsOverloaded { get { return Remaining < 0; } }
        }

        public CfgSlaveEbusCurrentViewModel(EcSlave slave, SlaveViewModel slaveVm)
        {
            _slave = slave;
            _slaveVm = slaveVm;
        }

        /// <summary>
        /// The slave's E-bus current from its settings (taken from the ESI); null when the slave
        /// has no settings, so it is left out of the budget.
        /// </summary>
        private static int? EbusCurrent(EcSlave slave)
        {
            var eni = slave.EniSlave;
            if (eni == null || eni.SettingsData == null || eni.SettingsData.Settings == null)
                return null;
            return eni.SettingsData.Settings.EbusCurrent;
        }

        public List<Entry> Entries
        {
            get
            {
                var entries = new List<Entry>();
                if (_slave == null || _slave.Device == null)
                    return entries;

                int remaining = 0;
                foreach (EcSlave slave in _slave.Device.ProcessImage.GetSlavesInBusOrder())
                {
                    int? current = EbusCurrent(slave);
                    if (current == null)
                        continue;
                    // A feeding slave starts a new budget with what it supplies.
                    remaining = current.Value < 0 ? -current.Value : remaining - current.Value;
                    entries.Add(new Entry { Name = slave.DisplayName, Current = current.Value, Remaining = remaining, IsSelected = slave == _slave });
                }
                return entries;
            }
        }

        public override void OnActivation()
        {
            base.OnActivation();
            OnPropertyChanged("Entries");
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.EOnUpdateTree && _slaveVm.MainDialogVm != null && _slaveVm.MainDialogVm.IsActiveView(this))
                OnPropertyChanged("Entries");
        }
    }
}
