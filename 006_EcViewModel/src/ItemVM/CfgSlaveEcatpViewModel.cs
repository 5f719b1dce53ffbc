using System;
using SeldaLor;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// EtherCAT P power settings of a slave: whether it feeds Us/Up, the voltages, currents and
    /// cable it is planned with.
    /// </summary>
    public class CfgSlaveEcatpViewModel : ViewModelBase
    {
        private readonly EcSlave _slave;

        public CfgSlaveEcatpViewModel(EcSlave slave)
        {
            _slave = slave;
        }

        /// <summary>
        /// Read anew on each access; _slave, its SettingsData and Settings must not be null.
        /// </summary>
        private EcSlaveCfgSettings.SlaveSettings Settings
        {
            get { return _slave.SettingsData.Settings; }
        }

        public bool EtherCatpSupported
        {
            get { return Settings.EtherCatpSupported; }
        }

        /// <summary>
        /// Applies the change, writes the settings back to SettingsData and raises only the changed
        /// property. Values are not range-checked here.
        /// </summary>
        private void Change(Action<EcSlaveCfgSettings.SlaveSettings> change, string propertyName)
        {
            change(Settings);
            _slave.SettingsData.Write(Settings);
            OnPropertyChanged(propertyName);
        }

        public bool PowerSupplyUs
        {
            get { return Settings.PowerSupplyUs; }
            set { Change(s => s.PowerSupplyUs = value, "PowerSupplyUs"); }
        }

        public bool PowerSupplyUp
        {
            get { return Settings.PowerSupplyUp; }
            set { Change(s => s.PowerSupplyUp = value, "PowerSupplyUp"); }
        }

        public double UserVoltageUs
        {
            get { return Settings.UserVoltageUs; }
            set { Change(s => s.UserVoltageUs = value, "UserVoltageUs"); }
        }

        public double UserVoltageUp
        {
            get { return Settings.UserVoltageUp; }
            set { Change(s => s.UserVoltageUp = value, "UserVoltageUp"); }
        }

        public double MinVoltageUs
        {
            get { return Settings.MinVoltageUs; }
            set { Change(s => s.MinVoltageUs = value, "MinVoltageUs"); }
        }

        public double MinVoltageUp
        {
            get { return Settings.MinVoltageUp; }
            set { Change(s => s.MinVoltageUp = value, "MinVoltageUp"); }
        }

        public double CurrentUs
        {
            get { return Settings.CurrentUs; }
            set { Change(s => s.CurrentUs = value, "CurrentUs"); }
        }

        public double CurrentUp
        {
            get { return Settings.CurrentUp; }
            set { Change(s => s.CurrentUp = value, "CurrentUp"); }
        }

        /// <summary>
        /// Read-only: the maximum currents come from the settings and have no setter here.
        /// </summary>
        public double MaxCurrentUs
        {
            get { return Settings.MaxCurrentUs; }
        }

        public double MaxCurrentUp
        {
            get { return Settings.MaxCurrentUp; }
        }

        public double WireGauge
        {
            get { return Settings.WireGauge; }
            set { Change(s => s.WireGauge = value, "WireGauge"); }
        }

        public double WireLength
        {
            get { return Settings.WireLength; }
            set { Change(s => s.WireLength = value, "WireLength"); }
        }

        public override void OnActivation()
        {
            base.OnActivation();
            // An empty name refreshes every property, since the settings may have changed while
            // the page was hidden.
            OnPropertyChanged(string.Empty);
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Refreshes even when this page is not the active view.
            if (code == NotificationCode.EOnSettingsTabChanged)
                OnPropertyChanged(string.Empty);
        }
    }
}
