/*
 * Mirrors the device document's sync-unit configuration as two editable lists: master sync units,
 * and pairs that tie a slave's address and sync-unit index to a unit. Read pulls the configuration
 * from the engine and rebuilds both lists. Write takes replacement lists, converts them back,
 * applies them and by default updates the device's dependencies. ChangeSlaveSu edits one pair and
 * calls Write at once, so the lists should be filled by Read or Write first. The ReadGenerated
 * methods and GenerateMsuId query the engine directly and can limit themselves to ids below 1000.
 * Only units returned by ReadGeneratedMasterSyncUnits carry the backing entry that
 * GetSlavesOfMasterSyncUnits needs.
 */
namespace EcEniEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using App.Outline;


    public class EcEniDeviceCyclicTasks
    {
        #region Constants

        /// <summary>
        /// Ids from this value up count as user-defined: with generatedOnly, both ReadGenerated
        /// methods keep only entries whose id (Index or BitOffset) is below it.
        /// </summary>
        public const int UserDefinedSyncUnitId = 1000;
        /// <summary>
        /// Lowest id GenerateMsuId hands out; it is used when no generated unit exists or when the
        /// next id would fall below it.
        /// </summary>
        public const int GeneratedSyncUnitId = 10;

        public const string DefaultSyncUnitNamePerTask = "Default";

        #endregion Constants

        #region Members

        /// <summary>
        /// Owner used for every engine read and write and for UpdateDependencies; set once through
        /// Create.
        /// </summary>
        private readonly EcEniDevice device;

        private List<MasterSyncUnit> masterSyncUnits;
        private List<SyncUnitPair> syncUnitPairs;

        #endregion Members

        #region Properties

        public List<MasterSyncUnit> MasterSyncUnits { get => this.masterSyncUnits; set => this.masterSyncUnits = value; }

        public List<SyncUnitPair> SyncUnitPairs { get => this.syncUnitPairs; set => this.syncUnitPairs = value; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Private, so instances come only from Create. Both lists start empty, so calling
        /// ChangeSlaveSu before Read would write an empty master unit list to the engine.
        /// </summary>
        private EcEniDeviceCyclicTasks(EcEniDevice device)
        {
            this.device = device;

            this.MasterSyncUnits = new List<MasterSyncUnit>();
            this.SyncUnitPairs = new List<SyncUnitPair>();
        }
        #endregion Constructor
        public static EcEniDeviceCyclicTasks Create(EcEniDevice device)
        {
            // Create returns null instead of an instance whenever AssertArgument returns true for
            // the non-null check.
            if (EcResources.Logger.InternalError.AssertArgument(device != null, EcResources.EAssertMessages.EAssertArgumentNull))
            {
                return null;
            }

            var eniDeviceCyclicTasks = new EcEniDeviceCyclicTasks(device);

            return eniDeviceCyclicTasks;
        }

        public bool Read()
        {
            // LoadFromEngine refreshes the configuration before its entries are copied, and both
            // instance lists are cleared before refilling, so Read discards any edits not yet
            // written.
            var scheduledSyncUnits = new List<SlaveConfigSync.SlaveEntry>();
            SlaveConfigSync configSync = this.device.Document.GetSlaveConfigSync();
            configSync.LoadFromEngine();
            scheduledSyncUnits.AddRange(configSync.Entries);
           
            this.MasterSyncUnits.Clear();
            for (int j = 0; j < scheduledSyncUnits.Count; j++)
            {
                // Units built here carry no backing entry, so GetSlavesOfMasterSyncUnits returns
                // an empty list for them.
                var msu = ConvertMasterSyncUnit(scheduledSyncUnits[j]);

                // Sizes and the command offset come with the unit when the network image holds it;
                // otherwise they stay at zero.
                {
                    var ecMsu = scheduledSyncUnits[j];
                    if (ecMsu != null)
                    {
                        // Size, Offset and Flags fill the two size fields and CmdOffset; Write
                        // does not copy these three back to the engine.
                        msu.InputSize = ecMsu.Size;
                        msu.OutputSize = ecMsu.Offset;
                        // The command offset is the smallest offset among the unit's positions,
                        // zero when the unit has none.
                        msu.CmdOffset = ecMsu.Flags;
                    }
                }
                this.MasterSyncUnits.Add(msu);
            }

            this.SyncUnitPairs.Clear();
            foreach (var es in configSync.Mappings)
            {
                // Each engine mapping becomes one pair: BitOffset holds the unit id and Position
                // holds the slave's sync-unit index.
                SyncUnitPair sup = new SyncUnitPair()
                {
                    SyncUnit = es.BitOffset,
                    SlaveAddress = es.SlaveAddress,
                    SlaveSu = es.Position
                };
                this.SyncUnitPairs.Add(sup);
            }

            return true;
        }

        public bool Write(List<MasterSyncUnit> masterSyncUnits, List<SyncUnitPair> syncUnitPairs, bool skipUpdateDependencies = false)
        {
            // The caller's list instances are kept, not copied, so later edits through
            // ChangeSlaveSu also change the lists the caller passed in.
            this.MasterSyncUnits = masterSyncUnits;
            this.SyncUnitPairs = syncUnitPairs;

            // Every MasterSyncUnit field except the sizes and CmdOffset maps onto a SlaveEntry,
            // the inverse of ConvertMasterSyncUnit. Empty input lists still produce collections
            // that are applied.
            var schedSyncUnits = new List<SlaveConfigSync.SlaveEntry>();
            if (this.MasterSyncUnits.Count > 0)
            {
                foreach (MasterSyncUnit msu in this.MasterSyncUnits)
                {
                    SlaveConfigSync.SlaveEntry ssu = new SlaveConfigSync.SlaveEntry();
                    ssu.Comment = msu.TaskId;
                    ssu.Index = msu.SyncUnitId;
                    ssu.Name = msu.Name;
                    ssu.IsEnabled = msu.UseFixedOffsets;
                    ssu.StartAddress = msu.InputOffset;
                    ssu.EndAddress = msu.OutputOffset;
                    

                    schedSyncUnits.Add(ssu);
                }
            }

            var slaveSUPairs = new List<SlaveConfigSync.SlaveMapping>();
            if (this.SyncUnitPairs.Count > 0)
            {
                foreach (SyncUnitPair sup in this.SyncUnitPairs)
                {
                    SlaveConfigSync.SlaveMapping es = new SlaveConfigSync.SlaveMapping();
                    es.BitOffset = sup.SyncUnit;
                    es.SlaveAddress = sup.SlaveAddress;
                    es.Position = sup.SlaveSu;
                    
                    slaveSUPairs.Add(es);
                }
            }
            // Entries and mappings reach the engine in a single ApplyToEngine call; dependencies
            // are refreshed afterwards unless skipUpdateDependencies is set.
            this.device.Document.GetSlaveConfigSync().ApplyToEngine(schedSyncUnits, slaveSUPairs, true);

            if (!skipUpdateDependencies)
            {
                this.device.UpdateDependencies();
            }

            return true;
        }

        public void ChangeSlaveSu(EcEniSlave slave, int su, uint taskId)
        {
            // Only the first pair with the same slave address and sync-unit index is removed, and
            // the replacement is appended. Example: pairs (address 5, su 0, unit 10) and (5, 1,
            // 10); a call with su 0 and task 12 leaves (5, 1, 10) then (5, 0, 12).
            var newSyncUnitPair = this.SyncUnitPairs.FirstOrDefault(e => e.SlaveAddress == slave.Address && e.SlaveSu == su);
            if (newSyncUnitPair != null)
            {
                this.SyncUnitPairs.Remove(newSyncUnitPair);
            }

            newSyncUnitPair = new SyncUnitPair()
            {
                SyncUnit = taskId,
                SlaveAddress = slave.Address,
                SlaveSu = su,
            };
            this.SyncUnitPairs.Add(newSyncUnitPair);

            // Persists at once and updates dependencies; MasterSyncUnits is passed on unchanged.
            this.Write(this.MasterSyncUnits, this.SyncUnitPairs);
        }

        public List<MasterSyncUnit> ReadGeneratedMasterSyncUnits(bool generatedOnly = true)
        {
            List<MasterSyncUnit> msus = new List<MasterSyncUnit>();

            // Without a network image the result is an empty list, never null.
                List<SlaveConfigSync.SlaveEntry> mSyncUnits = this.device.Document.GetSlaveConfigSync().GetEntries(false);
                
                foreach (var ecMasterSyncUnit in mSyncUnits)
                {
                    // With generatedOnly false every entry passes; otherwise indexes 10, 11 and
                    // 1000 leave only 10 and 11.
                    if (!generatedOnly || ecMasterSyncUnit.Index < UserDefinedSyncUnitId)
                    {
                        // This conversion keeps the engine entry in EcMasterSyncUnitObject, which
                        // GetSlavesOfMasterSyncUnits relies on.
                        MasterSyncUnit msu = ConvertMasterSyncUnitWithObject(ecMasterSyncUnit);
                        msu.InputSize = ecMasterSyncUnit.Size;
                        msu.OutputSize = ecMasterSyncUnit.Offset;
                        msu.CmdOffset = ecMasterSyncUnit.Flags;

                        msus.Add(msu);
                    }

                }

            return msus;
        }

        public List<SyncUnitPair> ReadGeneratedSyncUnitPairs(bool generatedOnly = true)
        {
            List<SyncUnitPair> sups = new List<SyncUnitPair>();
            // Without a network image the result is an empty list, never null.
            List<SlaveConfigSync.SlaveMapping> eSlaveSUPairs = this.device.Document.GetSlaveConfigSync().GetMappings(false);
            
            foreach (var ecSyncUnitPair in eSlaveSUPairs)
            {
                // Same threshold as the unit list, applied to BitOffset, which holds the pair's
                // unit id.
                if (!generatedOnly || ecSyncUnitPair.BitOffset < UserDefinedSyncUnitId)
                {
                    SyncUnitPair sup = new SyncUnitPair();
                    sup.SlaveAddress = ecSyncUnitPair.SlaveAddress;
                    sup.SlaveSu = ecSyncUnitPair.Position;
                    sup.SyncUnit = ecSyncUnitPair.BitOffset;
                    sups.Add(sup);
                }
            }

            return sups;
        }

        public UInt16 GenerateMsuId()
        {
            // Only generated units count, so user-defined ids from 1000 up never raise the result.
            var msus = this.ReadGeneratedMasterSyncUnits(true);
            if (msus == null)
            {
                return 0;
            }

            // Example: generated ids 10 and 12 give 13; no units give 10; a lone id 3 gives 4,
            // which is raised to 10. A largest generated id of 999 gives 1000, the first
            // user-defined id.
            int msuId = msus.Count > 0 ? msus.Max(m => m.SyncUnitId) + 1 : GeneratedSyncUnitId;
            if (msuId < GeneratedSyncUnitId)
            {
                msuId = GeneratedSyncUnitId;
            }

            return (UInt16)msuId;
        }

        public static List<EcEniSlave> GetSlavesOfMasterSyncUnits(EcEniDevice device, MasterSyncUnit msu)
        {
            // Returns null whenever AssertArgument returns true for either argument check.
            if (EcResources.Logger.InternalError.AssertArgument(device != null, EcResources.EAssertMessages.EAssertArgumentNull))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.AssertArgument(msu != null, EcResources.EAssertMessages.EAssertValueNotExpected))
            {
                return null;
            }
            // Units built by ConvertMasterSyncUnit or by callers have no backing entry and yield
            // an empty list rather than null.
            if (msu.MasterSyncUnitObject == null)
            {
                return new List<EcEniSlave>();
            }
            // A slave belongs to the unit when its context is one of the contexts of the unit's
            // group.
            return SlaveConfigSync.FindSlaves(device.Document, msu.MasterSyncUnitObject);
        }

        #region Conversions

        #region INTERNAL

        /// <summary>
        /// Builds a unit without a backing entry, mapping Index to SyncUnitId, Comment to TaskId,
        /// IsEnabled to UseFixedOffsets and StartAddress/EndAddress to the offsets; the sizes and
        /// CmdOffset stay zero until the caller sets them.
        /// </summary>
        internal static MasterSyncUnit ConvertMasterSyncUnit(SlaveConfigSync.SlaveEntry eniMasterSyncUnit)
        {
            var msu = new MasterSyncUnit
            {
                SyncUnitId = (UInt16)eniMasterSyncUnit.Index,
                TaskId = eniMasterSyncUnit.Comment,
                Name = eniMasterSyncUnit.Name,
                UseFixedOffsets = eniMasterSyncUnit.IsEnabled,
                InputOffset = (UInt32) eniMasterSyncUnit.StartAddress,
                OutputOffset = (UInt32) eniMasterSyncUnit.EndAddress
            };
            return msu;
        }

        /// <summary>
        /// Same field mapping as ConvertMasterSyncUnit, but it also stores the entry itself.
        /// </summary>
        internal static MasterSyncUnit ConvertMasterSyncUnitWithObject(SlaveConfigSync.SlaveEntry ecMasterSyncUnit)
        {
            var msu = new MasterSyncUnit
            {
                EcMasterSyncUnitObject = ecMasterSyncUnit,
                SyncUnitId = (UInt16)ecMasterSyncUnit.Index,
                TaskId = ecMasterSyncUnit.Comment,
                Name = ecMasterSyncUnit.Name,
                UseFixedOffsets = ecMasterSyncUnit.IsEnabled,
                InputOffset = (UInt32) ecMasterSyncUnit.StartAddress,
                OutputOffset = (UInt32) ecMasterSyncUnit.EndAddress
            };
            return msu;
        }
        #endregion INTERNAL

        #endregion Conversions

        #region Objects



        public class MasterSyncUnit
        {
            #region Properties

            public UInt16 SyncUnitId { get; set; }

            public string TaskId { get; set; }

            public string Name { get; set; }

            public bool UseFixedOffsets { get; set; }

            public UInt32 InputOffset { get; set; }

            public UInt32 OutputOffset { get; set; }

            public UInt32 InputSize { get; set; }
            public UInt32 OutputSize { get; set; }

            public UInt32 CmdOffset { get; set; }

            /// <summary>
            /// Holds the engine entry behind the unit, or null for units built without one.
            /// </summary>
            public object EcMasterSyncUnitObject { get; set; }

            /// <summary>
            /// Casts EcMasterSyncUnitObject back to an entry; null stays null, and any object that
            /// is not a SlaveEntry makes the getter throw InvalidCastException.
            /// </summary>
            internal SlaveConfigSync.SlaveEntry MasterSyncUnitObject
            {
                get { return (SlaveConfigSync.SlaveEntry)this.EcMasterSyncUnitObject; }
            }

            #endregion Properties
        }

        /// <summary>
        /// Links a slave's sync-unit index to a unit; ChangeSlaveSu treats SlaveAddress plus
        /// SlaveSu as the key.
        /// </summary>
        public class SyncUnitPair
        {
            #region Properties

            /// <summary>
            /// Unit id, stored in the engine mapping's BitOffset; ChangeSlaveSu fills it from its
            /// taskId argument.
            /// </summary>
            public UInt32 SyncUnit { get; set; }

            public UInt32 SlaveAddress { get; set; }

            public int SlaveSu { get; set; }

            #endregion Properties
        }

        #endregion Objects
    }
}
