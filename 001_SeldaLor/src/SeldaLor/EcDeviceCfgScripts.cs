/*
 * Builds and holds the start/stop script configuration for one EcDevice. The private constructor
 * seeds a DeviceScriptSettings with default flags and delays, then fills its eight script strings
 * from the device's Emi.ScriptsGrp. For device names containing the SLX350 master resource text,
 * it turns some app-scan options off. Create is the only way to get an instance and returns null
 * when its argument check reports a problem. Write swaps in a new settings object, raises
 * EOnScriptsTabChanged and calls UpdateDependencies(false). Read resets the settings to a fresh
 * default object when the device has an EniDevice.
 */
namespace SeldaLor
{
    using EcEniEngine;
    using EcResources;
    using System;
    using Logger = EcResources.Logger;

    public class EcDeviceCfgScripts
    {
        /// <summary>
        /// The device is fixed for the object's lifetime. Write reaches its Notifier and
        /// UpdateDependencies through it, and Read checks its EniDevice.
        /// </summary>
        private readonly EcDevice _device;
        private DeviceScriptSettings _settings;

        private EcDeviceCfgScripts(EcDevice device)
        {
            this._device = device;
            // The object initializer runs the DeviceScriptSettings constructor first, so the
            // enable flags and delays keep their defaults. Only the eight script strings are
            // overwritten with the Value of the matching ScriptsGrp entry, one attribute constant
            // per start/stop, target/app, scan/diag action.
            this.Settings = new DeviceScriptSettings {
                StartTargetScanScript = this._device.Emi.ScriptsGrp[EbDeviceXmlConstants.EStartTargetScanAttr].Value,
                StartAppScanScript = this._device.Emi.ScriptsGrp[EbDeviceXmlConstants.EStartAppScanAttr].Value,
                StopAppScanScript = this._device.Emi.ScriptsGrp[EbDeviceXmlConstants.EStopAppScanAttr].Value,
                StopTargetScanScript = this._device.Emi.ScriptsGrp[EbDeviceXmlConstants.EStopTargetScanAttr].Value,
                StartTargetDiagScript = this._device.Emi.ScriptsGrp[EbDeviceXmlConstants.EStartTargetDiagAttr].Value,
                StartAppDiagScript = this._device.Emi.ScriptsGrp[EbDeviceXmlConstants.EStartAppDiagAttr].Value,
                StopAppDiagScript = this._device.Emi.ScriptsGrp[EbDeviceXmlConstants.EStopAppDiagAttr].Value,
                StopTargetDiagScript = this._device.Emi.ScriptsGrp[EbDeviceXmlConstants.EStopTargetDiagAttr].Value
            };
            // This check runs after the defaults are set, so it overrides them. For a device whose
            // Name contains SLX350_MASTER_NAME, EnableStartAppScan, EnableStopAppScan and
            // EnableStartAppScanDelay end up false instead of the default true. The other five
            // actions are left as they are.
            if (device.Name.Contains(Resources.SLX350_MASTER_NAME))
            {
                this.Settings.EnableStartAppScan = false;
                this.Settings.EnableStopAppScan = false;
                this.Settings.EnableStartAppScanDelay = false;
            }
        }

        /// <summary>
        /// When AssertArgument reports true for a null device, null is returned rather than an
        /// instance, so callers must check the result. The constructor is private, so each instance
        /// goes through this check.
        /// </summary>
        public static EcDeviceCfgScripts Create(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, Resources.ERROR_ARGUMENT_INVALID_DEVICE + Resources.ERROR_ARGUMENT_NULL))
            {
                return null;
            }
            return new EcDeviceCfgScripts(device);
        }

        /// <summary>
        /// Without an EniDevice this returns and leaves Settings unchanged. Otherwise Settings is
        /// replaced by a new default DeviceScriptSettings: its eight script strings are null, its
        /// flags are the constructor defaults, and the values loaded by the constructor are no
        /// longer held in Settings.
        /// </summary>
        public void Read()
        {
            if (this._device.EniDevice == null)
            {
                return;
            }
            this.Settings = new DeviceScriptSettings();
        }

        /// <summary>
        /// The passed object is stored by reference, so later changes the caller makes to it show
        /// up in Settings. The notification is queued before UpdateDependencies(false) runs. The
        /// result is always true.
        /// </summary>
        public bool Write(DeviceScriptSettings settings, bool skipUpdateDependencies = false)
        {
            this.Settings = settings;
            this._device.Notifier.Add(NotificationCode.EOnScriptsTabChanged);
            this._device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Plain get/set with no checks, so null can be assigned here. Code reading Settings
        /// afterwards would then get null.
        /// </summary>
        public DeviceScriptSettings Settings
        {
            get
            {
                return this._settings;
            }
            set
            {
                this._settings = value;
            }
        }

        /// <summary>
        /// Settings for eight script actions: start or stop, target or app, scan or diag. Each
        /// action has four values: an enable flag, a delay-enable flag, a script string and a uint
        /// delay.
        /// </summary>
        public class DeviceScriptSettings
        {
            /// <summary>
            /// The 32 fields below are laid out per action, in the order enable, delay-enable,
            /// script and delay.
            /// </summary>
            private bool _enableStartTargetScan;
            private bool _enableStartTargetScanDelay;
            private string _startTargetScanScript;
            private uint _startTargetScanDelay;
            private bool _enableStartAppScan;
            private bool _enableStartAppScanDelay;
            private string _startAppScanScript;
            private uint _startAppScanDelay;
            private bool _enableStartTargetDiag;
            private bool _enableStartTargetDiagDelay;
            private string _startTargetDiagScript;
            private uint _startTargetDiagDelay;
            private bool _enableStartAppDiag;
            private bool _enableStartAppDiagDelay;
            private string _startAppDiagScript;
            private uint _startAppDiagDelay;
            private bool _enableStopTargetScan;
            private bool _enableStopTargetScanDelay;
            private string _stopTargetScanScript;
            private uint _stopTargetScanDelay;
            private bool _enableStopAppScan;
            private bool _enableStopAppScanDelay;
            private string _stopAppScanScript;
            private uint _stopAppScanDelay;
            private bool _enableStopTargetDiag;
            private bool _enableStopTargetDiagDelay;
            private string _stopTargetDiagScript;
            private uint _stopTargetDiagDelay;
            private bool _enableStopAppDiag;
            private bool _enableStopAppDiagDelay;
            private string _stopAppDiagScript;
            private uint _stopAppDiagDelay;

            /// <summary>
            /// Defaults: target actions off and app actions on. Of the delay flags, only start app
            /// scan and start app diag are on. Every delay is 10. Script strings are left null
            /// here; the outer constructor fills them from the device.
            /// </summary>
            public DeviceScriptSettings()
            {
                this.EnableStartTargetScan = false;
                this.EnableStartAppScan = true;
                this.EnableStartTargetDiag = false;
                this.EnableStartAppDiag = true;
                this.EnableStopTargetScan = false;
                this.EnableStopAppScan = true;
                this.EnableStopTargetDiag = false;
                this.EnableStopAppDiag = true;
                this.EnableStartTargetScanDelay = false;
                this.EnableStartAppScanDelay = true;
                this.EnableStartTargetDiagDelay = false;
                this.EnableStartAppDiagDelay = true;
                this.EnableStopTargetScanDelay = false;
                this.EnableStopAppScanDelay = false;
                this.EnableStopTargetDiagDelay = false;
                this.EnableStopAppDiagDelay = false;
                this.StartTargetScanDelay = 10;
                this.StartTargetDiagDelay = 10;
                this.StartAppScanDelay = 10;
                this.StartAppDiagDelay = 10;
                this.StopTargetScanDelay = 10;
                this.StopTargetDiagDelay = 10;
                this.StopAppScanDelay = 10;
                this.StopAppDiagDelay = 10;
            }

            /// <summary>
            /// Defaults to false, like every target-side enable flag.
            /// </summary>
            public bool EnableStartTargetScan
            {
                get
                {
                    return this._enableStartTargetScan;
                }
                set
                {
                    this._enableStartTargetScan = value;
                }
            }

            public bool EnableStartTargetScanDelay
            {
                get
                {
                    return this._enableStartTargetScanDelay;
                }
                set
                {
                    this._enableStartTargetScanDelay = value;
                }
            }

            public string StartTargetScanScript
            {
                get
                {
                    return this._startTargetScanScript;
                }
                set
                {
                    this._startTargetScanScript = value;
                }
            }

            /// <summary>
            /// The delay is unsigned, so it can't be negative; 0 is the lowest value. It defaults
            /// to 10.
            /// </summary>
            public uint StartTargetScanDelay
            {
                get
                {
                    return this._startTargetScanDelay;
                }
                set
                {
                    this._startTargetScanDelay = value;
                }
            }

            /// <summary>
            /// Defaults to true, but the outer constructor sets it to false for SLX350 master
            /// device names.
            /// </summary>
            public bool EnableStartAppScan
            {
                get
                {
                    return this._enableStartAppScan;
                }
                set
                {
                    this._enableStartAppScan = value;
                }
            }

            /// <summary>
            /// One of the two delay flags that default to true. It is also cleared for SLX350
            /// master device names.
            /// </summary>
            public bool EnableStartAppScanDelay
            {
                get
                {
                    return this._enableStartAppScanDelay;
                }
                set
                {
                    this._enableStartAppScanDelay = value;
                }
            }

            public string StartAppScanScript
            {
                get
                {
                    return this._startAppScanScript;
                }
                set
                {
                    this._startAppScanScript = value;
                }
            }

            public uint StartAppScanDelay
            {
                get
                {
                    return this._startAppScanDelay;
                }
                set
                {
                    this._startAppScanDelay = value;
                }
            }

            public bool EnableStartTargetDiag
            {
                get
                {
                    return this._enableStartTargetDiag;
                }
                set
                {
                    this._enableStartTargetDiag = value;
                }
            }

            public bool EnableStartTargetDiagDelay
            {
                get
                {
                    return this._enableStartTargetDiagDelay;
                }
                set
                {
                    this._enableStartTargetDiagDelay = value;
                }
            }

            public string StartTargetDiagScript
            {
                get
                {
                    return this._startTargetDiagScript;
                }
                set
                {
                    this._startTargetDiagScript = value;
                }
            }

            public uint StartTargetDiagDelay
            {
                get
                {
                    return this._startTargetDiagDelay;
                }
                set
                {
                    this._startTargetDiagDelay = value;
                }
            }

            public bool EnableStartAppDiag
            {
                get
                {
                    return this._enableStartAppDiag;
                }
                set
                {
                    this._enableStartAppDiag = value;
                }
            }

            /// <summary>
            /// The other delay flag that defaults to true. No device-name rule touches it.
            /// </summary>
            public bool EnableStartAppDiagDelay
            {
                get
                {
                    return this._enableStartAppDiagDelay;
                }
                set
                {
                    this._enableStartAppDiagDelay = value;
                }
            }

            public string StartAppDiagScript
            {
                get
                {
                    return this._startAppDiagScript;
                }
                set
                {
                    this._startAppDiagScript = value;
                }
            }

            public uint StartAppDiagDelay
            {
                get
                {
                    return this._startAppDiagDelay;
                }
                set
                {
                    this._startAppDiagDelay = value;
                }
            }

            public bool EnableStopTargetScan
            {
                get
                {
                    return this._enableStopTargetScan;
                }
                set
                {
                    this._enableStopTargetScan = value;
                }
            }

            public bool EnableStopTargetScanDelay
            {
                get
                {
                    return this._enableStopTargetScanDelay;
                }
                set
                {
                    this._enableStopTargetScanDelay = value;
                }
            }

            public string StopTargetScanScript
            {
                get
                {
                    return this._stopTargetScanScript;
                }
                set
                {
                    this._stopTargetScanScript = value;
                }
            }

            public uint StopTargetScanDelay
            {
                get
                {
                    return this._stopTargetScanDelay;
                }
                set
                {
                    this._stopTargetScanDelay = value;
                }
            }

            /// <summary>
            /// Defaults to true and is cleared for SLX350 master device names, together with
            /// EnableStartAppScan.
            /// </summary>
            public bool EnableStopAppScan
            {
                get
                {
                    return this._enableStopAppScan;
                }
                set
                {
                    this._enableStopAppScan = value;
                }
            }

            /// <summary>
            /// Defaults to false, unlike the matching start flag.
            /// </summary>
            public bool EnableStopAppScanDelay
            {
                get
                {
                    return this._enableStopAppScanDelay;
                }
                set
                {
                    this._enableStopAppScanDelay = value;
                }
            }

            public string StopAppScanScript
            {
                get
                {
                    return this._stopAppScanScript;
                }
                set
                {
                    this._stopAppScanScript = value;
                }
            }

            public uint StopAppScanDelay
            {
                get
                {
                    return this._stopAppScanDelay;
                }
                set
                {
                    this._stopAppScanDelay = value;
                }
            }

            public bool EnableStopTargetDiag
            {
                get
                {
                    return this._enableStopTargetDiag;
                }
                set
                {
                    this._enableStopTargetDiag = value;
                }
            }

            public bool EnableStopTargetDiagDelay
            {
                get
                {
                    return this._enableStopTargetDiagDelay;
                }
                set
                {
                    this._enableStopTargetDiagDelay = value;
                }
            }

            public string StopTargetDiagScript
            {
                get
                {
                    return this._stopTargetDiagScript;
                }
                set
                {
                    this._stopTargetDiagScript = value;
                }
            }

            public uint StopTargetDiagDelay
            {
                get
                {
                    return this._stopTargetDiagDelay;
                }
                set
                {
                    this._stopTargetDiagDelay = value;
                }
            }

            public bool EnableStopAppDiag
            {
                get
                {
                    return this._enableStopAppDiag;
                }
                set
                {
                    this._enableStopAppDiag = value;
                }
            }

            public bool EnableStopAppDiagDelay
            {
                get
                {
                    return this._enableStopAppDiagDelay;
                }
                set
                {
                    this._enableStopAppDiagDelay = value;
                }
            }

            public string StopAppDiagScript
            {
                get
                {
                    return this._stopAppDiagScript;
                }
                set
                {
                    this._stopAppDiagScript = value;
                }
            }

            /// <summary>
            /// Last of the eight delays, also 10 by default. None of the delay values are changed
            /// by the device-name rule.
            /// </summary>
            public uint StopAppDiagDelay
            {
                get
                {
                    return this._stopAppDiagDelay;
                }
                set
                {
                    this._stopAppDiagDelay = value;
                }
            }
        }
    }
}
