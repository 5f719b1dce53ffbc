/*
 * Converts the distributed-clock operating modes of an EcSlave between the slave's
 * EcSlaveCfgDc.OpModeEntry form, which holds times in nanoseconds plus cycle factors, and the
 * OpModeEntry form here, which holds a mode and times in microseconds for each of two sync units.
 * Create builds an instance, converts each mode in the slave's DcData.OpModes into the OpModes
 * list, then calls Apply. Apply rebuilds that list when the master cycle time has changed and
 * rereads the current settings from the ENI slave. ConvertOpMode and ToEcOpModeEntry are the two
 * directions, and both resolve factors against MasterCycleTimeNs, which is recomputed from the
 * device settings on every read. The static wrappers build a new instance for each call.
 */
namespace SeldaLor
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using EcResources;
    using Logger = EcResources.Logger;

    //================================================================
    // EcSlaveCfgDcV1
    //================================================================
    public class EcSlaveCfgDcV1
    {
        /// <summary>
        /// Slave whose ENI and DC data every conversion reads; it is set once in the constructor.
        /// </summary>
        private readonly EcSlave m_Slave;
        /// <summary>
        /// Cache of converted modes. ConvertOpMode returns entries from here for device-defined
        /// modes, so it must be emptied before a rebuild that should pick up new times.
        /// </summary>
        private ReadOnlyCollection<OpModeEntry> m_OpModes;
        /// <summary>
        /// Master cycle time in ns that OpModes was built with; Apply compares it with
        /// MasterCycleTimeNs to decide on a rebuild.
        /// </summary>
        private uint m_CycleTimeNs;
        private DcSettings m_Settings;

        //----------------------------------------------------------------
        // Properties
        //----------------------------------------------------------------
        public ReadOnlyCollection<OpModeEntry> OpModes
        {
            get { return m_OpModes; }
            set { m_OpModes = value; }
        }

        /// <summary>
        /// Master cycle time in [ns] which was defined in the ENI for this slave.
        /// A value of 0 means unknown. It will be calculated on request only.
        /// </summary>
        public uint CycleTimeNs
        {
            get { return m_CycleTimeNs; }
            private set { m_CycleTimeNs = value; }
        }

        /// <summary>
        /// Computed on every read, not cached. It starts from the device's bus cycle settings
        /// (CycleTimeUs and CycleFrequency) and, when the slave's task id is not 0, switches to
        /// that cyclic task's settings if a task with that id exists.
        /// </summary>
        public uint MasterCycleTimeNs
        {
            get
            {
                uint cyclicTask = m_Slave.Device.GetSlaveTaskId(m_Slave);  // Bus cycle task
                EcEniEngine.EcEniDevice.CycleTimeInfo masterCycleTime = new EcEniEngine.EcEniDevice.CycleTimeInfo(m_Slave.Device.SettingsData.Settings.CycleTimeUs, m_Slave.Device.SettingsData.Settings.CycleFrequency);
                if (cyclicTask != 0)
                {   // Not the bus cycle task
                    // Task ids are held as strings, so the numeric id is compared through
                    // ToString; no match keeps the bus cycle time.
                    EcDeviceCfgSettings.CyclicTask task = m_Slave.Device.SettingsData.Settings.CyclicTasks.FirstOrDefault(pct => pct.TaskId.Equals(cyclicTask.ToString()));
                    if (task != null)
                    {
                        masterCycleTime.Update(task.CycleTime, task.CycleFrequency);
                    }

                }
                return masterCycleTime.CycleTimeNs;
            }
        }

        public DcSettings Settings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }

        /// <summary>
        /// Read straight from the ENI slave's DC data on each access; it does not depend on OpModes
        /// or Settings.
        /// </summary>
        public bool DcActive
        {
            get { return m_Slave.EniSlave.DcData.DcActive; }
        }

        //================================================================
        // Constructor
        //================================================================
        private EcSlaveCfgDcV1(EcSlave slave)
        {
            m_Slave = slave;
            // These defaults keep OpModes and Settings non-null even when the slave has no ENI
            // data.
            OpModes = new List<OpModeEntry>().AsReadOnly();
            Settings = new DcSettings();

            if (slave.EniSlave != null)
            {
                // OpModes is still empty at this point, so ConvertOpMode builds a new entry for
                // every mode instead of returning a cached one.
                var opModes = slave.DcData.OpModes.Select(pom => ConvertOpMode(pom)).ToList();
                OpModes = opModes.AsReadOnly();
                // Without ENI data this stays 0, which makes Apply treat the list as stale.
                CycleTimeNs = MasterCycleTimeNs;
            }
        }

        /// <summary>
        /// Each call builds and applies a separate instance through Create, so the result is
        /// computed against the master cycle time at that moment and is not shared with other
        /// calls.
        /// </summary>
        public static OpModeEntry ConvertOpMode(EcSlave slave, EcSlaveCfgDc.OpModeEntry ecOpMode)
        {
            return Create(slave).ConvertOpMode(ecOpMode);
        }

        public static EcSlaveCfgDc.OpModeEntry ConvertOpMode(EcSlave slave, OpModeEntry ecOpMode)
        {
            return Create(slave).ToEcOpModeEntry(ecOpMode);
        }


        //================================================================
        // Create
        //================================================================
        internal static EcSlaveCfgDcV1 Create(EcSlave slave)
        {
            // AssertArgument is given the condition slave != null; when it returns true, no
            // instance is built and null is returned.
            if (Logger.InternalError.AssertArgument(slave != null))
            {
                return null;
            }

            EcSlaveCfgDcV1 cfgDc = new EcSlaveCfgDcV1(slave);
            // Apply runs right after construction so that Settings holds the mode read from the
            // slave.
            cfgDc.Apply();

            return cfgDc;
        }

        //================================================================
        // Apply
        //================================================================
        internal void Apply()
        {
            // Without DC support neither OpModes nor Settings is refreshed, so after Create the
            // Settings object is still the empty one from the constructor.
            if (!m_Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.EDc))
            {   // DC not supported
                return;
            }

            // A stored 0 always forces a rebuild. For example, if the bus cycle changes from
            // 1000000 to 500000 ns, the stored 1000000 no longer matches and every mode is
            // converted again.
            if (CycleTimeNs == 0
                || CycleTimeNs != MasterCycleTimeNs)
            {   // Cycle time changed: Re-create op modes
                // Emptying the list first is required. Otherwise ConvertOpMode would find the old
                // device-defined entries and return them with times derived from the previous
                // cycle.
                OpModes = new List<OpModeEntry>().AsReadOnly();
                var opModes = m_Slave.DcData.OpModes.Select(pom => ConvertOpMode(pom)).ToList();
                OpModes = opModes.AsReadOnly();
                CycleTimeNs = MasterCycleTimeNs;
            }

            // Settings is reread on every Apply, even when the modes were not rebuilt.
            Settings = ReadSettings();
        }

        //================================================================
        // WriteSettings
        //================================================================
        internal bool WriteSettings(DcSettings settings, bool doChecking = false)
        {
            // Returns false when AssertArgument, given settings != null, returns true; otherwise
            // the result of DcData.Write is passed through.
            if (Logger.InternalError.AssertArgument(settings != null))
            {
                return false;
            }

            EcSlaveCfgDc.DcSettings ecSettigns = new EcSlaveCfgDc.DcSettings();
            // Only the op mode is transferred; ToEcOpModeEntry picks either the matching device
            // mode or the user-defined slot on the slave.
            ecSettigns.OpMode = ToEcOpModeEntry(settings.OpMode);
            return m_Slave.DcData.Write(ecSettigns, doChecking);
        }

        //================================================================
        // ReadSettings
        //================================================================
        private DcSettings ReadSettings()
        {
            // The active DC state comes from the ENI slave, not from DcData.OpModes.
            EcEniEngine.EcEniSlaveDc dcState = EcEniEngine.EcEniSlaveDc.Create(m_Slave.EniSlave);
            dcState.Read();
            var settingsDc = dcState.Settings;

            DcSettings settings = new DcSettings();
            // The ENI op mode passes through EcSlaveCfgDc.ConvertOpMode and then this class's
            // ConvertOpMode, so a device-defined mode resolves to the instance already held in
            // OpModes.
            settings.OpMode = ConvertOpMode(EcSlaveCfgDc.ConvertOpMode(settingsDc.OpMode));

            return settings;
        }

        //----------------------------------------------------------------
        // ConvertOpMode
        //----------------------------------------------------------------
        internal OpModeEntry ConvertOpMode(EcSlaveCfgDc.OpModeEntry ecOpMode)
        {
            // Device-defined modes are matched by name and description and returned as the cached
            // instance, so callers share and may change the same object held in OpModes.
            OpModeEntry opMode = OpModes.FirstOrDefault(pom => !pom.IsUserDefined && pom.Name.Equals(ecOpMode.Name) && string.Equals(pom.Description, ecOpMode.Description));
            if (opMode != null)
            {
                return opMode;
            }

            // Name = "Unknown" for a user defined dc-op-mode
            // Description = description read from slave eeprom (if any)
            bool isUserDefinedOpMode = ecOpMode.Name.Equals(EcString.cUnknown);
            // Register flags are copied as they are; the sync-unit modes and times are derived
            // below from the cycle, factor and shift fields.
            opMode = new OpModeEntry
            {
                IsUserDefined = isUserDefinedOpMode,
                Name = ecOpMode.Name,
                Description = ecOpMode.Description,
                UseSyncUnits = ecOpMode.RegHelper.SyncOutEnabled,
                AssignActivate = ecOpMode.RegHelper.AssignActivate,
                Latch0Enabled = ecOpMode.RegHelper.Latch0Enabled,
                Latch1Enabled = ecOpMode.RegHelper.Latch1Enabled,
            };

            var ecSettings = ecOpMode;

            bool syncOut0 = ecOpMode.RegHelper.Sync0Enabled;
            // A positive absolute CycleTimeSync0 marks sync unit 0 as user defined; zero means it
            // follows the master cycle.
            ECycleTime syncOut0CylceTimeMode = ecSettings.CycleTimeSync0 > 0 ? ECycleTime.EUserDef : ECycleTime.EMaster;
            double cycleFactor = 1.0;
            // FactorCycleTimeSync0 scales the master cycle: a positive factor multiplies it and a
            // negative one divides by its magnitude. With a 1000000 ns master cycle, factor 2
            // gives 2000 us, factor -2 gives 500 us, and null or 0 leaves 1000 us.
            if (ecSettings.FactorCycleTimeSync0 != null && ecSettings.FactorCycleTimeSync0 != 0)
            {
                cycleFactor = ecSettings.FactorCycleTimeSync0 < 0 ? 1.0 / Math.Abs((double)ecSettings.FactorCycleTimeSync0) : (double)ecSettings.FactorCycleTimeSync0;
            }
            double masterCycleTimeUs = cycleFactor * (MasterCycleTimeNs / 1000.0);
            // The absolute time, converted from ns to us, takes precedence over the factor-scaled
            // master time when it is set.
            double syncOut0CycleTimeUs = ecSettings.CycleTimeSync0 > 0 ? (ecSettings.CycleTimeSync0 / 1000.0) : masterCycleTimeUs;
            double syncOut0ShiftTimeUs = ecSettings.ShiftTimeSync0 / 1000.0;
            // A non-zero shift is stored even when sync unit 0 is disabled.
            if (syncOut0ShiftTimeUs != 0)
            {
                opMode.SyncUnit0.ShiftTime = syncOut0ShiftTimeUs;
            }
            // A shift factor adds a whole-microsecond share of the sync-0 cycle. With a 1000 us
            // cycle, factor 2 adds 2000 us and factor -3 adds 333 us, because the cast truncates
            // 333.33.
            if (ecSettings.FactorShiftTimeSync0 != null)
            {   // calc absolute value of shift time
                if (ecSettings.FactorShiftTimeSync0 > 0)
                {
                    syncOut0ShiftTimeUs += (int)(syncOut0CycleTimeUs * Math.Abs((int)ecSettings.FactorShiftTimeSync0));
                }
                else if (ecSettings.FactorShiftTimeSync0 < 0)
                {
                    syncOut0ShiftTimeUs += (int)(syncOut0CycleTimeUs / Math.Abs((int)ecSettings.FactorShiftTimeSync0));
                }
                opMode.SyncUnit0.ShiftTime = syncOut0ShiftTimeUs;
            }

            // Mode stays EOff unless the register enables sync 0, and in that case CycleTime keeps
            // its initial 0.
            opMode.SyncUnit0.Mode = ECycleTime.EOff;
            if (syncOut0)
            {   // Sync out #0 enabled
                if (syncOut0CylceTimeMode == ECycleTime.EMaster)
                {   // Sync out #0 based on master cycle time
                    opMode.SyncUnit0.Mode = ECycleTime.EMaster;
                    opMode.SyncUnit0.CycleTime = masterCycleTimeUs;

                }
                if (syncOut0CylceTimeMode == ECycleTime.EUserDef)
                {   // Sync out #0 user defined
                    opMode.SyncUnit0.Mode = ECycleTime.EUserDef;
                    opMode.SyncUnit0.CycleTime = syncOut0CycleTimeUs;
                }
                opMode.SyncUnit0.ShiftTime = syncOut0ShiftTimeUs;
            }

            bool syncOut1 = ecOpMode.RegHelper.Sync1Enabled;
            // Sync unit 1 takes its mode from FactorCycleTimeSync1 alone: null or 0 gives
            // EUserDef, a negative value gives EMaster and a positive value gives ESyncUnit0.
            ECycleTime syncOut1CylceTimeMode = (ecSettings.FactorCycleTimeSync1 == null || ecSettings.FactorCycleTimeSync1 == 0) ? ECycleTime.EUserDef : (ecSettings.FactorCycleTimeSync1 < 0 ? ECycleTime.EMaster : ECycleTime.ESyncUnit0);
            double syncCycleFactor1 = 1.0;
            // Unlike sync unit 0, a negative factor here multiplies the master cycle: a 1000 us
            // master with factor -2 gives 2000 us.
            if (ecSettings.FactorCycleTimeSync1 != null && ecSettings.FactorCycleTimeSync1 < 0)
            {
                syncCycleFactor1 = Math.Abs(((int)ecSettings.FactorCycleTimeSync1));
            }
            double masterCycleTimeUs1 = MasterCycleTimeNs / 1000.0 * syncCycleFactor1;
            double syncCycleFactor0 = 1.0;
            // A positive factor multiplies the sync-0 cycle, chosen by sync unit 0's cycle mode
            // even if sync 0 itself is disabled: 500 us with factor 4 gives 2000 us.
            if (ecSettings.FactorCycleTimeSync1 != null && ecSettings.FactorCycleTimeSync1 > 0)
            {
                syncCycleFactor0 = Math.Abs((int)ecSettings.FactorCycleTimeSync1);
            }
            double syncOut0CycleTimeUs1 = (syncOut0CylceTimeMode == ECycleTime.EMaster ? masterCycleTimeUs : syncOut0CycleTimeUs) * syncCycleFactor0;
            // Falls back to the sync-0 based time when no absolute CycleTimeSync1 is set.
            double syncOut11CycleTimeUs = ecSettings.CycleTimeSync1 > 0 ? (ecSettings.CycleTimeSync1 / 1000.0) : syncOut0CycleTimeUs1;
            double syncOut11ShiftTimeUs = ecSettings.ShiftTimeSync1 / 1000.0;
            // Only a positive shift is stored here; a negative shift is kept only through the
            // assignment made when sync 1 is enabled.
            if (syncOut11ShiftTimeUs > 0)
            {
                opMode.SyncUnit1.ShiftTime = syncOut11ShiftTimeUs;
            }

            opMode.SyncUnit1.Mode = ECycleTime.EOff;
            if (syncOut1)
            {   // Sync out #1 enabled
                if (syncOut1CylceTimeMode == ECycleTime.EMaster)
                {   // Sync out #1 based on master cycle time
                    opMode.SyncUnit1.Mode = ECycleTime.EMaster;
                    opMode.SyncUnit1.CycleTime = masterCycleTimeUs1;

                }
                if (syncOut1CylceTimeMode == ECycleTime.ESyncUnit0)
                {   // Sync out #1 based on sync out #0
                    opMode.SyncUnit1.Mode = ECycleTime.ESyncUnit0;
                    opMode.SyncUnit1.CycleTime = syncOut0CycleTimeUs1;

                }
                if (syncOut1CylceTimeMode == ECycleTime.EUserDef)
                {   // Sync out #1 user defined
                    opMode.SyncUnit1.Mode = ECycleTime.EUserDef;
                    opMode.SyncUnit1.CycleTime = syncOut11CycleTimeUs;

                }
                opMode.SyncUnit1.ShiftTime = syncOut11ShiftTimeUs;
            }

            // Sync unit 1 cannot follow a disabled sync unit 0, so it is switched to EUserDef and
            // keeps the cycle time computed from the sync-0 basis.
            if (opMode.SyncUnit0.Mode == ECycleTime.EOff
                && opMode.SyncUnit1.Mode == ECycleTime.ESyncUnit0)
            {   // Can not configure sync out #1 based on sync out #0 if sync out #0 is disabled
                opMode.SyncUnit1.Mode = ECycleTime.EUserDef;
            }

            return opMode;
        }

        //----------------------------------------------------------------
        // ToEcOpModeEntry
        //----------------------------------------------------------------
        internal EcSlaveCfgDc.OpModeEntry ToEcOpModeEntry(OpModeEntry opMode)
        {
            // A device-defined mode is returned as found in DcData.OpModes, and none of opMode's
            // sync-unit values are applied to it.
            EcSlaveCfgDc.OpModeEntry ecOpMode = m_Slave.DcData.OpModes.FirstOrDefault(pom => !pom.IsUserDefined && pom.Name.Equals(opMode.Name) && string.Equals(pom.Description, opMode.Description));
            if (ecOpMode != null)
            {
                return ecOpMode;
            }

            // ==> Try to find the user defined dc-op-mode on slave
            EcSlaveCfgDc.OpModeEntry ecOpModeUseridDefined = m_Slave.DcData.OpModes.FirstOrDefault(pom => pom.Name.Equals(EcString.cUnknown));
            // Without an entry named EcString.cUnknown there is no slot for custom settings, and
            // null is returned.
            if (ecOpModeUseridDefined == null)
            {
                return null;
            }

            // Use the DC opmode with the the given description
            ecOpMode = m_Slave.DcData.OpModes.FirstOrDefault(pom => pom.Description.Equals(opMode.Description));
            // Matching here is by description only and can hit any entry.
            // EcSlaveCfgDc.UpdateUserDefinedOpMode is then called with that entry and the slot
            // before the fields below overwrite the slot.
            if (ecOpMode != null)
            {
                EcSlaveCfgDc.UpdateUserDefinedOpMode(ecOpMode, ecOpModeUseridDefined);
            }

            // The slot returned by the lookup is changed and returned, so it now carries opMode's
            // description and sync settings.
            ecOpModeUseridDefined.Description = opMode.Description;

            ecOpModeUseridDefined.RegHelper.SyncOutEnabled = opMode.UseSyncUnits;

            if (opMode.SyncUnit0.Mode != ECycleTime.EOff)
            {
                ecOpModeUseridDefined.RegHelper.Sync0Enabled = true;
                // The time goes from us to ns, truncated to an integer, and the shift factor is
                // cleared so that only the absolute shift applies.
                ecOpModeUseridDefined.ShiftTimeSync0 = (int)(opMode.SyncUnit0.ShiftTime * 1000.0);
                ecOpModeUseridDefined.FactorShiftTimeSync0 = null;
                // A zero cycle time is replaced by the master cycle in us. This also changes the
                // caller's opMode and keeps CalculateCycleTimeFactor away from a zero child time.
                if (opMode.SyncUnit0.CycleTime == 0)
                {
                    opMode.SyncUnit0.CycleTime = MasterCycleTimeNs / 1000.0;  // Use the master cycle time. In theory this should be more accurate than to calculate with the factor.
                }
                if (opMode.SyncUnit0.Mode == ECycleTime.EMaster)
                {
                    ecOpModeUseridDefined.CycleTimeSync0 = 0;
                    // For example, a 1000 us master and a 500 us sync-0 cycle give factor -2,
                    // which ConvertOpMode reads back as 1000 / 2 = 500 us.
                    ecOpModeUseridDefined.FactorCycleTimeSync0 = CalculateCycleTimeFactor(MasterCycleTimeNs / 1000.0, opMode.SyncUnit0.CycleTime);
                }
                else if (opMode.SyncUnit0.Mode == ECycleTime.EUserDef)
                {
                    // The absolute time is converted to ns: 250.5 us becomes 250500.
                    ecOpModeUseridDefined.CycleTimeSync0 = (uint)(opMode.SyncUnit0.CycleTime * 1000.0);
                    ecOpModeUseridDefined.FactorCycleTimeSync0 = null;
                }
            }
            else
            {
                // Disabling only clears the enable flag; the stored sync-0 cycle and shift values
                // stay as they were.
                ecOpModeUseridDefined.RegHelper.Sync0Enabled = false;
            }

            if (opMode.SyncUnit1.Mode != ECycleTime.EOff)
            {
                ecOpModeUseridDefined.RegHelper.Sync1Enabled = true;
                // The shift is converted to ns the same way as for sync 0.
                ecOpModeUseridDefined.ShiftTimeSync1 = (int)(opMode.SyncUnit1.ShiftTime * 1000.0);
                // Falls back to the master cycle in every mode, including ESyncUnit0.
                if (opMode.SyncUnit1.CycleTime == 0)
                {
                    opMode.SyncUnit1.CycleTime = MasterCycleTimeNs / 1000.0;  // Use the master cycle time. In theory this should be more accurate than to calculate with the factor.
                }
                if (opMode.SyncUnit1.Mode == ECycleTime.EMaster)
                {
                    ecOpModeUseridDefined.CycleTimeSync1 = 0;
                    // A master-based factor for sync 1 is stored negated: a 1000 us master and a
                    // 2000 us sync-1 cycle give 2, stored as -2, which ConvertOpMode reads back as
                    // 1000 * 2. A sync-1 cycle equal to or shorter than the master yields a
                    // non-negative value, and that value is clamped to -1.
                    ecOpModeUseridDefined.FactorCycleTimeSync1 = CalculateCycleTimeFactor(MasterCycleTimeNs / 1000.0, opMode.SyncUnit1.CycleTime) * (-1);
                    if (ecOpModeUseridDefined.FactorCycleTimeSync1 >= 0)
                    {
                        ecOpModeUseridDefined.FactorCycleTimeSync1 = -1;
                    }
                }
                else if (opMode.SyncUnit1.Mode == ECycleTime.ESyncUnit0)
                {
                    ecOpModeUseridDefined.CycleTimeSync1 = 0;
                    // The factor is relative to sync unit 0: 500 us and 1500 us give 3. A sync-1
                    // cycle shorter than sync 0 gives a negative value, which is clamped to 1 so
                    // sync 1 runs at the sync-0 cycle.
                    ecOpModeUseridDefined.FactorCycleTimeSync1 = CalculateCycleTimeFactor(opMode.SyncUnit0.CycleTime, opMode.SyncUnit1.CycleTime);
                    if (ecOpModeUseridDefined.FactorCycleTimeSync1 <= 0)
                    {
                        ecOpModeUseridDefined.FactorCycleTimeSync1 = 1;
                    }
                }
                else if (opMode.SyncUnit1.Mode == ECycleTime.EUserDef)
                {
                    // An absolute time in ns; clearing the factor makes ConvertOpMode read this
                    // back as EUserDef.
                    ecOpModeUseridDefined.CycleTimeSync1 = (uint)(opMode.SyncUnit1.CycleTime * 1000.0);
                    ecOpModeUseridDefined.FactorCycleTimeSync1 = null;
                }
            }
            else
            {
                ecOpModeUseridDefined.RegHelper.Sync1Enabled = false;

            }

            return ecOpModeUseridDefined;
        }

        //----------------------------------------------------------------
        // CalculateCycleTimeFactor
        //----------------------------------------------------------------
        // Valid cycle time factors:  -1, -2, -3, ...     <Parent Cycle Time> = <Child Cycle Time> * <Parent Cycle Factor>
        //                             1,  2,  3, ...     <Child Cycle Time> = <Parent Cycle Time> * <Child Cycle Factor>
        private static int CalculateCycleTimeFactor(double parentCycleTimeUs, double childCycleTimeUs)
        {
            // When the child is larger the ratio is truncated: a 2500 us child over a 1000 us
            // parent gives 2.
            if (childCycleTimeUs > parentCycleTimeUs)
            {   // Child cycle > parent cycle time: child is a multiple of parent
                return (int) (childCycleTimeUs / parentCycleTimeUs);
            }
            else if (parentCycleTimeUs > childCycleTimeUs)
            {   // Child cycle < parent cycle time: parent is a multiple of child
                // Here the ratio is rounded instead: a 1000 us parent and a 300 us child give
                // 3.33, which is rounded to 3 and returned as -3.
                return (int) Math.Round(parentCycleTimeUs / childCycleTimeUs) * (-1);
            }
            return 1;   // Same cycle time (1 = no modification)
        }

        //================================================================
        // Types
        //================================================================
        public class SyncUnit
        {
            /// <summary>
            /// Times are in microseconds as set by ConvertOpMode; Mode decides whether CycleTime is
            /// master based, sync-0 based or absolute.
            /// </summary>
            private ECycleTime m_Mode;
            private double m_CycleTime;
            private double m_ShiftTime;

            public ECycleTime Mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            public double CycleTime
            {
                get { return m_CycleTime; }
                set { m_CycleTime = value; }
            }

            public double ShiftTime
            {
                get { return m_ShiftTime; }
                set { m_ShiftTime = value; }
            }
        }

        //================================================================
        // OpModeEntry
        //================================================================
        public class OpModeEntry
        {
            /// <summary>
            /// Name and Description together identify a device-defined mode; both conversion
            /// directions match on the pair.
            /// </summary>
            private string m_Name;
            private string m_Description;
            private bool m_UseSyncUnits;
            private ushort m_AssignActivate;
            private bool m_Latch1Enabled;
            private bool m_Latch0Enabled;
            /// <summary>
            /// Set by ConvertOpMode when the name equals EcString.cUnknown; the cache lookup in
            /// ConvertOpMode skips entries with this flag.
            /// </summary>
            private bool m_IsUserDefined;

            private SyncUnit m_SyncUnit0;
            private SyncUnit m_SyncUnit1;

            public bool IsUserDefined
            {
                get { return m_IsUserDefined; }
                set { m_IsUserDefined = value; }
            }

            public string Name
            {
                get { return m_Name; }
                set { m_Name = value; }
            }

            public string Description
            {
                get { return m_Description; }
                set { m_Description = value; }
            }

            public bool UseSyncUnits
            {
                get { return m_UseSyncUnits; }
                set { m_UseSyncUnits = value; }
            }

            public ushort AssignActivate
            {
                get { return m_AssignActivate; }
                set { m_AssignActivate = value; }
            }

            public bool Latch0Enabled
            {
                get { return m_Latch0Enabled; }
                set { m_Latch0Enabled = value; }
            }

            public bool Latch1Enabled
            {
                get { return m_Latch1Enabled; }
                set { m_Latch1Enabled = value; }
            }

            public SyncUnit SyncUnit0
            {
                get { return m_SyncUnit0; }
                set { m_SyncUnit0 = value; }
            }

            public SyncUnit SyncUnit1
            {
                get { return m_SyncUnit1; }
                set { m_SyncUnit1 = value; }
            }

            /// <summary>
            /// Every user-defined entry yields the same key, cUnknown, while named modes are keyed
            /// by name and description joined by ';'. Returns null when AssertArgument, given Name
            /// != null, returns true.
            /// </summary>
            public string SearchKey
            {
                get
                {
                    if (Logger.InternalError.AssertArgument(Name != null))
                    {
                        return null;
                    }

                    if (Name.Equals(EcString.cUnknown))
                    {   // User defined op mode
                        return Name;
                    }

                    return Name + ";" + Description;    // Get unique description for a named op mode
                }
            }

            /// <summary>
            /// Both sync units exist from construction, so the conversion code sets their fields
            /// without null checks.
            /// </summary>
            public OpModeEntry()
            {
                SyncUnit0 = new SyncUnit();
                SyncUnit1 = new SyncUnit();
            }

            public override string ToString()
            {
                // Falls back to Name when Description is null.
                return Description ?? Name;
            }
        }

        //================================================================
        // DcSettings
        //================================================================
        public class DcSettings
        {
            // OpMode
            private OpModeEntry m_OpMode;

            /// <summary>
            /// Selected mode: ReadSettings fills it from the ENI slave, and WriteSettings converts
            /// it back and hands it to DcData.Write.
            /// </summary>
            public OpModeEntry OpMode
            {
                get { return m_OpMode; }
                set { m_OpMode = value; }
            }
        }

        //================================================================
        // Enums
        //================================================================
        public enum ECycleTime
        {
            /// <summary>
            /// EOff disables a sync unit. EMaster derives the cycle from the master cycle,
            /// ESyncUnit0 derives it from sync unit 0 (set only for sync unit 1 by ConvertOpMode),
            /// and EUserDef uses an absolute time.
            /// </summary>
            EOff,
            EMaster,
            ESyncUnit0,
            EUserDef,
        }

        #region Wrapper methods

        /// <summary>
        /// Each wrapper builds a new instance through Create for its conversion, so it costs a full
        /// mode rebuild per call.
        /// </summary>
        public static SyncUnit CalculateSyncUnit0(EcSlave slave, EcSlaveCfgDc.OpModeEntry ecOpMode)
        {
            return ConvertOpMode(slave, ecOpMode).SyncUnit0;
        }

        public static SyncUnit CalculateSyncUnit1(EcSlave slave, EcSlaveCfgDc.OpModeEntry ecOpMode)
        {
            return ConvertOpMode(slave, ecOpMode).SyncUnit1;
        }

        public static void UpdateSyncUnit0(EcSlave slave, EcSlaveCfgDc.OpModeEntry ecOpMode, SyncUnit syncUnit)
        {
            // Round trip: the entry is converted, its sync unit 0 is replaced, and it is converted
            // back. Only the sync-0 fields are copied onto ecOpMode, leaving sync 1 as it was.
            // When ecOpMode matches a device-defined mode by name and description, the
            // back-conversion returns the stored entry, so the copied values are that entry's own.
            OpModeEntry opMode = ConvertOpMode(slave, ecOpMode);
            opMode.SyncUnit0 = syncUnit;
            var ret = ConvertOpMode(slave, opMode);
            ecOpMode.RegHelper.Sync0Enabled = ret.RegHelper.Sync0Enabled;
            ecOpMode.CycleTimeSync0 = ret.CycleTimeSync0;
            ecOpMode.FactorCycleTimeSync0 = ret.FactorCycleTimeSync0;
            ecOpMode.ShiftTimeSync0 = ret.ShiftTimeSync0;
        }

        public static void UpdateSyncUnit1(EcSlave slave, EcSlaveCfgDc.OpModeEntry ecOpMode, SyncUnit syncUnit)
        {
            // Same round trip for sync unit 1; only the four sync-1 fields are copied onto
            // ecOpMode.
            OpModeEntry opMode = ConvertOpMode(slave, ecOpMode);
            opMode.SyncUnit1 = syncUnit;
            var ret = ConvertOpMode(slave, opMode);
            ecOpMode.RegHelper.Sync1Enabled = ret.RegHelper.Sync1Enabled;
            ecOpMode.CycleTimeSync1 = ret.CycleTimeSync1;
            ecOpMode.FactorCycleTimeSync1 = ret.FactorCycleTimeSync1;
            ecOpMode.ShiftTimeSync1 = ret.ShiftTimeSync1;
        }
        #endregion
    }
}
