using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// The master settings of one device. Settings is edited in place by the callers and committed
    /// with Write.
    /// </summary>
    public class EcEniDeviceSettings
    {
        #region Local types

        public class MasterProperty
        {
            public string Name { get; set; }

            public string Value { get; set; }
        }

        public class CyclicTask
        {
            public string Comment { get; set; }

            public uint? CycleTime { get; set; }

            public uint? CycleFrequency { get; set; }

            public string TaskId { get; set; }

            /// <summary>
            /// Bytes of process data the task's frames carry from the slaves.
            /// </summary>
            public uint InputPdoSize { get; set; }

            /// <summary>
            /// Bytes of process data the task's frames carry to the slaves.
            /// </summary>
            public uint OutputPdoSize { get; set; }

            /// <summary>
            /// Bytes the task puts on the wire per cycle, frame headers included.
            /// </summary>
            public uint EthernetSize { get; set; }

            public uint FrameCount { get; set; }
        }

        public class DeviceSettings
        {
            public uint CycleTimeUs { get; set; }

            public uint? CycleFrequency { get; set; }

            public uint InitCmdsRetries { get; set; }

            public string LocalEniFile { get; set; }

            public SeldaLor.EcDeviceCfgSettings.SettingsDcMode DcMode { get; set; }

            public uint? ManualRefClock { get; set; }

            public bool ContinuousRunTimeMeasuring { get; set; }

            public bool SyncWindowMonitoring { get; set; }

            public bool SystemTime64Bit { get; set; }

            public uint ExternalSyncSlaveAddress { get; set; }

            public byte[] SourceMacAddress { get; set; }

            public List<MasterProperty> MasterProperties { get; set; }

            public List<CyclicTask> CyclicTasks { get; set; }

            public bool ByteAlignProcessImage { get; set; }

            public EcEniDevice.SettingsProcessImageLayout ProcessImageLayout { get; set; }

            public EcEniDevice.SettingsCyclicFrameLayoutMode CyclicFrameLayout { get; set; }

            public bool WordAlignEthercatDatagrams { get; set; }

            public bool EtherTypeUdp { get; set; }

            public bool RemoveDcNopCommand { get; set; }

            public bool DcSupported { get; set; }

            public EcEniDevice.EProtocols DisabledProtocols { get; set; }

            /// <summary>
            /// The slave that serves as DC reference clock, or null when none is chosen.
            /// </summary>
            public EcEniSlave ReferenceClock { get; set; }

            /// <summary>
            /// A 1 ms bus cycle and bus-shift DC mode, as the application settings start with.
            /// </summary>
            public DeviceSettings()
            {
                CycleTimeUs = 1000;
                DcMode = SeldaLor.EcDeviceCfgSettings.SettingsDcMode.EDcModeBusShift;
                DcSupported = true;
                MasterProperties = new List<MasterProperty>();
                CyclicTasks = new List<CyclicTask>();
            }
        }

        #endregion

        private readonly EcEniDevice device;

        public DeviceSettings Settings { get; private set; }

        private EcEniDeviceSettings(EcEniDevice device)
        {
            this.device = device;
            Settings = new DeviceSettings();
        }

        public static EcEniDeviceSettings Create(EcEniDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device is null"))
            {
                return null;
            }

            return new EcEniDeviceSettings(device);
        }

        /// <summary>
        /// Takes the given object over as the device settings (not a copy) and marks the
        /// dependencies of the device as changed.
        /// </summary>
        public bool Write(DeviceSettings settings, bool skipUpdateDependencies = false)
        {
            if (EcResources.Logger.InternalError.AssertArgument(settings != null, "settings is null"))
            {
                return false;
            }

            Settings = settings;

            if (!skipUpdateDependencies)
            {
                device.UpdateDependencies();
            }

            return true;
        }
    }
}
