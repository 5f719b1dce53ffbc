/*
 * Keeps one device's motion settings as a single DeviceMotionSettings object, built with fixed
 * defaults and a motion ENI path from the global I/O manager. Read discards the current object for
 * a fresh default one when the device has an ENI device and otherwise leaves it alone; Write
 * stores the given object, queues EOnMotionTabChanged and then calls UpdateDependencies. Instances
 * come only from Create, which gives null for a null device.
 */
using System.IO;
using System.Xml.Serialization;
using EcEniEngine;
using EcResources;

namespace SeldaLor
{
    /// <summary>
    /// DeviceCfgMotion
    /// </summary>
    public class EcDeviceCfgMotion
    {
        private readonly EcDevice _device;

        public class DeviceMotionSettings
        {
            // Enable Ras
            private bool _enableRas;
            public bool EnableRas
            {
                get { return _enableRas; }
                set { _enableRas = value; }
            }

            // Ras Port
            private uint _port;
            public uint Port
            {
                get { return _port; }
                set { _port = value; }
            }

            // Auxiliary Clock
            private bool _auxClock;
            public bool AuxClock
            {
                get { return _auxClock; }
                set { _auxClock = value; }
            }

            // CPU Affinity
            private uint _cpuAffinity;
            public uint CpuAffinity
            {
                get { return _cpuAffinity; }
                set { _cpuAffinity = value; }
            }

            // Link Layer for motion
            private string _linklayerMotion;
            public string LinkLayerMotion
            {
                get { return _linklayerMotion; }
                set { _linklayerMotion = value; }
            }

            // Name of the Eni config file path
            private string _eniPathMotion;
            public string EniPathMotion
            {
                get { return _eniPathMotion; }
                set { _eniPathMotion = value; }
            }

            // Perform Measurement
            private bool _perfMeasurement;
            public bool PerfMeasurement
            {
                get { return _perfMeasurement; }
                set { _perfMeasurement = value; }
            }

            // Set Verbosity Level
            private uint _verbosityLevel;
            public uint VerbosityLevel
            {
                get { return _verbosityLevel; }
                set { _verbosityLevel = value; }
            }

            // Auto Export
            private bool _autoExport;
            public bool AutoExport
            {
                get { return _autoExport; }
                set { _autoExport = value; }
            }


            public DeviceMotionSettings()
            {
                EnableRas = true;
                Port = 6000;
                AuxClock = false;
                CpuAffinity = 1;
                LinkLayerMotion = EcSchemaConstants.EEciLinkLayerNameDefault;
                // The path is built when each settings object is constructed, so every new
                // instance, including each call to Read, asks the global I/O manager again.
                EniPathMotion = Path.Combine(EcAppInstance.GlobalIoManager.GetMotionPath(), EcSchemaConstants.EEniMotionPath);
                PerfMeasurement = false;
                AutoExport = true;
                VerbosityLevel = 1;
            }
        }

        // Holds settings for the device
        private DeviceMotionSettings _settings;
        public DeviceMotionSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }
        /// <summary>
        /// No null check here; Create has already rejected a null device.
        /// </summary>
        private EcDeviceCfgMotion(EcDevice device)
        {
            _device = device;
            Settings = new DeviceMotionSettings(); 
        }
        public static EcDeviceCfgMotion Create(EcDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null,"killmefaster"))
            {
                return null;
            }
            return new EcDeviceCfgMotion(device);
        }

        /// <summary>
        /// No values are read from the device; when it has an ENI device, the current settings are
        /// replaced with defaults, and any earlier Write is lost.
        /// </summary>
        public void Read()
        {
            if (_device.EniDevice == null)
            {
                return;
            }
            // Create a new settings instance
            Settings = new DeviceMotionSettings();
        }

        /// <summary>
        /// Stores the caller's object itself, so later edits to it change this configuration
        /// without a new notification; always returns true.
        /// </summary>
        public bool Write(DeviceMotionSettings settings, bool skipUpdateDependencies=false)
        {
            _settings = settings;
            _device.Notifier.Add(NotificationCode.EOnMotionTabChanged);
            _device.UpdateDependencies();
            return true;
        }
    }
}
