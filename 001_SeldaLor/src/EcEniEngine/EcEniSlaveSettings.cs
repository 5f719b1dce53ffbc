using System;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// The general settings of a slave: identity checks, watchdogs, mailbox, state timeouts,
    /// identification and the supply values taken from its description.
    /// </summary>
    public class EcEniSlaveSettings
    {
        /// <summary>
        /// How the revision number is checked; the order is the one of the core's check type.
        /// </summary>
        public enum ECheckType
        {
            ENone,
            EEq,
            EHwEq,
            ELwEq,
            EEqOrG,
            ELwEqHwEqOrG,
            EHwEqLwEqOrG
        }

        /// <summary>
        /// How the mailbox sync managers of a slave are run: as described (EDefault), forced to
        /// buffered mode or forced to mailbox mode.
        /// </summary>
        public enum SyncManagerModes
        {
            EDefault,
            EBuffered,
            EMailbox
        }

        /// <summary>
        /// Kind of load an EtherCAT P slave puts on a supply voltage.
        /// </summary>
        public enum CurrentTypes
        {
            None,
            SwitchingRegulator,
            LowdropOutRegular,
            Resistor
        }

        public class SlaveSettings
        {
            public bool CheckVendorId { get; set; }
            public bool CheckProductCode { get; set; }
            public ECheckType CheckRevisionNo { get; set; }
            public bool CheckSerialNo { get; set; }
            public bool UseLrdLwr { get; set; }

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
            /// E-Bus current in mA; negative when the slave draws more than it supplies.
            /// </summary>
            public int EbusCurrent { get; set; }
            public bool PowerSupplyUs { get; set; }
            public bool EtherCatpSupported { get; set; }

            // EtherCAT P supply of the slave (Us: control voltage, Up: peripheral voltage): the
            // minimum voltage and the load the slave needs, whether an external load is attached,
            // and the voltage and current the supply chain gives it.
            public double MinVoltageUs { get; set; }
            public double MinVoltageUp { get; set; }
            public CurrentTypes CurrentTypeUs { get; set; }
            public CurrentTypes CurrentTypeUp { get; set; }
            public double LoadUs { get; set; }
            public double LoadUp { get; set; }
            public bool UsLoadEnable { get; set; }
            public bool UpLoadEnable { get; set; }
            public double ActualVoltageUs { get; set; }
            public double ActualVoltageUp { get; set; }
            public double DisplayCurrentUs { get; set; }
            public double DisplayCurrentUp { get; set; }

            public SlaveSettings Clone()
            {
                return (SlaveSettings)this.MemberwiseClone();
            }
        }

        public EcEniSlave Slave { get; private set; }

        public SlaveSettings Settings { get; private set; }

        private EcEniSlaveSettings(EcEniSlave slave)
        {
            this.Slave = slave;
            this.Settings = new SlaveSettings();
        }

        public static EcEniSlaveSettings Create(EcEniSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "slave can not be null"))
            {
                return null;
            }
            return new EcEniSlaveSettings(slave);
        }

        /// <summary>
        /// The settings live in this object; reading keeps them and only makes sure there are
        /// some.
        /// </summary>
        public void Read()
        {
            if (this.Settings == null)
            {
                this.Settings = new SlaveSettings();
            }
        }

        /// <summary>
        /// Takes over a copy of the given settings; the network is updated unless
        /// skipUpdateDependencies is set.
        /// </summary>
        public bool Write(SlaveSettings settings, bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.AssertArgument(settings != null, "settings can not be null"))
            {
                return false;
            }
            this.Settings = settings.Clone();
            if (!skipUpdateDependencies)
            {
                this.Slave.GetEniDocument().UpdateDependencies();
            }
            return true;
        }
    }
}
