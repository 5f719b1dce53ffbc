using System.Collections.Generic;
using System.Linq;
using EcResources;
using EcResources.Logger;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// Class for managing the cyclic tasks within the device.
    /// </summary>
    public class EcDeviceCfgCyclicTasks
    {
        #region Public Interface

        /// <summary>
        /// Holds all master sync unit the device contains. Master sync units include all data necessary for the master during cyclic communication.
        /// </summary>
        public class MasterSyncUnit
        {
            /// <summary>
            /// The unique id of a master sync unit.
            /// </summary>
            public ushort SyncUnitId { get; set; }

            /// <summary>
            /// The task id determines which task the master sync unit is bound to. Valid values are 0..15 and a task with this value must be specified.
            /// </summary>
            public string TaskId { get; set; }
            
            /// <summary>
            /// By means of this unique name the master sync unit can be identified locally.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// With this flag you can enable fixed offsets for this sync unit. The default value is false.
            /// </summary>
            public bool UseFixedOffsets { get; set; }

            /// <summary>
            /// Defines the input offset for this sync unit. The default value is 0.
            /// </summary>
            public uint InputOffset { get; set; }

            /// <summary>
            /// Defines the output offset for this sync unit. The default value is 0.
            /// </summary>
            public uint OutputOffset { get; set; }
        }
        
        /// <summary>
        /// Defines which sync unit is bound to which slave sync unit
        /// </summary>
        public class SyncUnitPair
        {
            /// <summary>
            /// The id of the referenced master sync unit.
            /// </summary>
            public uint SyncUnit { get; set; }
            
            /// <summary>
            /// The address of the slave.
            /// </summary>
            public uint SlaveAddress { get; set; }

            /// <summary>
            /// The sync unit ID of the slave.
            /// </summary>
            public int SlaveSu { get; set; }
        }

        /// <summary>
        /// List containing all MasterSyncUnit 
        /// </summary>
        public List<MasterSyncUnit> MasterSyncUnits
        {
            // Returns the live list and not a copy; callers that change it change this object's
            // state.
            get
            {
                return m_MasterSyncUnits;
            }
            set
            {
                m_MasterSyncUnits = value;
            }
        }

        /// <summary>
        /// List containing all SyncUnitPairs
        /// </summary>
        public List<SyncUnitPair> SyncUnitPairs
        {
            get
            {
                return m_SyncUnitPairs;
            }
            set
            {
                m_SyncUnitPairs = value;
            }
        }

        /// <summary>
        /// Create EcDeviceCfgCyclicTasks object for this device instance.
        /// </summary>
        /// <param name="device">The targeted device</param>
        public static EcDeviceCfgCyclicTasks Create( EcDevice device )
        {
            if ( InternalError.AssertArgument(device != null, "Device is null") )
            {
                return null;
            }
            return new EcDeviceCfgCyclicTasks(device);
        }

        /// <summary>
        /// Read master sync units and master sync unit pairs from the processimage.
        /// </summary>
        /// <returns></returns>
        public bool Read()
        {
            // Replaces the local lists with the state held in the process image; local changes
            // that were never written are lost.
            EcEniDeviceCyclicTasks cyclicTaskData = m_Device.EniDevice.CyclicTasksData;

            MasterSyncUnits.Clear();
            foreach ( EcEniDeviceCyclicTasks.MasterSyncUnit sync in cyclicTaskData.MasterSyncUnits )
            {
                MasterSyncUnits.Add(ConvertMasterSyncUnit(sync));
            }

            SyncUnitPairs.Clear();
            foreach ( EcEniDeviceCyclicTasks.SyncUnitPair sync in cyclicTaskData.SyncUnitPairs )
            {
                SyncUnitPairs.Add(ConvertSyncUnitPair(sync));
            }
            return true;
        }

        /// <summary>
        /// Write list of msus and pairs to the processimage.
        /// </summary>
        /// <param name="masterSyncUnits">The master sync unit list including selected callback task ids</param>
        /// <param name="syncUnitPairs">The sync unit pair list</param>
        /// <param name="skipUpdateDependencies">If specified the device dependencies (semaphores, interrupts, callback and cyclic tasks) are not updated; default is false</param>
        public bool Write(List<MasterSyncUnit> masterSyncUnits, List<SyncUnitPair> syncUnitPairs, bool skipUpdateDependencies = false)
        {
            if (InternalError.AssertListArgument(masterSyncUnits, "Master sync unit list is invalid"))
            {
                return false;
            }
            if(InternalError.AssertListArgument(syncUnitPairs, "Sync unit pair list is invalid"))
            {
                return false;
            }
            // The lists passed in are taken by reference, so later changes by the caller show up
            // here.
            MasterSyncUnits = masterSyncUnits;
            SyncUnitPairs = syncUnitPairs;


            EcEniDevice eniDevice = m_Device.EniDevice;
            EcEniDeviceCyclicTasks cyclicTaskData = eniDevice.CyclicTasksData;

            // The process image lists are cleared and then rebuilt from the local lists.
            cyclicTaskData.MasterSyncUnits.Clear();
            foreach ( MasterSyncUnit masterSyncUnit in MasterSyncUnits )
            {
                EcEniDeviceCyclicTasks.MasterSyncUnit eniMasterSyncUnit = ConvertMasterSyncUnit(masterSyncUnit);
                cyclicTaskData.MasterSyncUnits.Add(eniMasterSyncUnit);
            }

            cyclicTaskData.SyncUnitPairs.Clear();
            foreach ( SyncUnitPair syncUnitPair in SyncUnitPairs )
            {
                EcEniDeviceCyclicTasks.SyncUnitPair eniSyncUnitPair = ConvertSyncUnitPair(syncUnitPair);
                cyclicTaskData.SyncUnitPairs.Add(eniSyncUnitPair);
            }

            // Writes the rebuilt lists back through the process image object.
            eniDevice.CyclicTasksData.Write(cyclicTaskData.MasterSyncUnits, cyclicTaskData.SyncUnitPairs, false);

            // Raises change notifications for the settings, DC and cyclic tasks tabs.
            m_Device.Notifier.Add(NotificationCode.EOnSettingsTabChanged, null);
            m_Device.Notifier.Add(NotificationCode.EOnDcTabChanged, null);
            m_Device.Notifier.Add(NotificationCode.EOnCyclicTasksTabChanged, null);
            // Callers that write several times in a row can skip this step and update dependencies
            // once at the end.
            if ( !skipUpdateDependencies )
            {
                m_Device.UpdateDependencies(false);
            }
            return true;
        }

        /// <summary>
        /// Check if a slave belongs to a pin group and all pdos of the default task are within change only triple buffered memory.
        /// </summary>
        /// <param name="slave">The slave which might belong to a change only group</param>
        /// <returns>True if slave belongs to a change only group; false otherwise</returns>
        public static bool IsSlaveWithChangeOnlyTasks(EcSlave slave)
        {
            if ( InternalError.AssertArgument(slave != null, "Slave is null") )
            {
                return false;
            }

            EcDeviceCfgGroups.Group group = slave.Device.GroupsData.GetGroupByMemberSlave(slave);
            if (group == null)
            {
                return false;
            }

            // Any member of a group counts only when that group is a pin group.
            return group.PinGroup;
        }

        /// <summary>
        /// Check if a slave belongs to a group where the minimum cycle time constraint is not satisified and/or it's not the last slave of group to have a custom callback assigned.
        /// </summary>
        /// <param name="slave">The slave which should be checked</param>
        /// <returns>True if slave belongs without default msu; false otherwise</returns>
        public static bool IsSlaveWithoutDefaultMsu(EcSlave slave)
        {
            if ( InternalError.AssertArgument(slave != null, "Slave is null") )
            {
                return false;
            }
            // Membership in any group is enough for a true result.
            return slave.Device.GroupsData.GetGroupByMemberSlave(slave) != null;
        }

        /// <summary>
        /// Fuse physical slave su to a specific msu identified by the unique msu id.
        /// </summary>
        /// <param name="slave">The slave to be changed</param>
        /// <param name="su">The slave su to be fused</param>
        /// <param name="msuId">The id of the selected msu</param>
        public void ChangeSlaveSu(EcSlave slave, int su, uint msuId)
        {
            if ( InternalError.AssertArgument(slave != null, "Slave is null") )
            {
                return;
            }

            // Keeps at most one pair per slave address and slave su: an existing pair is replaced,
            // not duplicated. Only the first match is removed.
            SyncUnitPair syncUnitPair = SyncUnitPairs.FirstOrDefault(searchedsyncUnitPair => (searchedsyncUnitPair.SlaveAddress == slave.Address) && (searchedsyncUnitPair.SlaveSu == su));
            if (syncUnitPair != null)
            {
                SyncUnitPairs.Remove(syncUnitPair);
            }
            
            SyncUnitPair newSyncUnitPair = new SyncUnitPair()
            {
                SyncUnit = msuId,
                SlaveAddress = slave.Address,
                SlaveSu = su,
            };
            
            SyncUnitPairs.Add(newSyncUnitPair);
            // Writes the whole state back to the process image at once, with dependency updates.
            Write(MasterSyncUnits, SyncUnitPairs);
        }

        /// <summary>
        /// Generate the next valid MSU id within the device and data structure matching eni model
        /// </summary>
        /// <returns>The next valid msu id</returns>
        public ushort GenerateMsuId()
        {
            // Returns 0 when no device is available.
            EcEniDevice eniDevice = m_Device.ProcessImage.GetDevice();
            if (eniDevice == null)
            {
                return 0;
            }
            return eniDevice.CyclicTasksData.GenerateMsuId();
        }
        /// <summary>
        /// Change the task bound to a generated default msu created during group creation
        /// </summary>
        /// <param name="msuId">The identifing msu id to be modified</param>
        /// <param name="taskId">The task id to be used</param>
        public void ChangeTaskOfGeneratedMsu(int msuId, string taskId)
        {
            // Uses the task's position in the settings list, not its TaskId string, as the group's
            // task number.
            EcDeviceCfgSettings.CyclicTask settingsTask = m_Device.SettingsData.Settings.CyclicTasks.FirstOrDefault(task => task.TaskId.Equals(taskId));
            if (settingsTask == null)
            {
                return;
            }
            
            EcEniDevice eniDevice = m_Device.ProcessImage.GetDevice();
            if (eniDevice == null)
            {
                return;
            }
            List<EcEniDeviceCyclicTasks.MasterSyncUnit> masterSyncUnits = eniDevice.CyclicTasksData.ReadGeneratedMasterSyncUnits(true);
            if (masterSyncUnits == null)
            {
                return;
            }
            EcEniDeviceCyclicTasks.MasterSyncUnit msu = masterSyncUnits.FirstOrDefault(searchedMsu => (searchedMsu.SyncUnitId == msuId));
            if (msu == null) 
            {
                return;
            }

            // The task is changed through the group of the affected slaves and not on the msu
            // itself, so the group update carries the change.
            List<EcSlave> affectedSlaves = m_Device.ProcessImage.ConvertEniSlaves(EcEniDeviceCyclicTasks.GetSlavesOfMasterSyncUnits(eniDevice, msu)).ToList();
            if (affectedSlaves.Count == 0)
            {
                return;
            }
            EcDeviceCfgGroups.Group group = m_Device.GroupsData.GetGroupBySlaves(affectedSlaves);
            if (group == null)
            {
                return;
            }
            
            // IndexOf is never -1 here, because settingsTask was found in the same list above.
            ushort taskIndex = (ushort)m_Device.SettingsData.Settings.CyclicTasks.IndexOf(settingsTask);
            group.TaskId = taskIndex;
            m_Device.GroupsData.Update(group, true);
        }

        /// <summary>
        /// Removes all list entries of the given syncUnitPairs list which are using the given slaveAddress and slaveSu
        /// </summary>
        /// <param name="syncUnitPairs">List of syncUnitPairs which should be filtered</param>
        /// <param name="slaveAddress">The slave address the syncUnitPair should be using</param>
        /// <param name="slaveSu">The slave su the syncUnitPair should be using</param>
        public static void RemoveSyncUnitPairs(List<SyncUnitPair> syncUnitPairs, uint slaveAddress, int slaveSu)
        {
            if ( InternalError.AssertListArgument(syncUnitPairs, "Sync unit pair list is invalid") )
            {
                return;
            }
            // ToList takes a snapshot first, so removing items does not break the enumeration.
            foreach (SyncUnitPair syncUnitPair in syncUnitPairs.Where(searchedsyncUnitPair => (searchedsyncUnitPair.SlaveAddress == slaveAddress) && (searchedsyncUnitPair.SlaveSu == slaveSu)).ToList())
            {
                syncUnitPairs.Remove(syncUnitPair);
            }
        }

        /// <summary>
        /// Convert from EcEniDeviceCyclicTasks.MasterSyncUnit to EcDeviceCfgCyclicTasks.MasterSyncUnit.
        /// </summary>
        /// <param name="masterSyncUnit">EcEniDeviceCyclicTasks.MasterSyncUnit to convert</param>
        /// <returns>EcDeviceCfgCyclicTasks.MasterSyncUnit instance</returns>
        public static MasterSyncUnit ConvertMasterSyncUnit(EcEniDeviceCyclicTasks.MasterSyncUnit masterSyncUnit)
        {
            // The cast to object makes the null check a reference comparison and bypasses any
            // overloaded equality operator on the ENI type.
            if (InternalError.AssertArgument((object)masterSyncUnit != null, "Master sync unit is null"))
            {
                return null;
            }

            MasterSyncUnit result = new EcDeviceCfgCyclicTasks.MasterSyncUnit();
            result.SyncUnitId = masterSyncUnit.SyncUnitId;
            result.TaskId = masterSyncUnit.TaskId;
            result.Name = masterSyncUnit.Name;
            result.UseFixedOffsets = masterSyncUnit.UseFixedOffsets;
            result.InputOffset = masterSyncUnit.InputOffset;
            result.OutputOffset = masterSyncUnit.OutputOffset;
            return result;
        }

        /// <summary>
        /// Convert from EcDeviceCfgCyclicTasks.MasterSyncUnit to EcEniDeviceCyclicTasks.MasterSyncUnit.
        /// </summary>
        /// <param name="masterSyncUnit">EcDeviceCfgCyclicTasks.MasterSyncUnit to convert</param>
        /// <returns>EcEniDeviceCyclicTasks.MasterSyncUnit instance</returns>
        public static EcEniDeviceCyclicTasks.MasterSyncUnit ConvertMasterSyncUnit(MasterSyncUnit masterSyncUnit)
        {
            if (InternalError.AssertArgument(masterSyncUnit != null, "Master sync unit is null"))
            {
                return null;
            }

            EcEniDeviceCyclicTasks.MasterSyncUnit result = new EcEniDeviceCyclicTasks.MasterSyncUnit();
            result.SyncUnitId = masterSyncUnit.SyncUnitId;
            result.TaskId = masterSyncUnit.TaskId;
            result.Name = masterSyncUnit.Name;
            result.UseFixedOffsets = masterSyncUnit.UseFixedOffsets;
            result.InputOffset = masterSyncUnit.InputOffset;
            result.OutputOffset = masterSyncUnit.OutputOffset;
            return result;
        }

        /// <summary>
        /// Convert from EcEniDeviceCyclicTasks.SyncUnitPair to EcDeviceCfgCyclicTasks.SyncUnitPair.
        /// </summary>
        /// <param name="syncUnitPair">EcEniDeviceCyclicTasks.SyncUnitPair to convert</param>
        /// <returns>EcDeviceCfgCyclicTasks.SyncUnitPair instance</returns>
        public static SyncUnitPair ConvertSyncUnitPair(EcEniDeviceCyclicTasks.SyncUnitPair syncUnitPair)
        {
            // The cast to object makes the null check a reference comparison and bypasses any
            // overloaded equality operator on the ENI type.
            if (InternalError.AssertArgument((object)syncUnitPair != null, "Sync unit pair is null"))
            {
                return null;
            }

            SyncUnitPair result = new EcDeviceCfgCyclicTasks.SyncUnitPair();
            result.SyncUnit = syncUnitPair.SyncUnit;
            result.SlaveAddress = syncUnitPair.SlaveAddress;
            result.SlaveSu = syncUnitPair.SlaveSu;
            return result;
        }
        
        /// <summary>
        /// Convert from EcDeviceCfgCyclicTasks.SyncUnitPair to EcEniDeviceCyclicTasks.SyncUnitPair.
        /// </summary>
        /// <param name="syncUnitPair">EcDeviceCfgCyclicTasks.SyncUnitPair to convert</param>
        /// <returns>EcEniDeviceCyclicTasks.SyncUnitPair instance</returns>
        public static EcEniDeviceCyclicTasks.SyncUnitPair ConvertSyncUnitPair(SyncUnitPair syncUnitPair)
        {
            if (InternalError.AssertArgument(syncUnitPair != null, "Sync unit pair is null"))
            {
                return null;
            }

            EcEniDeviceCyclicTasks.SyncUnitPair result = new EcEniDeviceCyclicTasks.SyncUnitPair();
            result.SyncUnit = syncUnitPair.SyncUnit;
            result.SlaveAddress = syncUnitPair.SlaveAddress;
            result.SlaveSu = syncUnitPair.SlaveSu;
            return result;
        }
        #endregion

        #region Member Variables
        private readonly EcDevice m_Device;
        private List<MasterSyncUnit> m_MasterSyncUnits;
        private List<SyncUnitPair> m_SyncUnitPairs;
        #endregion
        #region Private interface
        /// <summary>
        /// Private constructor; instances are made through Create, which rejects a null device.
        /// </summary>
        private EcDeviceCfgCyclicTasks( EcDevice device )
        {
            m_Device = device;
            MasterSyncUnits = new List<MasterSyncUnit>();
            SyncUnitPairs = new List<SyncUnitPair>();
        }
        #endregion
    }
}
