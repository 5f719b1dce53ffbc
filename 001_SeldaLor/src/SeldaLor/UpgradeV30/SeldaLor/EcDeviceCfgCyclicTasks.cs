using System;
using System.Collections.Generic;
using System.Linq;
using App.Outline;
using SeldaLor.UpgradeV30.SeldaLor;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    ///     Represents the configuration of Sync Units and Sync Unit Pairs of an EtherCAT master.
    /// </summary>
    public class EcDeviceCfgCyclicTasks
    {
        #region Classes

        /// <summary>
        ///     A Sync Unit.
        /// </summary>
        public class MasterSyncUnit
        {
            /// <summary>
            ///     Gets or sets the Sync Unit ID.
            /// </summary>
            /// <value>
            ///     The Sync Unit ID.
            /// </value>
            public ushort SyncUnitId { get; set; }

            /// <summary>
            ///     Gets or sets the task id of the slave task.
            /// </summary>
            /// <value>
            ///     The task id of the slave task.
            /// </value>
            public string TaskId { get; set; }

            /// <summary>
            ///     Gets or sets the Sync Unit name.
            /// </summary>
            /// <value>
            ///     The Sync Unit name.
            /// </value>
            public string Name { get; set; }

            /// <summary>
            ///     Gets or sets a value indicating whether to use fixed offsets.
            /// </summary>
            /// <value>
            ///     <c>true</c> to use fixed offsets; otherwise, <c>false</c>.
            /// </value>
            public bool UseFixedOffsets { get; set; }

            /// <summary>
            ///     Gets or sets the input offset.
            /// </summary>
            /// <value>
            ///     The input offset.
            /// </value>
            public uint InputOffset { get; set; }

            /// <summary>
            ///     Gets or sets the output offset.
            /// </summary>
            /// <value>
            ///     The output offset.
            /// </value>
            public uint OutputOffset { get; set; }
        }

        /// <summary>
        ///     Definition of a sync unit pair.
        /// </summary>
        public class SyncUnitPair
        {
            #region Public Members

            /// <summary>
            ///     Gets or sets the reference to the master sync unit.
            /// </summary>
            /// <value>
            ///     The sync unit.
            /// </value>
            public uint SyncUnit { get; set; }

            /// <summary>
            ///     Gets or sets the address of the slave the sync unit can be assigned to
            ///     in tasks.
            /// </summary>
            /// <value>
            ///     The slave address.
            /// </value>
            public uint SlaveAddress { get; set; }

            /// <summary>
            ///     Gets or sets the sync unit on slave.
            /// </summary>
            /// <value>
            ///     The sync unit on slave.
            /// </value>
            public int SlaveSu { get; set; }

            #endregion
        }

        #endregion

        #region Constructors

        /// <summary>
        ///     Prevents a default instance of the <see cref="EcDeviceCfgCyclicTasks" /> class
        ///     from being created.
        /// </summary>
        /// <param name="device">
        ///     The device to which this instance belongs to.
        /// </param>
        private EcDeviceCfgCyclicTasks(EcDevice device)
        {
            // The device is kept for the whole lifetime of the instance. It is used by Read, Write
            // and the MSU helpers.
            this.device = device;

            // Both lists start empty and not null, so Read and ChangeSlaveSu can use them before
            // any Write.
            MasterSyncUnits = new List<MasterSyncUnit>();
            SyncUnitPairs = new List<SyncUnitPair>();
        }

        #endregion

        #region Members

        /// <summary>
        ///     The device to which this instance belongs to.
        /// </summary>
        private readonly EcDevice device;

        /// <summary>
        ///     Holds all sync units of the master.
        /// </summary>
        private List<MasterSyncUnit> masterSyncUnits;

        /// <summary>
        ///     Holds all sync unit pair configurations of the master.
        /// </summary>
        private List<SyncUnitPair> syncUnitPairs;

        /// <summary>
        ///     Gets or sets the sync units of the master.
        /// </summary>
        /// <value>
        ///     The sync units.
        /// </value>
        public List<MasterSyncUnit> MasterSyncUnits
        {
            get { return masterSyncUnits; }
            set { masterSyncUnits = value; }
        }

        /// <summary>
        ///     Gets or sets the sync unit pairs of the master.
        /// </summary>
        /// <value>
        ///     The sync unit pairs.
        /// </value>
        public List<SyncUnitPair> SyncUnitPairs
        {
            get { return syncUnitPairs; }
            set { syncUnitPairs = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Creates a new instance of the <see cref="EcDeviceCfgCyclicTasks" /> class.
        /// </summary>
        /// <param name="device">
        ///     The device this instance belongs to.
        /// </param>
        /// <returns>
        ///     An instance of the <see cref="EcDeviceCfgCyclicTasks" /> class or <c>null</c> in case of an error.
        /// </returns>
        public static EcDeviceCfgCyclicTasks Create(EcDevice device)
        {
            // AssertArgument returns true when the check fails, so a null device gives null
            // instead of an instance.
            if (Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.Error_DeviceIsNull()))
            {
                return null;
            }

            return new EcDeviceCfgCyclicTasks(device);
        }

        /// <summary>
        ///     Read data written to this device. This often occurs after opening a
        ///     project file or connecting to a device.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if it succeeds, <c>false</c> if it fails.
        /// </returns>
        public bool Read()
        {
            SlaveConfigSync syncConfig = this.device.GetSlaveTopology().GetSlaveConfigSync();

            EcDeviceCfgCyclicTasks cyclicTasks = this;

            // Clearing first makes Read a full replacement. Reading twice gives no duplicates.
            cyclicTasks.MasterSyncUnits.Clear();

            foreach (SlaveConfigSync.SlaveEntry syncUnit in syncConfig.Entries)
            {
                // A null engine entry becomes a null item in the list, because the converter
                // returns null after the assertion.
                this.MasterSyncUnits.Add(ConvertSyncUnitFromEni(syncUnit));
            }

            cyclicTasks.SyncUnitPairs.Clear();

            foreach (SlaveConfigSync.SlaveMapping syncUpdate in syncConfig.Mappings)
            {
                this.SyncUnitPairs.Add(ConvertSyncUnitPairFromEni(syncUpdate));
            }

            // Always returns true. A failure in the engine calls shows up as an exception, not as
            // false.
            return true;
        }

        /// <summary>
        ///     Write configuration data for this instance.
        /// </summary>
        /// <param name="masterSyncUnits">
        ///     The up to date SU information.
        /// </param>
        /// <param name="syncUnitPairs">
        ///     The up to date SU pairing informaion.
        /// </param>
        /// <param name="skipUpdateDependencies">
        ///   True skips calling <see cref="EcDevice.UpdateDependencies"/> to leave the configuration in an inconsistent state.
        /// </param>
        /// <returns>
        ///     <c>true</c> if it succeeds, <c>false</c> if it fails.
        /// </returns>
        public bool Write(List<MasterSyncUnit> masterSyncUnits, List<SyncUnitPair> syncUnitPairs,
            bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.AssertListArgument(masterSyncUnits, AppStrings.ResourceStrings.Error_MasterSyncUnitsInvalid()))
            {
                return false;
            }

            if (Logger.InternalError.AssertListArgument(syncUnitPairs, AppStrings.ResourceStrings.Error_SyncUnitPairsInvalid()))
            {
                return false;
            }

            // The caller's lists are stored by reference, not copied. Later changes to them change
            // this instance without a Write.
            this.MasterSyncUnits = masterSyncUnits;
            this.SyncUnitPairs = syncUnitPairs;

            ConfigHandle config = this.device.GetSlaveTopology();

            // ENI store => update
            SlaveConfigSync syncContainer = config.GetSlaveConfigSync();
            // The engine lists are cleared and refilled, so anything not in the passed lists is
            // dropped. An empty list removes all units or pairs.
            syncContainer.Entries.Clear();
            foreach (MasterSyncUnit su in this.MasterSyncUnits)
            {
                SlaveConfigSync.SlaveEntry entry = ConvertSyncUnitToEni(su);
                // A null from the converter, when the list holds a null item, is added to the
                // engine list as it is.
                syncContainer.Entries.Add(entry);
            }
            syncContainer.Mappings.Clear();
            foreach (SyncUnitPair pair in this.SyncUnitPairs)
            {
                SlaveConfigSync.SlaveMapping mapping = ConvertSyncUnitPairToEni(pair);
                syncContainer.Mappings.Add(mapping);
            }
            // The engine only gets the new data here, after both lists are rebuilt. Notifications
            // and dependency updates run after it so they see the new state.
            config.GetSlaveConfigSync().ApplyToEngine(syncContainer.Entries, syncContainer.Mappings, false);

            // notify
            this.device.GetEventNotifier().Notify(NotificationCode.EOnSettingsTabChanged, null);
            this.device.GetEventNotifier().Notify(NotificationCode.EOnDcTabChanged, null);
            this.device.GetEventNotifier().Notify(NotificationCode.EOnCyclicTasksTabChanged, null);

            if(!skipUpdateDependencies)
            {
                // Skipping this leaves dependent data out of step. The caller must then call
                // UpdateDependencies itself.
                this.device.UpdateDependencies(false);
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified slave is a slave that only has one change only task and should not have a default MSU
        /// </summary>
        /// <param name="slave">The slave the check </param>
        /// <returns>True if the slave is a <b>Change Only Slave</b>; otherwise, false.</returns>
        public static bool IsSlaveWithChangeOnlyTasks(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Error_SlaveIsNull()))
            {
                return false;
            }

            // A slave with no group is never change-only. Otherwise the group's PinGroup flag
            // decides.
            EcDeviceCfgGroups.Group group = slave.Device.GroupsData.GetGroupByMemberSlave(slave);
            if (group == null)
            {
                return false;
            }

            return group.PinGroup;
        }

        /// <summary>
        /// Determines whether the specified slave is a slave that does <b>not</b> have a default Master Sync Unit.
        /// </summary>
        /// <param name="slave">The slave the check </param>
        /// <returns>True if the slave has no default MSU; otherwise, false.</returns>
        public static bool IsSlaveWithoutDefaultMsu(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Error_SlaveIsNull()))
            {
                return false;
            }

            // Any group membership means there is no default MSU, whatever PinGroup is. So every
            // change-only slave also has no default MSU, but not the other way round.
            return slave.Device.GroupsData.GetGroupByMemberSlave(slave) != null;
        }

        /// <summary>
        /// Changes the slave SynUnit to a new MSU
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <param name="su">The su.</param>
        /// <param name="msuId">The MSU id to change to.</param>
        public void ChangeSlaveSu(EcSlave slave, int su, uint msuId)
        {
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Error_SlaveMustNotBeNull()))
            {
                return;
            }
            //Remove
            var existingPair = this.SyncUnitPairs.FirstOrDefault(pair => pair.SlaveAddress == slave.Address && pair.SlaveSu == su);
            if (existingPair != null)
            {
                this.SyncUnitPairs.Remove(existingPair);
            }
            //Add new
            EcDeviceCfgCyclicTasks.SyncUnitPair newPair = new EcDeviceCfgCyclicTasks.SyncUnitPair
            {
                SyncUnit = msuId,
                SlaveAddress = slave.Address,
                SlaveSu = su,
            };
            // The new pair is always added, even if no earlier pair existed, so a slave sync unit
            // gets an assignment in either case.
            this.SyncUnitPairs.Add(newPair);
            //Save
            Write(this.MasterSyncUnits, this.SyncUnitPairs);
        }

        /// <summary>
        /// Generates the next available MSU id.
        /// </summary>
        /// <returns>The next available MSU id</returns>
        public ushort GenerateMsuId()
        {
            ConfigHandle container = this.device.GetEniManager().GetConfigSynced();
            if (container == null)
            {
                // 0 is returned when there is no configuration handle, so callers cannot tell this
                // apart from a real id of 0.
                return 0;
            }

            return container.GetSlaveConfigSync().GetNextIndex();
        }

        /// <summary>
        /// Changes the task of the MSU that was previously generated.
        /// There are currently 2 cases the MSU was generated:
        ///     1. a slave is changed type to a changeonly slave
        ///     2. a new slavegroup is created for one changeonly slave
        /// With this function we asign the default MSU to the cyclic task that is defined as changeonly. So we need to update the master sync unit as well as the 
        /// corisponding group that uses this cyclic task.
        /// </summary>
        /// <param name="msuId">The id of the MSU to change</param>
        /// <param name="taskId">The id of the task to set the MSU to.</param>
        public void ChangeTaskOfGeneratedMsu(int msuId, string taskId)
        {
            //Get cyclic task by task id (model, not running)
            EcDeviceCfgSettings.CyclicTask cyclicTask = this.device.SettingsData.Settings.CyclicTasks.FirstOrDefault(task => task.TaskId.Equals(taskId));
            if (cyclicTask == null)
            {
                return;
            }

            // get sync unit from id
            ConfigHandle container = this.device.GetEniManager().GetConfigSynced();
            if (container == null)
            {
                return;
            }

            // Entries are read fresh from the engine configuration handle rather than from
            // MasterSyncUnits, so unsaved local edits are ignored.
            var masterSyncUnits = container.GetSlaveConfigSync().GetEntries(true);
            if (masterSyncUnits == null)
            {
                return;
            }

            // Index() is compared with an int msuId, so a negative or larger-than-ushort id never
            // matches and the method returns without change.
            var msu = masterSyncUnits.FirstOrDefault(m => m.Index == msuId);
            if (msu == null)
            {
                return;
            }

            //get slave list
            List<EcSlave> slaves = this.device.GetEniManager().ToDeviceSlaves(SlaveConfigSync.FindSlaves(container, msu)).ToList();
            if (slaves.Count == 0)
            {
                return;
            }

            // get group by slave
            EcDeviceCfgGroups.Group group = this.device.GroupsData.GetGroupBySlaves(slaves);
            if (group == null)
            {
                return;
            }

            // set on group
            ushort cyclicTaskIndex = (ushort)this.device.SettingsData.Settings.CyclicTasks.IndexOf(cyclicTask);
            group.TaskId = cyclicTaskIndex;
            // Only the group is updated here. The master sync unit entry itself is not rewritten,
            // so its TaskId stays as the engine reports it.
            this.device.GroupsData.Update(group, true);
        }

        /// <summary>
        /// Removes sync unit pairs where the passed slave is taking part at.
        /// </summary>
        /// <param name="syncUnitPairs">The complete list of pairs, which should be edited.</param>
        /// <param name="slaveAddress">The slave address.</param>
        /// <param name="slaveSu">The slave sync unit.</param>
        public static void RemoveSyncUnitPairs(List<SyncUnitPair> syncUnitPairs, uint slaveAddress, int slaveSu)
        {
            if (Logger.InternalError.AssertListArgument(syncUnitPairs, AppStrings.ResourceStrings.Error_SyncUnitPairListInvalid()))
            {
                return;
            }

            // ToList takes a snapshot first, so removing items does not change the collection
            // being enumerated. All matching pairs are removed.
            foreach (SyncUnitPair pair in syncUnitPairs.Where(pair => pair.SlaveAddress == slaveAddress && pair.SlaveSu == slaveSu).ToList())
            {
                syncUnitPairs.Remove(pair);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Reads a sync unit from the ENI configuration.
        /// </summary>
        /// <param name="wmifSyncUnit">
        ///     The Sync Unit to read.
        /// </param>
        /// <returns>
        ///     The Sync Unit in internal representation
        /// </returns>
        internal static MasterSyncUnit ConvertSyncUnitFromEni(SlaveConfigSync.SlaveEntry wmifSyncUnit)
        {
            if (Logger.InternalError.AssertArgument(wmifSyncUnit != null, AppStrings.ResourceStrings.Error_MasterSyncUnitIsNull()))
            {
                return null;
            }

            MasterSyncUnit masterSyncUnit = new MasterSyncUnit
            {
                SyncUnitId = wmifSyncUnit.Index,
                TaskId = wmifSyncUnit.Name,
                Name = wmifSyncUnit.Comment,
                UseFixedOffsets = wmifSyncUnit.IsEnabled,
                InputOffset = wmifSyncUnit.StartAddress,
                OutputOffset = wmifSyncUnit.EndAddress,
            };

            return masterSyncUnit;
        }

        /// <summary>
        ///     Converts a sync unit from internal representation to a SlaveConfigSync.SlaveEntry.
        /// </summary>
        /// <param name="masterSyncUnit">
        ///     The sync unit to convert.
        /// </param>
        /// <returns>
        ///     A <see cref="SlaveConfigSync.SlaveEntry" /> containing the converted
        ///     object.
        /// </returns>
        internal static SlaveConfigSync.SlaveEntry ConvertSyncUnitToEni(MasterSyncUnit masterSyncUnit)
        {
            if (Logger.InternalError.AssertArgument(masterSyncUnit != null, AppStrings.ResourceStrings.Error_MasterSyncUnitIsNull()))
            {
                return null;
            }

            // store data
            SlaveConfigSync.SlaveEntry wmifSyncUnit = new SlaveConfigSync.SlaveEntry();
            // Reverse of ConvertSyncUnitFromEni. Any field added on one side must be added on the
            // other, or a Read after Write loses it.
            wmifSyncUnit.Index = masterSyncUnit.SyncUnitId;
            wmifSyncUnit.Name = masterSyncUnit.TaskId;
            wmifSyncUnit.Comment = masterSyncUnit.Name;
            wmifSyncUnit.IsEnabled = masterSyncUnit.UseFixedOffsets;
            wmifSyncUnit.StartAddress = masterSyncUnit.InputOffset;
            wmifSyncUnit.EndAddress = masterSyncUnit.OutputOffset;

            return wmifSyncUnit;
        }

        /// <summary>
        ///     Converts a sync unit pairs from a SlaveConfigSync.SlaveMapping.
        /// </summary>
        /// <param name="wmifSyncUnitPair">
        ///     The sync unit pair to convert.
        /// </param>
        /// <returns>
        ///     The converted <see cref="SyncUnitPair" />.
        /// </returns>
        internal static SyncUnitPair ConvertSyncUnitPairFromEni(SlaveConfigSync.SlaveMapping wmifSyncUnitPair)
        {
            if (Logger.InternalError.AssertArgument(wmifSyncUnitPair != null, AppStrings.ResourceStrings.Error_SyncUnitPairIsNull()))
            {
                return null;
            }

            SyncUnitPair syncUnitPair = new SyncUnitPair
            {
                SyncUnit = wmifSyncUnitPair.BitOffset,
                SlaveAddress = wmifSyncUnitPair.SlaveAddress,
                SlaveSu = wmifSyncUnitPair.Position,
            };

            return syncUnitPair;
        }

        /// <summary>
        ///     Converts a sync unit pair from internal representation to a
        ///     SlaveConfigSync.SlaveMapping.
        /// </summary>
        /// <param name="syncUnitPair">
        ///     The sync unit pair to convert.
        /// </param>
        /// <returns>
        ///     A <see cref="SlaveConfigSync.SlaveMapping" /> containing the converted
        ///     object.
        /// </returns>
        internal static SlaveConfigSync.SlaveMapping ConvertSyncUnitPairToEni(SyncUnitPair syncUnitPair)
        {
            if (Logger.InternalError.AssertArgument(syncUnitPair != null, AppStrings.ResourceStrings.Error_SyncUnitPairIsNull()))
            {
                return null;
            }

            // store data
            SlaveConfigSync.SlaveMapping wmifSyncUnitPair = new SlaveConfigSync.SlaveMapping();
            // Reverse of ConvertSyncUnitPairFromEni: SyncUnit goes to BitOffset and SlaveSu to
            // Position.
            wmifSyncUnitPair.BitOffset = syncUnitPair.SyncUnit;
            wmifSyncUnitPair.SlaveAddress = syncUnitPair.SlaveAddress;
            wmifSyncUnitPair.Position = syncUnitPair.SlaveSu;

            return wmifSyncUnitPair;
        }

        #endregion
    }
}
