/*
 * Keeps an editable copy of an EtherCAT slave's settings and moves it to and from that slave's ENI
 * settings. Create ties each instance to one owner slave through two delegates: one fetches the
 * ENI slave and one refreshes the owning device's dependencies, so all three owner formats share
 * the rest of the code. Read fills Settings through CreateSettings. Write clones the ENI settings,
 * overlays the given values with ApplySettingsToEni, stores the clone and then refreshes
 * dependencies unless asked to skip.
 */
using System;
using EcEniEngine;
using Topology;

namespace SeldaLor {
    public class EcSlaveCfgSettings
    {
        #region Enum type declarations

        /// <summary>
        /// Crosses to and from the ENI revision-check enum by numeric cast, so ENone = 0 through
        /// EHwEqLwEqOrG = 6 must keep the same values there (EEq crosses as 1); reordering or
        /// inserting a member here remaps every stored value.
        /// </summary>
        public enum CheckType { ENone, EEq, EHwEq, ELwEq, EEqOrG, ELwEqHwEqOrG, EHwEqLwEqOrG }

        /// <summary>
        /// Kind of current given for an EtherCAT P supply, as in the device description.
        /// </summary>
        public enum CurrentTypes { None, NotApplicable, Low, High }

        #endregion

        #region Member declarations

        // The slave's ENI slave and its device's dependency update; the owner may be a slave of
        // the current or of an older project format.
        private readonly Func<EcEniSlave> eniSlave;
        private readonly Action updateDependencies;
        /// <summary>
        /// Starts as an empty SlaveSettings from the constructor, so it is not null before the
        /// first Read; Read replaces the whole object rather than updating its properties.
        /// </summary>
        private SlaveSettings settings;

        #endregion

        #region Property declarations

        public SlaveSettings Settings
        {
            get { return this.settings; }
            internal set { this.settings = value; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Both delegates run again on every use, so the ENI slave and the device are looked up
        /// each time instead of being captured once.
        /// </summary>
        private EcSlaveCfgSettings(Func<EcEniSlave> eniSlave, Action updateDependencies)
        {
            this.eniSlave = eniSlave;
            this.updateDependencies = updateDependencies;
            this.Settings = new SlaveSettings();
        }

        public static EcSlaveCfgSettings Create(EcSlave slave)
        {
            // The check goes through the internal-error logger; when it returns true, no instance
            // is built and the caller gets null.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            // A current-format slave gives its ENI slave through the EniSlave property, read
            // inside the lambda on each call; the dependency update passes false.
            return new EcSlaveCfgSettings (() => slave.EniSlave, () => slave.Device.UpdateDependencies(false));
        }

        public static EcSlaveCfgSettings Create(UpgradeV30.SeldaLor.EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            // Older formats expose the ENI slave through a GetEniSlave method, bound here as a
            // method group to this slave instance.
            return new EcSlaveCfgSettings(slave.GetEniSlave, () => slave.Device.UpdateDependencies(false));
        }

        public static EcSlaveCfgSettings Create(UpgradeV30.SeldaLor.UpgradeV15.EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            return new EcSlaveCfgSettings(slave.GetEniSlave, () => slave.Device.UpdateDependencies(false));
        }

        #endregion

        #region External methods

        public void Read()
        {
            // With no ENI slave the previous Settings stay in place; otherwise the delegate is
            // called a second time for the actual read.
            if (this.eniSlave() == null)
            {
                return;
            }

            this.Settings = EcSlaveCfgSettings.CreateSettings(this.eniSlave());
        }

        public bool Write(SlaveSettings settings, bool skipUpdateDependencies = false)
        {
            // The change goes to the ENI slave and not into Settings, so Settings still shows the
            // old values until Read runs again.
            EcEniSlaveSettings.SlaveSettings eniSettings = this.eniSlave().SettingsData.Settings.Clone();
            // Cloning first means ENI fields that ApplySettingsToEni does not set keep their
            // current values instead of falling back to defaults.
            ApplySettingsToEni(settings, eniSettings);
            // The live ENI settings change only through this call; until then only the clone holds
            // the new values.
            this.eniSlave().SettingsData.Write(eniSettings, true);

            // A caller making several writes in a row can skip the refresh and run it once at the
            // end; every path that returns gives true.
            if (!skipUpdateDependencies)
            {
                this.updateDependencies();
            }

            return true;
        }

        public static bool SettingsChanged(SlaveSettings settings1, SlaveSettings settings2)
        {
            // Negates PropertiesEquals, so true means the two copies differ.
            return !EcListHelper.PropertiesEquals(settings1, settings2);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Builds a new SlaveSettings from the ENI slave's current settings, with the same fields
        /// that ApplySettingsToEni writes back. IdentificationValueUntilV39, the EtherCAT P block
        /// and SyncManagerMode are not filled here and keep their defaults.
        /// </summary>
        public static SlaveSettings CreateSettings(EcEniSlave slaveCfg)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slaveCfg != null, "slaveCfg"))
            {
                return null;
            }

            return new SlaveSettings()
            {
                CheckVendorId = slaveCfg.SettingsData.Settings.CheckVendorId,
                CheckProductCode = slaveCfg.SettingsData.Settings.CheckProductCode,
                CheckRevisionNo = (CheckType)slaveCfg.SettingsData.Settings.CheckRevisionNo,
                CheckSerialNo = slaveCfg.SettingsData.Settings.CheckSerialNo,
                UseLrdLwr = slaveCfg.SettingsData.Settings.UseLrdLwr,

                WatchdogMultiplier = slaveCfg.SettingsData.Settings.WatchdogMultiplier,
                PdiWatchdog = slaveCfg.SettingsData.Settings.PdiWatchdog,
                SmWatchdog = slaveCfg.SettingsData.Settings.SmWatchdog,
                MailboxPollingMode = slaveCfg.SettingsData.Settings.MailboxPollingMode,
                MailboxPollingPeriod = slaveCfg.SettingsData.Settings.MailboxPollingPeriod,
                MailBoxInputSize = slaveCfg.SettingsData.Settings.MailBoxInputSize,
                MailBoxOutputSize = slaveCfg.SettingsData.Settings.MailBoxOutputSize,
                MailboxAccessTimout = slaveCfg.SettingsData.Settings.MailboxAccessTimout,

                PreopTimeout = slaveCfg.SettingsData.Settings.PreopTimeout,
                SafeopOpTimeout = slaveCfg.SettingsData.Settings.SafeopOpTimeout,
                BackToInitTimeout = slaveCfg.SettingsData.Settings.BackToInitTimeout,
                BackToSafeopTimeout = slaveCfg.SettingsData.Settings.BackToSafeopTimeout,
                
                EepromSize = slaveCfg.SettingsData.Settings.EepromSize,
                AssignToPdi = slaveCfg.SettingsData.Settings.AssignToPdi,

                IdentificationAdo = slaveCfg.SettingsData.Settings.IdentificationAdo,
                IdentificationValue = slaveCfg.SettingsData.Settings.IdentificationValue,
                IdentificationActive = slaveCfg.SettingsData.Settings.IdentificationActive,

                Invisible = slaveCfg.SettingsData.Settings.Invisible,

                PotentialRefClock = slaveCfg.SettingsData.Settings.PotentialRefClock,
                ActivatedAsPotentialRefClock = slaveCfg.SettingsData.Settings.ActivatedAsPotentialRefClock,
            };
        }

        /// <summary>
        /// Overwrites the mapped fields of eniSettings in place and leaves every other field alone,
        /// which is why Write hands it a clone; CheckRevisionNo crosses by numeric cast.
        /// </summary>
        internal static void ApplySettingsToEni(SlaveSettings settings, EcEniSlaveSettings.SlaveSettings eniSettings)
        {
            eniSettings.CheckVendorId = settings.CheckVendorId;
            eniSettings.CheckProductCode = settings.CheckProductCode;
            eniSettings.CheckRevisionNo = (EcEniSlaveSettings.ECheckType)settings.CheckRevisionNo;
            eniSettings.CheckSerialNo = settings.CheckSerialNo;
            eniSettings.UseLrdLwr = settings.UseLrdLwr;
            eniSettings.WatchdogMultiplier = settings.WatchdogMultiplier;
            eniSettings.PdiWatchdog = settings.PdiWatchdog;
            eniSettings.SmWatchdog = settings.SmWatchdog;
            eniSettings.MailboxPollingMode = settings.MailboxPollingMode;
            eniSettings.MailboxPollingPeriod = settings.MailboxPollingPeriod;
            eniSettings.MailBoxInputSize = settings.MailBoxInputSize;
            eniSettings.MailBoxOutputSize = settings.MailBoxOutputSize;
            eniSettings.MailboxAccessTimout = settings.MailboxAccessTimout;
            eniSettings.PreopTimeout = settings.PreopTimeout;
            eniSettings.SafeopOpTimeout = settings.SafeopOpTimeout;
            eniSettings.BackToInitTimeout = settings.BackToInitTimeout;
            eniSettings.BackToSafeopTimeout = settings.BackToSafeopTimeout;
            eniSettings.EepromSize = settings.EepromSize;
            eniSettings.AssignToPdi = settings.AssignToPdi;
            eniSettings.IdentificationAdo = settings.IdentificationAdo;
            eniSettings.IdentificationValue = settings.IdentificationValue;
            eniSettings.IdentificationActive = settings.IdentificationActive;
            eniSettings.Invisible = settings.Invisible;
            eniSettings.PotentialRefClock = settings.PotentialRefClock;
            eniSettings.ActivatedAsPotentialRefClock = settings.ActivatedAsPotentialRefClock;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Plain data holder with no validation. IdentificationValueUntilV39, the EtherCAT P
        /// properties and SyncManagerMode are neither read nor written by the methods of this
        /// class.
        /// </summary>
        public class SlaveSettings
        {
            public bool CheckVendorId { get; set; }

            public bool CheckProductCode { get; set; }

            public CheckType CheckRevisionNo { get; set; }

            public bool CheckSerialNo { get; set; }

            public bool UseLrdLwr { get; set; }

            /// <summary>
            /// Null is allowed and is copied as it is in both directions.
            /// </summary>
            public uint? WatchdogMultiplier { get; set; }

            public uint? PdiWatchdog { get; set; }

            public uint? SmWatchdog { get; set; }

            public bool MailboxPollingMode { get; set; }

            public uint MailboxPollingPeriod { get; set; }

            public uint? MailBoxInputSize { get; set; }

            public uint? MailBoxOutputSize { get; set; }

            public uint MailboxAccessTimout { get; set; }

            public uint PreopTimeout { get; set; }

            public uint SafeopOpTimeout { get; set; }

            public uint BackToInitTimeout { get; set; }

            public uint BackToSafeopTimeout { get; set; }

            public uint EepromSize { get; set; }

            public bool AssignToPdi { get; set; }

            public UInt16 IdentificationAdo { get; set; }

            public Object IdentificationValue { get; set; }

            public bool IdentificationActive { get; set; }

            public bool Invisible { get; set; }

            public bool? PotentialRefClock { get; set; }

            public bool ActivatedAsPotentialRefClock { get; set; }

            /// <summary>
            /// The identification value as stored by project formats up to V39.
            /// </summary>
            public Object IdentificationValueUntilV39 { get; set; }

            // EtherCAT P power supply of the slave (Us: control voltage, Up: peripheral voltage).
            public bool EtherCatpSupported { get; set; }

            public double UserVoltageUs { get; set; }

            public double UserVoltageUp { get; set; }

            public double WireGauge { get; set; }

            public double WireLength { get; set; }

            public bool PowerSupplyUs { get; set; }

            public double MinVoltageUs { get; set; }

            public CurrentTypes CurrentTypeUs { get; set; }

            public double CurrentUs { get; set; }

            public double MaxCurrentUs { get; set; }

            public bool PowerSupplyUp { get; set; }

            public double MinVoltageUp { get; set; }

            public CurrentTypes CurrentTypeUp { get; set; }

            public double CurrentUp { get; set; }

            public double MaxCurrentUp { get; set; }

            public double LoadUs { get; set; }

            public double LoadUp { get; set; }

            public bool UsLoadEnable { get; set; }

            public bool UpLoadEnable { get; set; }

            /// <summary>
            /// How the mailbox sync managers are run: as described, buffered or mailbox.
            /// </summary>
            public EcEniSlaveSettings.SyncManagerModes SyncManagerMode { get; set; }
        }

        #endregion
    }
}
