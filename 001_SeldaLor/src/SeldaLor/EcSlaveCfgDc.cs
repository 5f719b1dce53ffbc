using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// Settings class for the DC tab
    /// </summary>
    public class EcSlaveCfgDc
    {
        #region Variables

        readonly EcSlave setting;

        #endregion// Variables

        #region Properties

        /// <summary>
        /// Operation modes to be displayed in the setting mask.
        /// </summary>
        public ReadOnlyCollection<OpModeEntry> OpModes { get; set; }

        /// <summary>
        /// DC settings (do not modify directly in GUI)
        /// </summary>
        public DcSettings Settings { get; set; }

        /// <summary>
        /// DC flag
        /// </summary>
        public bool DcActive { get { return setting.EniSlave.DcData.DcActive; } }

        #endregion// Properties

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="slave">Slave object</param>
        EcSlaveCfgDc(EcSlave slave)
        {
            setting = slave;
            // Start with an empty list and default settings so that a slave without an ENI object
            // still yields usable, non-null OpModes and Settings.
            OpModes = new List<OpModeEntry>().AsReadOnly();
            Settings = new DcSettings();
            if (slave.EniSlave != null)
            {
                // Each ENI operation mode is copied into a new entry, so edits in the setting mask
                // do not touch the ENI list until Write is called.
                List<OpModeEntry> localList = slave.EniSlave.DcData.OpModes.Select(ConvertOpMode).ToList();
                OpModes = localList.AsReadOnly();
            }
        }

        /// <summary>
        /// Create slave configuration DC settings.
        /// </summary>
        /// <param name="slave">Slave object</param>
        /// <returns>Slave configuration DC settings, or <c>null</c> on error.</returns>
        public static EcSlaveCfgDc Create(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null)) return null;

            EcSlaveCfgDc result = new EcSlaveCfgDc(slave);
            result.Read();

            return result;
        }

        /// <summary>
        /// Read settings from the ENI object
        /// </summary>
        public void Read()
        {
            // Without an ENI object, or when the slave does not support DC, Settings keeps its
            // previous value (the empty default right after construction).
            if (setting.EniSlave == null) return;
            if (!setting.EniSlave.IsSupported(EcEniSlave.EFeature.EDc)) return;

            Settings = CreateSettings(setting.EniSlave);
        }

        #endregion// Construction

        #region Write

        /// <summary>
        /// Write dc settings to the ENI object.
        /// </summary>
        /// <param name="settings">Dc settings.</param>
        /// <param name="skipUpdateDependencies">Flag whether to skip the update of slave dependencies.</param>
        /// <returns><c>True</c> if the ENI was changed, otherwise <c>false</c>.</returns>
        public bool Write(DcSettings settings, bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.AssertArgument(settings != null)) return false;

            // The given object is stored by reference, so later changes by the caller are visible
            // through Settings without another Write.
            Settings = settings;
            if (setting.EniSlave == null) return false;
            // set values on ENI settings
            ApplySettingsToEni(Settings, setting.EniSlave.DcData.Settings);
            // take over settings also on ENI object
            setting.EniSlave.DcData.Write(setting.EniSlave.DcData.Settings, false);
            // The user interface is notified only after the ENI object has taken over the values,
            // so handlers read the new mode.
            setting.Device.Notifier.Add(NotificationCode.EOnDcTabChanged, null);
            // Dependent slaves are updated last because they read from the ENI object written
            // above; when skipUpdateDependencies is true, the flag is passed on for the slave to
            // honour.
            setting.UpdateSlaveDependencies(skipUpdateDependencies);
            // Returns true even if the new mode equals the old one; use SettingsChanged beforehand
            // to avoid needless writes and notifications.
            return true;
        }

        internal static void ApplySettingsToEni(DcSettings myCfg, EcEniSlaveDc.DcSettings eniCfg)
        {
            if (Logger.InternalError.AssertArgument(myCfg != null)) return;
            if (Logger.InternalError.AssertArgument(eniCfg != null)) return;

            // Only the selected operation mode is transferred; a fresh ENI entry is created, so
            // the ENI never shares an object with the GUI settings.
            eniCfg.OpMode = ConvertOpMode(myCfg.OpMode);
        }

        /// <summary>
        /// Test two settings for equality.
        /// </summary>
        /// <param name="settings1">First settings object
        /// </param><param name="settings2">Second settings object</param>
        /// <returns>Returns true if settings are not equal</returns>
        public static bool SettingsChanged(DcSettings settings1, DcSettings settings2)
        {
            // A null argument reports "not changed", so callers will not write on a failed
            // assertion.
            if (Logger.InternalError.AssertArgument(settings1 != null)) return false;
            if (Logger.InternalError.AssertArgument(settings2 != null)) return false;

            // The two modes are compared by their property values, not by reference, so two
            // separately converted copies of the same mode count as unchanged.
            return !EcListHelper.PropertiesEquals(settings1.OpMode, settings2.OpMode);
        }

        #endregion// Write

        #region Utility

        /// <summary>
        /// Create slave configuration DC settings.
        /// </summary>
        /// <param name="eniSlave">Slave object</param>
        /// <returns>Slave configuration DC settings, or <c>null</c> on error.</returns>
        public static DcSettings CreateSettings(EcEniSlave eniSlave)
        {
            if (Logger.InternalError.AssertArgument(eniSlave != null)) return null;

            EcEniSlaveDc.DcSettings eniSettings = eniSlave.DcData.Settings;
            // A null OpMode in the ENI settings makes ConvertOpMode assert and leaves OpMode null
            // here.
            DcSettings result = new DcSettings
            {
                OpMode = ConvertOpMode(eniSettings.OpMode)
            };
            return result;
        }

        /// <summary>
        /// Convert slave operation mode to configuration operation mode.
        /// </summary>
        /// <param name="ecOpMode">Slave operation mode.</param>
        /// <returns>Slave configuration operation mode.</returns>
        public static OpModeEntry ConvertOpMode(EcEniSlaveDc.OpModeEntry ecOpMode)
        {
            if (Logger.InternalError.AssertArgument(ecOpMode != null)) return null;

            // Every field is copied; keep this list and the reverse conversion in step, or a round
            // trip through the GUI will lose the missing field.
            return new OpModeEntry
            {
                IsUserDefined = ecOpMode.IsUserDefined,
                Name = ecOpMode.Name,
                Description = ecOpMode.Description,
                RegLatch = ecOpMode.RegLatch,
                RegSyncControl = ecOpMode.RegSyncControl,

                FactorCycleTimeSync0 = ecOpMode.FactorCycleTimeSync0,
                CycleTimeSync0 = ecOpMode.CycleTimeSync0,
                FactorShiftTimeSync0 = ecOpMode.FactorShiftTimeSync0,
                ShiftTimeSync0 = ecOpMode.ShiftTimeSync0,

                FactorCycleTimeSync1 = ecOpMode.FactorCycleTimeSync1,
                CycleTimeSync1 = ecOpMode.CycleTimeSync1,
                FactorShiftTimeSync1 = ecOpMode.FactorShiftTimeSync1,
                ShiftTimeSync1 = ecOpMode.ShiftTimeSync1,
            };
        }

        /// <summary>
        /// Convert configuration operation mode to slave operation mode.
        /// </summary>
        /// <param name="ecOpMode">Slave configuration operation mode.</param>
        /// <returns>Slave operation mode</returns>
        public static EcEniSlaveDc.OpModeEntry ConvertOpMode(OpModeEntry ecOpMode)
        {
            if (Logger.InternalError.AssertArgument(ecOpMode != null)) return null;

            return new EcEniSlaveDc.OpModeEntry
            {
                IsUserDefined = ecOpMode.IsUserDefined,
                Name = ecOpMode.Name,
                Description = ecOpMode.Description,
                RegLatch = ecOpMode.RegLatch,
                RegSyncControl = ecOpMode.RegSyncControl,

                FactorCycleTimeSync0 = ecOpMode.FactorCycleTimeSync0,
                CycleTimeSync0 = ecOpMode.CycleTimeSync0,
                FactorShiftTimeSync0 = ecOpMode.FactorShiftTimeSync0,
                ShiftTimeSync0 = ecOpMode.ShiftTimeSync0,

                FactorCycleTimeSync1 = ecOpMode.FactorCycleTimeSync1,
                CycleTimeSync1 = ecOpMode.CycleTimeSync1,
                FactorShiftTimeSync1 = ecOpMode.FactorShiftTimeSync1,
                ShiftTimeSync1 = ecOpMode.ShiftTimeSync1,
            };
        }

        /// <summary>
        /// Update a user-defined operation mode from another user-defined operation mode.
        /// </summary>
        /// <param name="src">Source operation mode</param>
        /// <param name="dst">Destination operation mode</param>
        public static void UpdateUserDefinedOpMode(OpModeEntry src, OpModeEntry dst)
        {
            // Name and IsUserDefined are left untouched, so the destination keeps its identity and
            // its SearchKey only changes through Description.
            if (Logger.InternalError.AssertArgument(src != null)) return;
            if (Logger.InternalError.AssertArgument(dst != null)) return;

            dst.Description = src.Description;
            dst.RegLatch = src.RegLatch;
            dst.RegSyncControl = src.RegSyncControl;

            // The factor values are copied together with the ns values so the pair stays
            // consistent; a factor of null is copied as null.
            dst.FactorCycleTimeSync0 = src.FactorCycleTimeSync0;
            dst.CycleTimeSync0 = src.CycleTimeSync0;
            dst.FactorShiftTimeSync0 = src.FactorShiftTimeSync0;
            dst.ShiftTimeSync0 = src.ShiftTimeSync0;

            dst.FactorCycleTimeSync1 = src.FactorCycleTimeSync1;
            dst.CycleTimeSync1 = src.CycleTimeSync1;
            dst.FactorShiftTimeSync1 = src.FactorShiftTimeSync1;
            dst.ShiftTimeSync1 = src.ShiftTimeSync1;
        }

        #endregion// Utility

        #region Helper classes

        /// <summary>
        /// Helper class to store an operation mode
        /// </summary>
        public class OpModeEntry : EcEniSlaveDc.IOpModeEntry
        {
            readonly EcEniSlaveDc.OpModeEntryHelper regHelper;

            #region Property implementation: IOpModeEntry

            /// <summary>
            /// Flag whether this operation mode is user-defined.
            /// </summary>
            public bool IsUserDefined { get; set; }

            /// <summary>
            /// Name identifier of operation mode.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Translatable description of operation mode.
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// Bitmask
            /// </summary>
            public byte RegLatch { get; set; }

            /// <summary>
            /// Bitmask
            /// </summary>
            public byte RegSyncControl { get; set; }

            /// <summary>
            /// Calculated value in units of [25 µs]
            /// </summary>
            public int? FactorCycleTimeSync0 { get; set; }

            /// <summary>
            /// Value in units of [ns]
            /// </summary>
            public uint CycleTimeSync0 { get; set; }

            /// <summary>
            /// Calculated value in units of [25 µs]
            /// </summary>
            public int? FactorShiftTimeSync0 { get; set; }

            /// <summary>
            /// Value in units of [ns]
            /// </summary>
            public int ShiftTimeSync0 { get; set; }

            /// <summary>
            /// Calculated value in units of [25 µs]
            /// </summary>
            public int? FactorCycleTimeSync1 { get; set; }

            /// <summary>
            /// Value in units of [ns]
            /// </summary>
            public uint CycleTimeSync1 { get; set; }

            /// <summary>
            /// Calculated value in units of [25 µs]
            /// </summary>
            public int? FactorShiftTimeSync1 { get; set; }

            /// <summary>
            /// Value in units of [ns]
            /// </summary>
            public int ShiftTimeSync1 { get; set; }

            /// <summary>
            /// Helper object.
            /// </summary>
            public EcEniSlaveDc.OpModeEntryHelper RegHelper { get { return this.regHelper; } }
            #endregion// Property implementation: IOpModeEntry

            #region Properties

            /// <summary>
            /// Key to find this entry in a list.
            /// </summary>
            public String SearchKey
            {
                get
                {
                    // A null Name yields a null key after the assertion instead of an exception.
                    if (Logger.InternalError.AssertArgument(Name != null))
                        return null;

                    // The mode with this constant name is keyed by its name alone; every other
                    // mode uses "Name - Description", for example "A - B", so that entries sharing
                    // a name can still be told apart.
                    if (Name.Equals(Constants.RaTOpModeCplx))
                    {
                        return Name;
                    }
                    else
                    {
                        return Name + @" - " + Description;
                    }
                }
            }

            #endregion// Properties

            /// <summary>
            /// Default constructor.
            /// </summary>
            public OpModeEntry()
            {
                // The helper is built over this entry itself, so it always reflects the current
                // property values rather than a snapshot; a new entry gets its own helper.
                this.regHelper = new EcEniSlaveDc.OpModeEntryHelper(this);
            }

            /// <summary>
            /// Returns the name or description of the user defined operation mode.
            /// </summary>
            /// <returns>Name or description of operation mode.</returns>
            public override string ToString()
            {
                // The description is preferred for display; the name is shown only when no
                // description is set.
                return (Description ?? Name);
            }
        }

        /// <summary>
        /// DC settings with operational mode object
        /// </summary>
        public class DcSettings
        {
            /// <summary>
            /// Selected operational mode
            /// </summary>
            public OpModeEntry OpMode { get; set; }
        }

        #endregion// Helper classes
    }
}
