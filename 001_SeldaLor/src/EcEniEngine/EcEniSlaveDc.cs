/*
 * Reads a slave's DC operation modes from the channels of its ESI script and writes a chosen mode
 * back. Each channel becomes a raw OpModeEntry2 holding register bytes and timing fields in
 * nanoseconds. CalculateOpMode turns each raw entry into an OpModeEntry whose two sync units carry
 * a mode plus cycle and shift times in microseconds. Create builds the object, which makes sure
 * one channel with the Cn label exists to hold user-defined values. Read must run before Write,
 * because the user-defined write path looks up entries in OpModes2. A write either selects an
 * existing channel or overwrites the Cn channel, then marks the ENI document changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using App.Diagnostics;
using App.Engine;
using App.Outline;
using EcResources;
using EcWrapperDotNet;
using SeldaLor;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Holds the DC state of one EcEniSlave; the constructor is private, so instances come from
    /// Create.
    /// </summary>
    public class EcEniSlaveDc
    {
        /// <summary>
        /// The slave whose context (project, ESI script, config) and ENI document every read and
        /// write goes through.
        /// </summary>
        private readonly EcEniSlave mSlave;

        /// <summary>
        /// Calculated entries built by Read from OpModes2; on the next Read, CalculateOpMode also
        /// uses this list as a cache.
        /// </summary>
        private ReadOnlyCollection<OpModeEntry> mOpModes;
        /// <summary>
        /// Raw entries, one per distinct label among the script channels, kept in channel order.
        /// </summary>
        private ReadOnlyCollection<OpModeEntry2> mOpModes2;
        /// <summary>
        /// Calculated selection and DC flag, rebuilt by Read from Settings2.
        /// </summary>
        private DcSettings mSettings;

        /// <summary>
        /// Master cycle time captured at the end of Read; CalculateOpMode compares it with the
        /// current MasterCycleTimeNs to decide whether cached entries in OpModes still apply.
        /// </summary>
        private uint mCycleTimeNs;

        /// <summary>
        /// Raw selection and DC flag; DcActive reads through this object.
        /// </summary>
        private DcSettings2 mSettings2;
        
        /// <summary>
        ///     Gets/Sets the List of Operation Modes of the Slave.
        /// </summary>
        public ReadOnlyCollection<OpModeEntry> OpModes
        {
            get { return mOpModes; }
            set { mOpModes = value; }
        }

        /// <summary>
        ///     Gets/Sets the List of Operation Modes of the Slave.
        /// </summary>
        public ReadOnlyCollection<OpModeEntry2> OpModes2
        {
            get { return mOpModes2; }
            set { mOpModes2 = value; }
        }

        /// <summary>
        ///     Gets/Sets the Settings.
        /// </summary>
        public DcSettings Settings
        {
            get { return mSettings; }
            set { mSettings = value; }
        }

        /// <summary>
        ///     Gets/Sets the cycle time. All subdevices in one bus cycle have the same time.
        /// </summary>
        public uint CycleTimeNs
        {
            get { return mCycleTimeNs; }
            // Only Read sets this value.
            private set { mCycleTimeNs = value; }
        }

        /// <summary>
        ///     Gets the cycle time in nano seconds which is set by the master.
        /// </summary>
        public uint MasterCycleTimeNs
        {
            get
            {
                // A new calculator is built on every get from the master's base cycle time and
                // time base, so each read reflects the current project values.
                ConfigHandle.CycleTimeCalculator calculator = new ConfigHandle.CycleTimeCalculator(mSlave.GetSlaveContext().Project.Master.BaseCycleTime, mSlave.GetSlaveContext().Project.Master.TimeBase);

                // find the SubDevice
                uint devAddr = mSlave.GetSlaveContext().Project.GetAddress(mSlave.GetSlaveContext());

                // An address of 0 is treated as not found; the calculator then keeps the master's
                // base values.
                if (devAddr != 0)
                {
                    // Slave records are keyed by the address as a decimal string, so address 1001
                    // matches the key "1001".
                    SlaveRecord record = mSlave.GetSlaveContext().Project.Master.SlaveRecords.FirstOrDefault(r => r.Key.Equals(devAddr.ToString()));
                    if (record != null)
                    {
                        // The record's own cycle time and scale replace the master's base values
                        // for this slave.
                        calculator.Set(record.CycleTime, record.Scale);
                    }
                }

                // With no matching record, the result comes from the master's base cycle time and
                // time base alone.
                return calculator.CycleTimeNs;
            }
        }

        /// <summary>
        ///     Gets whether DC is active for the slave (as read).
        /// </summary>
        public bool DcActive
        {
            // Reflects the last Read or any later assignment to Settings2; Settings.DcActive is a
            // separate copy that Read fills.
            get { return Settings2.DcActive; }
        }

        /// <summary>
        ///     Gets/Sets the Settings2
        /// </summary>
        public DcSettings2 Settings2
        {
            get { return mSettings2; }
            set { mSettings2 = value; }
        }

        /// <summary>
        /// Starts with empty lists and fresh settings objects, so the properties are non-null
        /// before the first Read.
        /// </summary>
        private EcEniSlaveDc(EcEniSlave slave)
        {
            mSlave = slave;
            OpModes = new List<OpModeEntry>().AsReadOnly();
            Settings = new DcSettings();

            OpModes2 = new List<OpModeEntry2>().AsReadOnly();
            Settings2 = new DcSettings2();

            // create an additional entry. Must be done explicitly, the engine makes sure that there is only one
            // entry with this particular name.
            if (mSlave.GetSlaveContext().EsiInfo.HasScriptEntries)
            {
                // A channel is added only when no channel carries the Cn label yet, so repeated
                // construction does not add a second one.
                if (mSlave.GetSlaveContext().EsiInfo.Script.Channels.FirstOrDefault(e => e.Label.Equals(AppStrings.ResourceStrings.Cn())) == null)
                {
                    // The new entry goes into the list returned by Channels; Read later turns it
                    // into the user-defined OpModeEntry2, and ToTimingEntry finds it there by the
                    // same label.
                    List<SyncTimingEntry> opmodes = mSlave.GetSlaveContext().EsiInfo.Script.Channels;
                    SyncTimingEntry entry = new SyncTimingEntry(mSlave.GetSlaveContext().EsiInfo.Script);
                    entry.Label = AppStrings.ResourceStrings.Cn();
                    entry.Notes = AppStrings.ResourceStrings.pn();

                    // The entry starts with only its label and notes set; ToTimingEntry fills its
                    // timing fields when a user-defined mode is written.
                    opmodes.Add(entry);
                }
            }
        }

        /// <summary>
        ///     Creates an instance of the DC Class.
        /// </summary>
        public static EcEniSlaveDc Create(EcEniSlave slave)
        {
            // When AssertArgument returns true for the null check, Create returns null instead of
            // a DC object, so callers must handle a null result.
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.iP()))
            {
                return null;
            }

            // Constructing first lets the constructor add the Cn channel before the feature flags
            // are set.
            EcEniSlaveDc dc = new EcEniSlaveDc(slave);

            // EDc is added only when the ESI info has script entries.
            if (slave.GetSlaveContext().EsiInfo.HasScriptEntries)
            {
                slave.Features.Add(EcEniSlave.EFeature.EDc);
            }

            // check if oversampling is used
            if (slave.GetSlaveContext().Config.SupportsOversampling)
            {
                slave.Features.Add(EcEniSlave.EFeature.EDcWithOversampling);
            }

            return dc;
        }

        /// <summary>
        ///     Read the DC Settings.
        /// </summary>
        public void Read()
        {
            // Entries are collected in a local list and published to OpModes2 in a single
            // assignment at the end.
            List<OpModeEntry2> opModes = new List<OpModeEntry2>();

            foreach (SyncTimingEntry opMode in mSlave.GetSlaveContext().EsiInfo.Script.Channels)
            {
                // The key is checked against entries already built, so when several channels share
                // a label, only the first is kept.
                if (opModes.FirstOrDefault(e => e.SearchKey.Equals(opMode.DisplayLabel)) == null)
                {
                    opModes.Add(FromTimingEntry(opMode));
                }
            }

            // Everything below reads the new OpModes2, so this assignment must come first.
            OpModes2 = opModes.AsReadOnly();

            // Script.Selected must be set, because IsDefaultOpMode reads its DisplayLabel for
            // every entry.
            Settings2.OpMode = OpModes2.FirstOrDefault(IsDefaultOpMode);

            if (Settings2.OpMode == null)
            {
                // When no entry matches, a separate entry is built from Selected; it is not part
                // of OpModes2.
                Settings2.OpMode = FromTimingEntry(mSlave.GetSlaveContext().EsiInfo.Script.Selected);
            }

            Settings2.DcActive = mSlave.GetSlaveContext().EsiInfo.Script.IsEnabled;
            // ToList runs the whole Select before OpModes is replaced, so every CalculateOpMode
            // call sees the previous list and the previous CycleTimeNs as its cache.
            OpModes = OpModes2.Select(CalculateOpMode).ToList().AsReadOnly();

            // OpMode is the calculated entry whose SearchKey equals that of Settings2.OpMode, or
            // null when none has that key.
            Settings = new DcSettings
            {
                OpMode = OpModes.FirstOrDefault(IsSelectedOpMode),
                DcActive = Settings2.DcActive 
            };

            // Set last so that the next Read's cache check compares against the master time in
            // effect now.
            CycleTimeNs = MasterCycleTimeNs;
        }

        /// <summary>
        ///     Write the DC settings.
        /// </summary>
        public bool Write(DcSettings settings, bool skipUpdateDependencies = false)
        {
            // settings.OpMode must not be null; a mode that is not user-defined only selects an
            // existing channel and changes no timing values.
            if (!settings.OpMode.IsUserDefined)
            {
                // Write the pre calculated OpMode

                // Check if it really exists
                SyncTimingEntry opMode = mSlave.GetSlaveContext().EsiInfo.Script.Channels.FirstOrDefault(o => o.DisplayLabel.Equals(settings.OpMode.SearchKey));
                // When no channel's DisplayLabel equals the mode's SearchKey, Write returns false
                // and leaves the script untouched.
                if (opMode == null)
                {
                    return false;
                }

                // The channel becomes the selection as it is; SetChanged marks the ENI document as
                // modified.
                mSlave.GetSlaveContext().EsiInfo.Script.Selected = opMode;
                mSlave.GetEniDocument().SetChanged();

                return true;
            }

            // Write the user defined OpMode.
            DcSettings2 settings2 = new DcSettings2
            {
                OpMode = ToOpModeEntry2FromRegisters(settings.OpMode), 
                DcActive = settings.DcActive
            };

            // The user-defined path first turns the calculated entry's register and timing fields
            // into a raw entry with ToOpModeEntry2FromRegisters, which changes the Cn entry inside
            // OpModes2 in place.
            return Write2(settings2, skipUpdateDependencies);
        }

        /// <summary>
        ///     Write the DC settings.
        /// </summary>
        public bool Write2(DcSettings2 settings, bool skipUpdateDependencies = false)
        {
            // Same path as Write, but the raw entry is used directly with no conversion.
            if (!settings.OpMode.IsUserDefined)
            {
                // Write the pre calculated OpMode

                // Check if it really exists
                SyncTimingEntry opMode = mSlave.GetSlaveContext().EsiInfo.Script.Channels.FirstOrDefault(o => o.DisplayLabel.Equals(settings.OpMode.SearchKey));
                if (opMode == null)
                {
                    return false;
                }

                mSlave.GetSlaveContext().EsiInfo.Script.Selected = opMode;
                mSlave.GetEniDocument().SetChanged();

                return true;
            }

            // Write the user defined OpMode
            OpModeEntry2 settingsOpMode = settings.OpMode;
            // ToTimingEntry overwrites the Cn channel with the entry's values and returns that
            // channel; a null result means no such channel exists.
            SyncTimingEntry opMode2 = ToTimingEntry(settingsOpMode);
            if (opMode2 == null)
            {
                return false;
            }
            // The overwritten Cn channel becomes the selected channel.
            mSlave.GetSlaveContext().EsiInfo.Script.Selected = opMode2;
            mSlave.GetEniDocument().SetChanged();
            return true;
        }

        /// <summary>
        /// Copies one channel's notes, flags, timing fields and slots onto another channel.
        /// </summary>
        private static void CopyTimingEntry(SyncTimingEntry enteryOrg, SyncTimingEntry entryDest)
        {
            entryDest.Notes = enteryOrg.Notes;
            entryDest.OptionFlags = enteryOrg.OptionFlags;
            entryDest.ModeFlags = enteryOrg.ModeFlags;
            entryDest.LowLimit = enteryOrg.LowLimit;
            entryDest.Weight = enteryOrg.Weight;
            entryDest.HighLimit = enteryOrg.HighLimit;
            entryDest.Priority = enteryOrg.Priority;
            entryDest.Cutoff = enteryOrg.Cutoff;
            entryDest.Lifetime = enteryOrg.Lifetime;
            entryDest.Rank = enteryOrg.Rank;

            // When the source has slots, the destination gets a new list holding the same items;
            // when the source has none, the destination's slots stay as they are.
            if (enteryOrg.Slots != null)
            {
                entryDest.Slots = new List<SyncTimingEntry.TimingItem>();

                foreach (SyncTimingEntry.TimingItem smChannel in enteryOrg.Slots)
                {
                    entryDest.Slots.Add(smChannel);
                }
            }
        }
        /// <summary>
        /// Copies the description, register bytes, timing fields and SM list of one raw entry onto
        /// another; Name and IsUserDefined are not changed.
        /// </summary>
        private static void CopyOpModeEntry(OpModeEntry2 entryOrg, OpModeEntry2 entryDest)
        {
            entryDest.Description = entryOrg.Description;
            entryDest.RegLatch = entryOrg.RegLatch;
            entryDest.RegSyncControl = entryOrg.RegSyncControl;
            entryDest.FactorCycleTimeSync0 = entryOrg.FactorCycleTimeSync0;
            entryDest.CycleTimeSync0 = entryOrg.CycleTimeSync0;
            entryDest.FactorShiftTimeSync0 = entryOrg.FactorShiftTimeSync0;
            entryDest.ShiftTimeSync0 = entryOrg.ShiftTimeSync0;
            entryDest.FactorCycleTimeSync1 = entryOrg.FactorCycleTimeSync1;
            entryDest.CycleTimeSync1 = entryOrg.CycleTimeSync1;
            entryDest.FactorShiftTimeSync1 = entryOrg.FactorShiftTimeSync1;
            entryDest.ShiftTimeSync1 = entryOrg.ShiftTimeSync1;

            // The destination list is cleared and refilled with the same Sm objects, so both
            // entries then share those instances; a null source list leaves the destination list
            // unchanged.
            if (entryOrg.SmList != null)
            {
                entryDest.SmList.Clear();

                foreach (Sm sm in entryOrg.SmList)
                {
                    entryDest.SmList.Add(sm);
                }
            }
        }

        /// <summary>
        /// Returns a signed whole-number ratio: positive when cycleTime is the longer value,
        /// negative when baseCycleTime is, and 1 when they are equal. Examples: base 1000 and cycle
        /// 4000 give 4; base 1000 and cycle 250 give -4; base 1000 and cycle 300 give -3, because
        /// 3.33 is truncated.
        /// </summary>
        public static int CalcMultiplicator(double baseCycleTime, double cycleTime)
        {
            if (cycleTime > baseCycleTime)
            {
                return (int)(cycleTime / baseCycleTime);
            }
            else if (baseCycleTime > cycleTime)
            {
                return (int)(baseCycleTime / cycleTime) * -1;
            }

            return 1;
        }

        /// <summary>
        /// Field mapping between channel and raw entry: LowLimit/Weight/HighLimit/Priority hold the
        /// SYNC0 factor, cycle, shift factor and shift; Cutoff/Lifetime/Ceiling/Rank hold the same
        /// for SYNC1. ToTimingEntry applies the reverse mapping. SmList stays at the empty list set
        /// by the constructor.
        /// </summary>
        private OpModeEntry2 FromTimingEntry(SyncTimingEntry opMode)
        {
            return new OpModeEntry2
            { 
                IsUserDefined = opMode.Label.Equals(AppStrings.ResourceStrings.Cn()),
                Name = opMode.Label, 
                Description = opMode.Notes, 
                RegLatch = opMode.OptionFlags, 
                RegSyncControl = opMode.ModeFlags,
                FactorCycleTimeSync0 = opMode.LowLimit,
                CycleTimeSync0 = opMode.Weight,
                FactorShiftTimeSync0 = opMode.HighLimit,
                ShiftTimeSync0 = opMode.Priority,
                FactorCycleTimeSync1 = opMode.Cutoff,
                CycleTimeSync1 = opMode.Lifetime,
                FactorShiftTimeSync1 = opMode.Ceiling, 
                ShiftTimeSync1 = opMode.Rank
            };
        }

        /// <summary>
        /// Writes a raw entry into the channel labeled Cn and returns that channel itself, not a
        /// copy.
        /// </summary>
        private SyncTimingEntry ToTimingEntry(OpModeEntry2 entry)
        {
            // Search the Amonth user defined entry
            SyncTimingEntry orgEntry = mSlave.GetSlaveContext().EsiInfo.Script.Channels.FirstOrDefault(e => e.Label.Equals(AppStrings.ResourceStrings.Cn()));

            // Without a Cn channel, no user-defined mode can be stored.
            if (orgEntry == null)
            {
                return null;
            }

            // Search for an old UserDefined entry and use it as a copy base
            SyncTimingEntry oldUserEntry = mSlave.GetSlaveContext().EsiInfo.Script.Channels.FirstOrDefault(e => e.Notes.Equals(entry.Description));
            // The first channel whose Notes equal the entry's Description is copied onto the Cn
            // channel as a base; the match can be the Cn channel itself.
            if (oldUserEntry != null)
            {
                CopyTimingEntry(oldUserEntry, orgEntry);
            }

            // Fill the new entry
            orgEntry.Notes = entry.Description;
            // The fields set from here on replace any values copied from the base channel.
            orgEntry.OptionFlags = entry.RegLatch;
            orgEntry.ModeFlags = entry.RegSyncControl;
            orgEntry.LowLimit = entry.FactorCycleTimeSync0;
            orgEntry.Weight = entry.CycleTimeSync0;
            orgEntry.HighLimit = entry.FactorShiftTimeSync0;
            orgEntry.Priority = entry.ShiftTimeSync0;
            orgEntry.Cutoff = entry.FactorCycleTimeSync1;
            orgEntry.Lifetime = entry.CycleTimeSync1;
            orgEntry.Ceiling = entry.FactorShiftTimeSync1;
            orgEntry.Rank = entry.ShiftTimeSync1;

            return orgEntry;
        }

        /// <summary>
        /// Converts a raw entry into a calculated entry with two sync units whose times are in
        /// microseconds.
        /// </summary>
        private OpModeEntry CalculateOpMode(OpModeEntry2 opMode)
        {
            // check for cached value
            if (CycleTimeNs > 0 && CycleTimeNs == MasterCycleTimeNs)
            {
                // Reuse happens only after a Read that saw a nonzero master time equal to the
                // current one; the match is by Name and Description, and user-defined entries are
                // recomputed on every call.
                OpModeEntry cachedOpMode = OpModes.FirstOrDefault(o => (!o.IsUserDefined) && o.Name.Equals(opMode.Name) && string.Equals(o.Description, opMode.Description));
                if (cachedOpMode != null)
                {
                    return cachedOpMode;
                }
            }

            // Create the calculated OpModeEntry
            OpModeEntry calcOpMode = new OpModeEntry();

            // The enable flags and the AssignActivate word are decoded from the raw entry's
            // register bytes by RegHelper.
            calcOpMode.IsUserDefined = opMode.Name.Equals(AppStrings.ResourceStrings.Cn());
            calcOpMode.Name = opMode.Name;
            calcOpMode.Description = opMode.Description;
            calcOpMode.UseSyncUnits = opMode.RegHelper.SyncOutEnabled;
            calcOpMode.AssignActivate = opMode.RegHelper.AssignActivate;
            calcOpMode.Latch0Enabled = opMode.RegHelper.Latch0Enabled;
            calcOpMode.Latch1Enabled = opMode.RegHelper.Latch1Enabled;
            calcOpMode.RegLatch = opMode.RegLatch;
            calcOpMode.RegSyncControl = opMode.RegSyncControl;
            calcOpMode.FactorCycleTimeSync0 = opMode.FactorCycleTimeSync0;
            calcOpMode.CycleTimeSync0 = opMode.CycleTimeSync0;
            calcOpMode.FactorShiftTimeSync0 = opMode.FactorShiftTimeSync0;
            calcOpMode.ShiftTimeSync0 = opMode.ShiftTimeSync0;
            calcOpMode.FactorCycleTimeSync1 = opMode.FactorCycleTimeSync1;
            calcOpMode.CycleTimeSync1 = opMode.CycleTimeSync1;
            calcOpMode.FactorShiftTimeSync1 = opMode.FactorShiftTimeSync1;
            calcOpMode.ShiftTimeSync1 = opMode.ShiftTimeSync1;

            //
            // SyncUnit0
            //

            bool enabled = opMode.RegHelper.Sync0Enabled;
            // A positive CycleTimeSync0 means SYNC0 has its own fixed cycle time; 0 means it
            // follows the master.
            SyncSource syncType = opMode.CycleTimeSync0 > 0 ? SyncSource.UserDefined : SyncSource.Master;

            double factor = 1.0;
            // A negative factor divides and a positive one multiplies: -4 gives 0.25, and 2 gives
            // 2. Null or 0 leave the factor at 1.
            if (opMode.FactorCycleTimeSync0 != null && opMode.FactorCycleTimeSync0 != 0)
            {
                factor = (opMode.FactorCycleTimeSync0 < 0) ? 1 / Math.Abs((double)opMode.FactorCycleTimeSync0) : (double)opMode.FactorCycleTimeSync0;
            }

            // The master time in ns is converted to us; for example, 1,000,000 ns times a factor
            // of 0.25 gives 250 us.
            double cycleTimeMaster = factor * (MasterCycleTimeNs / 1000.0);

            // For example, CycleTimeSync0 = 500000 ns gives 500 us.
            double cycleTimeVal0 = opMode.CycleTimeSync0 > 0 ? (opMode.CycleTimeSync0 / 1000.0) : cycleTimeMaster;

            // ShiftTimeSync0 is signed and in ns; for example, -2500 gives -2.5 us.
            double shiftTimeVal = opMode.ShiftTimeSync0 / 1000.0;

            // The unit stays EOff unless the Sync0 bit is set, and its times then keep their
            // default of 0.
            calcOpMode.SyncUnit0.Mode = ECylceTime.EOff;

            if (enabled)
            {
                if (syncType == SyncSource.Master)
                {
                    // cycle time should be set to Master Value
                    calcOpMode.SyncUnit0.Mode = ECylceTime.EMaster;
                    calcOpMode.SyncUnit0.CycleTime = cycleTimeMaster;
                }

                if (syncType == SyncSource.UserDefined)
                {
                    calcOpMode.SyncUnit0.Mode = ECylceTime.EUserDef;
                    calcOpMode.SyncUnit0.CycleTime = cycleTimeVal0;
                }

                calcOpMode.SyncUnit0.ShiftTime = shiftTimeVal;
            }

            //
            // SyncUnit1
            //

            enabled = opMode.RegHelper.Sync1Enabled;
            // For SYNC1, a negative factor means it follows the master, a positive one means it is
            // a multiple of SYNC0, and null or 0 mean a user-defined cycle time.
            SyncSource syncType1 = opMode.FactorCycleTimeSync1 != null && opMode.FactorCycleTimeSync1 != 0 ? ((opMode.FactorCycleTimeSync1 < 0) ? SyncSource.Master : SyncSource.SyncUnit02) : SyncSource.UserDefined;


            // factor
            double fact1Val = 1.0;
            // Only a negative SYNC1 factor scales the master-based time; for example, -3 gives 3.
            if (opMode.FactorCycleTimeSync1 != null && opMode.FactorCycleTimeSync1 < 0)
            {
                fact1Val = Math.Abs((double)opMode.FactorCycleTimeSync1);
            }

            // It is possible that if there is no entry value, the slave takes the needed values from master. 
            // To show they on the UI, we take the values from the master. 
            double cycleTimeMaster1 = mSlave.GetSlaveContext().Project.Master.BaseCycleTime * fact1Val;

            // Only a positive SYNC1 factor scales the SYNC0-based time.
            double fact2Val = 1.0;
            if (opMode.FactorCycleTimeSync1 != null && opMode.FactorCycleTimeSync1 > 0)
            {
                fact2Val = Math.Abs((double)opMode.FactorCycleTimeSync1);
            }

            // For example, SYNC0 at 250 us with a SYNC1 factor of 2 gives 500 us.
            double cycleTimeSyncUnit0 = (syncType == SyncSource.Master ? cycleTimeMaster : cycleTimeVal0) * fact2Val;

            // A positive CycleTimeSync1 (ns) takes precedence; this value is shown only in the
            // user-defined case.
            double cycleTimeVal = opMode.CycleTimeSync1 > 0 ? (opMode.CycleTimeSync1 / 1000.0) : cycleTimeSyncUnit0;
            
            double shiftTimeVal1 = (opMode.ShiftTimeSync1 / 1000.0);

            calcOpMode.SyncUnit1.Mode = ECylceTime.EOff;

            if (enabled)
            {
                if (syncType1 == SyncSource.Master)
                {
                    // cycle time should be set to Master Value
                    calcOpMode.SyncUnit1.Mode = ECylceTime.EMaster;
                    // This value is the master's BaseCycleTime times the factor, not
                    // MasterCycleTimeNs converted to us as used for SYNC0.
                    calcOpMode.SyncUnit1.CycleTime = cycleTimeMaster1;
                }

                if (syncType1 == SyncSource.SyncUnit02)
                {
                    calcOpMode.SyncUnit1.Mode = ECylceTime.ESyncUnit0;
                    calcOpMode.SyncUnit1.CycleTime = cycleTimeSyncUnit0;
                }

                if (syncType1 == SyncSource.UserDefined)
                {
                    calcOpMode.SyncUnit1.Mode = ECylceTime.EUserDef;
                    calcOpMode.SyncUnit1.CycleTime = cycleTimeVal;
                }

                calcOpMode.SyncUnit1.ShiftTime = shiftTimeVal1;
            }

            // SYNC1 cannot be shown as derived from a disabled SYNC0, so it is relabeled
            // user-defined and keeps the cycle time already calculated.
            if (calcOpMode.SyncUnit0.Mode == ECylceTime.EOff && calcOpMode.SyncUnit1.Mode == ECylceTime.ESyncUnit0)
            {
                calcOpMode.SyncUnit1.Mode = ECylceTime.EUserDef;
            }

            return calcOpMode;
        }

        /// <summary>
        /// Turns a calculated entry back into a raw entry. An entry that is not user-defined and
        /// has the same name is returned unchanged; otherwise the Cn entry in OpModes2 is edited in
        /// place.
        /// </summary>
        private OpModeEntry2 ToOpModeEntry2(OpModeEntry opModeEntry)
        {
            // When this matches, the sync unit settings of opModeEntry are not applied.
            OpModeEntry2 creOpModeEntry = OpModes2.FirstOrDefault(entry => (!entry.IsUserDefined) && entry.Name.Equals(opModeEntry.Name));

            // Fall back 1: A predefined OpMode with the same name is available
            if (creOpModeEntry != null)
            {
                return creOpModeEntry;
            }

            // Fall back 2; There is no user defined data. Find an appropriate default entry
            // Maybe not even one is available

            // select the user defined entry
            OpModeEntry2 defaultOpMode = OpModes2.FirstOrDefault(entry => entry.Name.Equals(AppStrings.ResourceStrings.Cn()));
            // Returns null when OpModes2 has no Cn entry.
            if (defaultOpMode == null)
            {
                return null;
            }

            // select a matching entry based on description
            OpModeEntry2 entryBase = OpModes2.FirstOrDefault(entry => entry.Description.Equals(opModeEntry.Description));
            // The first entry with the same description supplies the register bytes, timing fields
            // and SM list to start from.
            if (entryBase != null)
            {
                CopyOpModeEntry(entryBase, defaultOpMode);
            }

            // the descriptions stayes untouch
            defaultOpMode.Description = opModeEntry.Description;

            //
            // SyncUnit0
            //
            defaultOpMode.RegHelper.SyncOutEnabled = opModeEntry.UseSyncUnits;

            // Each enabled unit sets its bit in the high register byte, then stores its times
            // converted from us to ns.
            if (opModeEntry.SyncUnit0.Mode != ECylceTime.EOff)
            {
                defaultOpMode.RegHelper.Sync0Enabled = true;

                // Times are truncated to whole ns; for example, 12.5 us gives 12500.
                defaultOpMode.ShiftTimeSync0 = (int)(opModeEntry.SyncUnit0.ShiftTime * 1000);

                if (opModeEntry.SyncUnit0.CycleTime == 0)
                {
                    // A cycle time of 0 is replaced by the master time in us, and this also
                    // changes the object passed in.
                    opModeEntry.SyncUnit0.CycleTime = (MasterCycleTimeNs / 1000.0);
                }

                // Round trip example: master 1000 us with SYNC0 at 250 us gives factor -4, which
                // CalculateOpMode reads back as 1/4 times 1000, or 250 us.
                if (opModeEntry.SyncUnit0.Mode == ECylceTime.EMaster)
                {
                    // Free run SYNC disabled
                    defaultOpMode.CycleTimeSync0 = 0;

                    // calc factor 
                    defaultOpMode.FactorCycleTimeSync0 = CalcMultiplicator(MasterCycleTimeNs / 1000.0, opModeEntry.SyncUnit0.CycleTime);
                }
                else if (opModeEntry.SyncUnit0.Mode == ECylceTime.EUserDef)
                {
                    // Storing a nonzero time with a null factor makes CalculateOpMode classify
                    // SYNC0 as user-defined again.
                    defaultOpMode.CycleTimeSync0 = (uint)(opModeEntry.SyncUnit0.CycleTime * 1000);
                    defaultOpMode.FactorCycleTimeSync0 = null;
                }
            }
            else
            {
                defaultOpMode.RegHelper.Sync0Enabled = false;
            }


            //
            // SyncUnit1
            //

            if (opModeEntry.SyncUnit1.Mode != ECylceTime.EOff)
            {
                defaultOpMode.RegHelper.Sync1Enabled = true;

                defaultOpMode.ShiftTimeSync1 = (int)(opModeEntry.SyncUnit1.ShiftTime * 1000);

                if (opModeEntry.SyncUnit1.CycleTime == 0)
                {
                    opModeEntry.SyncUnit1.CycleTime = (MasterCycleTimeNs / 1000.0);
                }

                // The master factor is negated so that CalculateOpMode reads the sign as
                // master-based; for example, master 1000 us and SYNC1 at 4000 us give 4, stored as
                // -4.
                if (opModeEntry.SyncUnit1.Mode == ECylceTime.EMaster)
                {
                    // Free run SYNC disabled
                    defaultOpMode.CycleTimeSync1 = 0;

                    // calc factor 
                    defaultOpMode.FactorCycleTimeSync1 = CalcMultiplicator(MasterCycleTimeNs / 1000.0,
                                                                           opModeEntry.SyncUnit1.CycleTime) * -1;

                    // 1:1 multiplier is a factor of -1
                    if (defaultOpMode.FactorCycleTimeSync1 >= 0)
                    {
                        // A SYNC1 time shorter than the master gives a negative ratio that flips
                        // to positive, so it is forced to -1; equal times also end up at -1.
                        defaultOpMode.FactorCycleTimeSync1 = -1;
                    }
                }
                else if (opModeEntry.SyncUnit1.Mode == ECylceTime.ESyncUnit0)
                {
                    // Free run SYNC disabled
                    defaultOpMode.CycleTimeSync1 = 0;

                    // calc factor
                    defaultOpMode.FactorCycleTimeSync1 = CalcMultiplicator(opModeEntry.SyncUnit0.CycleTime,
                                                                           opModeEntry.SyncUnit1.CycleTime);
                    // 1:1 multiplier is a factor of 1
                    if (defaultOpMode.FactorCycleTimeSync1 <= 0)
                    {
                        // A SYNC1 time shorter than SYNC0 gives a negative ratio, so it is forced
                        // to 1.
                        defaultOpMode.FactorCycleTimeSync1 = 1;
                    }
                }
                else if (opModeEntry.SyncUnit1.Mode == ECylceTime.EUserDef)
                {
                    // With a null factor and a nonzero time, CalculateOpMode classifies SYNC1 as
                    // user-defined.
                    defaultOpMode.CycleTimeSync1 = (uint)(opModeEntry.SyncUnit1.CycleTime * 1000);
                    defaultOpMode.FactorCycleTimeSync1 = null;
                }
            }
            else
            {
                defaultOpMode.RegHelper.Sync1Enabled = false;
            }

            return defaultOpMode;
        }

        /// <summary>
        /// Builds the user-defined entry from the register and timing values the entry carries
        /// (the form the slave configuration writes), on the base of the entry with the same
        /// description.
        /// </summary>
        private OpModeEntry2 ToOpModeEntry2FromRegisters(OpModeEntry opModeEntry)
        {
            // The result is the Cn entry held in OpModes2, changed in place; without a Cn entry
            // the result is null.
            OpModeEntry2 defaultOpMode = OpModes2.FirstOrDefault(entry => entry.Name.Equals(AppStrings.ResourceStrings.Cn()));
            if (defaultOpMode == null)
            {
                return null;
            }

            OpModeEntry2 entryBase = OpModes2.FirstOrDefault(entry => entry.Description.Equals(opModeEntry.Description));
            if (entryBase != null)
            {
                // Every field copied here except SmList is overwritten below, so the base entry
                // contributes only its SM list.
                CopyOpModeEntry(entryBase, defaultOpMode);
            }

            // The raw register bytes and timing fields are taken unchanged from the calculated
            // entry; the sync unit views are not read.
            defaultOpMode.Description = opModeEntry.Description;
            defaultOpMode.RegLatch = opModeEntry.RegLatch;
            defaultOpMode.RegSyncControl = opModeEntry.RegSyncControl;
            defaultOpMode.FactorCycleTimeSync0 = opModeEntry.FactorCycleTimeSync0;
            defaultOpMode.CycleTimeSync0 = opModeEntry.CycleTimeSync0;
            defaultOpMode.FactorShiftTimeSync0 = opModeEntry.FactorShiftTimeSync0;
            defaultOpMode.ShiftTimeSync0 = opModeEntry.ShiftTimeSync0;
            defaultOpMode.FactorCycleTimeSync1 = opModeEntry.FactorCycleTimeSync1;
            defaultOpMode.CycleTimeSync1 = opModeEntry.CycleTimeSync1;
            defaultOpMode.FactorShiftTimeSync1 = opModeEntry.FactorShiftTimeSync1;
            defaultOpMode.ShiftTimeSync1 = opModeEntry.ShiftTimeSync1;
            return defaultOpMode;
        }

        /// <summary>
        /// Matches by comparing the entry's SearchKey with the DisplayLabel of the selected
        /// channel.
        /// </summary>
        private bool IsDefaultOpMode(OpModeEntry2 opModeEntry)
        {
            // Match the name of the operation mode with the name user defined in the configuration
            return opModeEntry.SearchKey.Equals(mSlave.GetSlaveContext().EsiInfo.Script.Selected.DisplayLabel);
        }

        private bool IsSelectedOpMode(OpModeEntry opModeEntry)
        {
            // Settings2.OpMode must be set before this is called, which Read ensures.
            return opModeEntry.SearchKey.Equals(Settings2.OpMode.SearchKey);
        }

        /// <summary>
        /// The calculated view of one sync unit: how its cycle time is chosen and its cycle and
        /// shift times in us.
        /// </summary>
        public class SyncUnit
        {
            private ECylceTime mMode;
            private double mCycleTime;
            private double mShiftTime;

            /// <summary>
            /// EOff means the unit is disabled, and its times are then not filled in by
            /// CalculateOpMode.
            /// </summary>
            public ECylceTime Mode
            {
                get { return mMode;  }
                set { mMode = value; }
            }

            /// <summary>
            /// Unit = us
            /// </summary>
            public double CycleTime
            {
                get { return mCycleTime; }
                set { mCycleTime = value; }
            }

            /// <summary>
            /// Unit = us
            /// </summary>
            public double ShiftTime
            {
                get { return mShiftTime; }
                set { mShiftTime = value; }
            }
        }

        /// <summary>
        /// Holds data for one calculated OP mode for a slave: the register and timing values as
        /// stored and the sync units calculated from them.
        /// </summary>
        public class OpModeEntry : IOpModeEntry
        {
            /// <summary>
            /// True only for the entry whose name equals the Cn label.
            /// </summary>
            private bool mIsUserDefined;
            private string mName;
            private string mDescription;
            private bool mUseSyncUnits;
            private ushort mAssignActivate;
            private bool mLatch0Enabled;
            private bool mLatch1Enabled;

            private SyncUnit mSyncUnit0;
            private SyncUnit mSyncUnit1;

            public bool IsUserDefined
            {
                get { return mIsUserDefined; }
                set { mIsUserDefined = value; }
            }

            public string Name
            {
                get { return mName; }
                set { mName = value; }
            }

            public string Description
            {
                get { return mDescription; }
                set { mDescription = value; }
            }

            /// <summary>
            /// Mirrors the SyncOutEnabled bit of the raw entry.
            /// </summary>
            public bool UseSyncUnits
            {
                get { return mUseSyncUnits; }
                set { mUseSyncUnits = value; }

            }

            /// <summary>
            /// The 16-bit word formed from RegSyncControl (high byte) and RegLatch (low byte).
            /// </summary>
            public ushort AssignActivate
            {
                get { return mAssignActivate; }
                set { mAssignActivate = value; }
            }

            public bool Latch0Enabled
            {
                get { return mLatch0Enabled; }
                set { mLatch0Enabled = value; }
            }

            public bool Latch1Enabled
            {
                get { return mLatch1Enabled; }
                set { mLatch1Enabled = value; }
            }

            public SyncUnit SyncUnit0
            {
                get { return mSyncUnit0; }
                set { mSyncUnit0 = value; }
            }

            public SyncUnit SyncUnit1
            {
                get { return mSyncUnit1; }
                set { mSyncUnit1 = value; }
            }

            public byte RegLatch { get; set; }

            public byte RegSyncControl { get; set; }

            /// <summary>
            /// Negative values divide the master time and positive values multiply it; null or 0
            /// mean a factor of 1.
            /// </summary>
            public int? FactorCycleTimeSync0 { get; set; }

            /// <summary>ns; 0 means the factor applies.</summary>
            public uint CycleTimeSync0 { get; set; }

            public int? FactorShiftTimeSync0 { get; set; }

            public int ShiftTimeSync0 { get; set; }

            /// <summary>
            /// Its sign selects the SYNC1 source in CalculateOpMode: negative means master-based,
            /// positive means SYNC0-based.
            /// </summary>
            public int? FactorCycleTimeSync1 { get; set; }

            /// <summary>ns; 0 means the factor applies.</summary>
            public uint CycleTimeSync1 { get; set; }

            public int? FactorShiftTimeSync1 { get; set; }

            public int ShiftTimeSync1 { get; set; }

            public string SearchKey
            {
                get
                {
                    // When Name is null, the assertion reports it and the key is null.
                    if (Logger.InternalError.AssertArgument(
                        Name != null, AppStrings.ResourceStrings.abj()))
                    {
                        return null;
                    }

                    // The Cn entry's key is its name alone; every other key is Name, the Mv string
                    // and Description, so modes sharing a name but not a description get different
                    // keys.
                    return Name.Equals(AppStrings.ResourceStrings.Cn()) ? 
                        Name : 
                        Name + AppStrings.ResourceStrings.Mv() + Description;
                }
            }

            /// <summary>
            /// Both sync units are created here, so CalculateOpMode can assign to them directly.
            /// </summary>
            public OpModeEntry()
            {
                SyncUnit0 = new SyncUnit();
                SyncUnit1 = new SyncUnit();
            }

            public override string ToString()
            {
                // Lists show the description, or the name when the description is null.
                return Description ?? Name;
            }
        }

        /// <summary>
        /// Exposes the two register bytes, so OpModeEntryHelper can work over either entry class.
        /// </summary>
        public interface IOpModeEntry
        {
            byte RegLatch { get; set; }

            byte RegSyncControl { get; set; }
        }

        /// <summary>
        /// Reads and writes bits of an entry's two register bytes through the entry itself, keeping
        /// no copy of its own.
        /// </summary>
        public class OpModeEntryHelper
        {
            private readonly IOpModeEntry mEntry;

            #region Helper

            /// <summary>
            /// The low byte of the AssignActivate word is stored in RegLatch.
            /// </summary>
            private byte AssignActivate0
            {
                get { return mEntry.RegLatch; }
                set { mEntry.RegLatch = value; }
            }

            /// <summary>
            /// The high byte of the AssignActivate word is stored in RegSyncControl.
            /// </summary>
            private byte AssignActivate1
            {
                get { return mEntry.RegSyncControl; }
                set { mEntry.RegSyncControl = value; }
            }

            #endregion // Helper

            public ushort AssignActivate
            {
                // For example, RegSyncControl 0x07 and RegLatch 0x30 give 0x0730.
                get { return (ushort)(AssignActivate1 << 8 | AssignActivate0); }
                set
                {
                    // Splits the word again: 0x0730 sets RegLatch to 0x30 and RegSyncControl to
                    // 0x07.
                    AssignActivate0 = (byte)value;
                    AssignActivate1 = (byte)(value >> 8);
                }
            }

            public bool SyncOutEnabled
            {
                // Bit 0 of the high byte; each setter below changes only its own bit, by OR to set
                // and AND with the inverted mask to clear.
                get { return (AssignActivate1 & 0x01) != 0; }
                set
                {
                    if (value)
                    {
                        AssignActivate1 |= 0x01;
                    }
                    else
                    {
                        AssignActivate1 &= 0xFE;
                    }
                }
            }

            public bool Sync0Enabled
            {
                // Bit 1 of the high byte; CalculateOpMode uses it to decide whether SYNC0 is on.
                get { return (AssignActivate1 & 0x02) != 0; }
                set
                {
                    if (value)
                    {
                        AssignActivate1 |= 0x02;
                    }
                    else
                    {
                        AssignActivate1 &= 0xFD;
                    }
                }
            }

            public bool Sync1Enabled
            {
                // Bit 2 of the high byte; CalculateOpMode uses it to decide whether SYNC1 is on.
                get { return (AssignActivate1 & 0x04) != 0; }
                set
                {
                    if (value)
                    {
                        AssignActivate1 |= 0x04;
                    }
                    else
                    {
                        AssignActivate1 &= 0xFB;
                    }
                }
            }

            public bool Latch0Enabled
            {
                // Bit 4 of the low byte.
                get { return (AssignActivate0 & 0x10) != 0; }
                set
                {
                    if (value)
                    {
                        AssignActivate0 |= 0x10;
                    }
                    else
                    {
                        AssignActivate0 &= 0xEF;
                    }
                }
            }

            public bool Latch1Enabled
            {
                // Bit 5 of the low byte.
                get { return (AssignActivate0 & 0x20) != 0; }
                set
                {
                    if (value)
                    {
                        AssignActivate0 |= 0x20;
                    }
                    else
                    {
                        AssignActivate0 &= 0xDF;
                    }
                }
            }

            public OpModeEntryHelper(IOpModeEntry entry)
            {
                mEntry = entry;
            }
                
        }

        /// <summary>
        /// How a sync unit's cycle time is chosen: off, from the master, from SYNC0 (SYNC1 only),
        /// or user-defined.
        /// </summary>
        public enum ECylceTime
        {
            EOff,
            EMaster,
            ESyncUnit0,
            EUserDef
        }
        
        /// <summary>
        /// The raw form of an operation mode, field for field as stored in a script channel, plus
        /// its SM list.
        /// </summary>
        public class OpModeEntry2 : IOpModeEntry
        {
            private readonly OpModeEntryHelper mRegHelper;

            private bool mIsUserDefined;
            private string mName;
            private string mDescription;

            private byte mRegLatch;
            private byte mRegSyncControl;
            
            private int? mFactorCycleTimeSync0;
            private uint mCycleTimeSync0;
            private int? mFactorShiftTimeSync0;
            private int mShiftTimeSync0;

            private int? mFactorCycleTimeSync1;
            private uint mCycleTimeSync1;
            private int? mFactorShiftTimeSync1;
            private int mShiftTimeSync1;
            private List<Sm> mSmList;

            public bool IsUserDefined
            {
                get { return mIsUserDefined; }
                set { mIsUserDefined = value; }
            }

            public string Name
            {
                get { return mName; }
                set { mName = value; }
            }

            public string Description 
            {
                get { return mDescription; }
                set { mDescription = value; }
            }

            public byte RegLatch
            {
                get { return mRegLatch; }
                set { mRegLatch = value; }
            }
            
            public byte RegSyncControl
            {
                get { return mRegSyncControl; }
                set { mRegSyncControl = value; }
            }

            public int? FactorCycleTimeSync0 
            {
                get { return mFactorCycleTimeSync0; }
                set { mFactorCycleTimeSync0 = value; }
            }

            public uint CycleTimeSync0
            {
                get { return mCycleTimeSync0; }
                set { mCycleTimeSync0 = value;}
            }

            public int? FactorShiftTimeSync0
            {
                get { return mFactorShiftTimeSync0; }
                set { mFactorShiftTimeSync0 = value; }
            }

            public int ShiftTimeSync0
            {
                get { return mShiftTimeSync0; }
                set { mShiftTimeSync0 = value; }
            }

            public int? FactorCycleTimeSync1
            {
                get { return mFactorCycleTimeSync1; }
                set { mFactorCycleTimeSync1 = value; }
            }

            public uint CycleTimeSync1
            {
                get { return mCycleTimeSync1; }
                set { mCycleTimeSync1 = value; }
            }
            public int? FactorShiftTimeSync1
            {
                get { return mFactorShiftTimeSync1; }
                set { mFactorShiftTimeSync1 = value; }
            }
            
            public int ShiftTimeSync1
            {
                get { return mShiftTimeSync1; }
                set { mShiftTimeSync1 = value; }
            } 
            public List<Sm> SmList
            {
                get { return mSmList; }
                set { mSmList = value; }
            }

            public OpModeEntryHelper RegHelper
            {
                get { return mRegHelper; }
            }

            /// <summary>
            /// Built the same way as OpModeEntry.SearchKey; Read and Write compare it with channel
            /// DisplayLabels.
            /// </summary>
            public string SearchKey
            {
                get
                {
                    if (Logger.InternalError.AssertArgument(
                        Name != null, AppStrings.ResourceStrings.aEW()))
                    {
                        return null;
                    }

                    return Name.Equals(AppStrings.ResourceStrings.Cn()) ?
                        Name : 
                        Name + AppStrings.ResourceStrings.Mv() + Description;

                }
            }

            public OpModeEntry2()
            {
                // The helper is bound to this instance, so changes made through RegHelper change
                // RegLatch and RegSyncControl directly.
                mRegHelper = new OpModeEntryHelper(this);
                // The list starts empty and is never null at construction; CopyOpModeEntry clears
                // and refills it.
                SmList = new List<Sm>();
            }

            public override string ToString()
            {
                return Description ?? Name;
            }
        }
        /// <summary>
        /// A numbered SM with its list of Pdo entries.
        /// </summary>
        public class Sm
        {
            private int mNo;
            private List<Pdo> mPdos;
            public int No
            {
                get { return mNo; }
                set { mNo = value; }
            }
            public List<Pdo> Pdos
            {
                get { return mPdos; }
                // The setter is protected, so outside code can change the list's contents but not
                // replace the list.
                protected set { mPdos = value; }
            }

            public Sm()
            {
                Pdos = new List<Pdo>();
            }

            public class Pdo
            {
                private uint mIndex;
                /// <summary>
                /// Nullable, so "no value" is kept apart from 0.
                /// </summary>
                private int? mOsFac;

                public uint Index
                {
                    get { return mIndex; }
                    set { mIndex = value; }
                }

                public int? OsFac
                {
                    get { return mOsFac; }
                    set { mOsFac = value; }
                }
            }
        }

        /// <summary>
        /// Classifies a sync unit's source inside CalculateOpMode before it is mapped to
        /// ECylceTime.
        /// </summary>
        private enum SyncSource
        {
            Master,
            UserDefined,
            SyncUnit02
        }

        /// <summary>
        /// The selected calculated entry and the DC flag, as filled by Read and passed to Write.
        /// </summary>
        public class DcSettings
        {
            private OpModeEntry mOpMode;
            private bool mDcActive;

            public OpModeEntry OpMode
            {
                get { return mOpMode; }
                set { mOpMode = value; }
            }
            public bool DcActive
            {
                get { return mDcActive; }
                set { mDcActive = value; }
            }
        }

        /// <summary>
        /// The selected raw entry and the DC flag, as filled by Read and passed to Write2.
        /// </summary>
        public class DcSettings2
        {
            private OpModeEntry2 mOpMode;
            private bool mDcActive;
            public OpModeEntry2 OpMode
            {
                get { return mOpMode; }
                set { mOpMode = value; }
            }
            public bool DcActive
            {
                get { return mDcActive; }
                set { mDcActive = value; }
            }
        }
    }
}
