using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EcEniEngine;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// <see cref="EcProcessImage"/> builds the EC-ENI device from the configuration of a device and maps
    /// between the device's slaves and the slaves of the EC-ENI device.
    /// </summary>
    public class EcProcessImage
    {
        private readonly EcDevice device;

        /// <summary>
        /// Keyed by ENI slave, and replaced wholesale at the end of each successful Rebuild, so
        /// entries always refer to ENI slaves of the current eniDevice.
        /// </summary>
        private Dictionary<EcEniSlave, EcSlave> eniSlaveToSlave;
        /// <summary>
        /// Per-slave cache of built ENI slaves. It survives rebuilds, so unchanged slaves are moved
        /// into the new device instead of being rebuilt; entries are pruned only when the slave set
        /// shrinks.
        /// </summary>
        private readonly Dictionary<EcSlave, SlaveState> slaveToInfo;
        /// <summary>
        /// Lazily filled bus-order cache; null means "not computed for the current eniDevice", and
        /// Rebuild resets it to null.
        /// </summary>
        private List<EcEniSlave> enisInBusOrder;
        private EcEniDevice eniDevice;
        private bool isDirty;
        private bool autoRebuild;

        private EcEniDevice EniDevice
        {
            get { return eniDevice; }
            set { eniDevice = value; }
        }

        internal bool GetAutoRebuildEnabled()
        {
            return autoRebuild;
        }

        internal void SetAutoRebuildEnabled(bool value)
        {
            autoRebuild = value;
        }

        /// <summary>
        /// Returns if the current process image is dirty meaning that the underlying device
        /// has been updated and the process image needs to be rebuilt. Call Rebuild() to update
        /// the process image.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            private set { isDirty = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">Device this object belongs to.</param>
        public EcProcessImage(EcDevice device)
        {
            // AssertArgument returns true when the condition fails, so a null device throws here
            // rather than leaving this.device null.
            if (Logger.InternalError.AssertArgument(device != null, Ec.ID_STR_NULL_DEVICE))
                throw new ArgumentNullException(Ec.ID_STR_NULL_DEVICE);
            this.device = device;
            eniSlaveToSlave = new Dictionary<EcEniSlave, EcSlave>();
            slaveToInfo = new Dictionary<EcSlave, SlaveState>();
            // Auto rebuild starts enabled, so every getter below refreshes the ENI device whenever
            // a slave has been marked dirty.
            SetAutoRebuildEnabled(true);
        }

        /// <summary>
        /// Copies master-level properties onto the ENI settings. A property whose value is empty
        /// leaves the ENI default untouched. The compatibility blocks run last and override the
        /// layout and word-align values set above.
        /// </summary>
        private void ApplyDefaults(EcEniDevice eniDevice)
        {
            #region PRC_IMG_BYTE_ALIGN
            if (!((String.IsNullOrEmpty(device.Emi.MasterGrp[(int)MasterPropIds.ByteAlignProcessImage].Value))))
            {
                eniDevice.SettingsData2.Settings.ByteAlignProcessImage = device.Emi.MasterGrp[(int)MasterPropIds.ByteAlignProcessImage].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }
            #endregion

            #region PROC_IMAGE_LAYOUT
            if (!((String.IsNullOrEmpty(device.Emi.MasterGrp[(int)MasterPropIds.ProcImageLayout].Value))))
            {
                eniDevice.SettingsData2.Settings.ProcessImageLayout = (EcEniDevice.SettingsProcessImageLayout)device.Emi.MasterGrp[(int)MasterPropIds.ProcImageLayout].GetAsUint32(EcEmiProperty.EObject.EValue);
            }
            #endregion

            #region CYC_FRM_LAYOUT
            if (!((String.IsNullOrEmpty(device.Emi.MasterGrp[(int)MasterPropIds.CyclicFrameLayoutMode].Value))))
            {
                eniDevice.SettingsData2.Settings.CyclicFrameLayout = (EcEniDevice.SettingsCyclicFrameLayoutMode)device.Emi.MasterGrp[(int)MasterPropIds.CyclicFrameLayoutMode].GetAsUint32(EcEmiProperty.EObject.EValue);
            }
            #endregion

            #region WORD_ALIGN_ETHERCAT_DATAGRAMS
            if (!((String.IsNullOrEmpty(device.Emi.MasterGrp[(int)MasterPropIds.WordAlignEthercatDatagrams].Value))))
            {
                eniDevice.SettingsData2.Settings.WordAlignEthercatDatagrams = device.Emi.MasterGrp[(int)MasterPropIds.WordAlignEthercatDatagrams].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }
            #endregion

            #region ETHERTYPE_UDP
            if (!((String.IsNullOrEmpty(device.Emi.MasterGrp[(int)MasterPropIds.EtherTypeUdp].Value))))
            {
                eniDevice.SettingsData2.Settings.EtherTypeUdp = device.Emi.MasterGrp[(int)MasterPropIds.EtherTypeUdp].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }
            #endregion

            #region DC_NOP
            if (!((String.IsNullOrEmpty(device.Emi.MasterGrp[(int)MasterPropIds.RemoveDcNopCommand].Value))))
            {
                eniDevice.SettingsData2.Settings.RemoveDcNopCommand = device.Emi.MasterGrp[(int)MasterPropIds.RemoveDcNopCommand].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }
            #endregion

            #region ENABLE_DC
            // Not guarded by an empty check: DC support always follows the visibility of the DC
            // group.
            eniDevice.SettingsData2.Settings.DcSupported = device.Emi.DcGrp.Visible;
            #endregion

            #region FEAT_ETHEROVERETHERCAT
            if (!(String.IsNullOrEmpty(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableEoe].Value)))
            {
                // The protocol bit is set when the ApplDisable value reads false, so a false value
                // ends up in DisabledProtocols.
                if (!(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableEoe].GetAsBoolean(EcEmiProperty.EObject.EValue)))
                {
                    eniDevice.SettingsData2.Settings.DisabledProtocols |= EcEniDevice.EProtocols.EOE;
                }
            }
            #endregion

            #region FEAT_FILEACCESSONEPROM
            if (!(String.IsNullOrEmpty(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableFoe].Value)))
            {
                if (!(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableFoe].GetAsBoolean(EcEmiProperty.EObject.EValue)))
                {
                    eniDevice.SettingsData2.Settings.DisabledProtocols |= EcEniDevice.EProtocols.FOE;
                }
            }
            #endregion

            #region FEAT_COEMAILBOX
            if (!(String.IsNullOrEmpty(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableCoe].Value)))
            {
                if (!(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableCoe].GetAsBoolean(EcEmiProperty.EObject.EValue)))
                {
                    eniDevice.SettingsData2.Settings.DisabledProtocols |= EcEniDevice.EProtocols.COE;
                }
            }
            #endregion

            #region FEAT_SOE
            if (!(String.IsNullOrEmpty(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableSoe].Value)))
            {
                if (!(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableSoe].GetAsBoolean(EcEmiProperty.EObject.EValue)))
                {
                    eniDevice.SettingsData2.Settings.DisabledProtocols |= EcEniDevice.EProtocols.SOE;
                }
            }
            #endregion

            #region FEAT_VOE
            if (!(String.IsNullOrEmpty(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableVoe].Value)))
            {
                if (!(device.Emi.FeaturesGrp[(int)FeaturesPropIds.ApplDisableVoe].GetAsBoolean(EcEmiProperty.EObject.EValue)))
                {
                    eniDevice.SettingsData2.Settings.DisabledProtocols |= EcEniDevice.EProtocols.VOE;
                }
            }
            #endregion

            #region legacy 3.6 compatibility
            // Overrides whatever layout and word-align values were read from the master properties
            // above.
            if (EcEniEngineDefaults.CompatibilityMode == EcEniEngineDefaults.ECompatibilityMode.COMPATIBILITY_36)
            {
                eniDevice.SettingsData2.Settings.WordAlignEthercatDatagrams = false;
                eniDevice.SettingsData2.Settings.ProcessImageLayout =
                    EcEniDevice.SettingsProcessImageLayout.PIPOLAYOUT_BYTEALIGN_USRDATA_LOWER_BOUND |
                    EcEniDevice.SettingsProcessImageLayout.PIPOLAYOUT_DC_SLAVE_POS_ALIGNED_LOWER_BOUND |
                    EcEniDevice.SettingsProcessImageLayout.PIPOLAYOUT_PAT_MANUAL_POSITION;
            }
            #endregion

            #region legacy 3.8 and earlier default process images are masters word-align should be cleared
            if (EcEniEngineDefaults.CompatibilityMode == EcEniEngineDefaults.ECompatibilityMode.COMPATIBILITY_38)
            {
                eniDevice.SettingsData2.Settings.WordAlignEthercatDatagrams = false;
                eniDevice.SettingsData2.Settings.ProcessImageLayout =
                    EcEniDevice.SettingsProcessImageLayout.PIPOLAYOUT_USRDATA_LOWER_BOUND |
                    EcEniDevice.SettingsProcessImageLayout.PIPOLAYOUT_PAT_MANUAL_POSITION;
            }
            #endregion
            // Settings were edited in place; Write is what commits them to the ENI device.
            eniDevice.SettingsData2.Write(eniDevice.SettingsData2.Settings);
        }

        /// <summary>
        /// Returns the slave for the given eni slave or <c>null</c> if no slave was found.
        /// </summary>
        /// <param name="eniSlave">ENI slave.</param>
        /// <returns>Corresponding slave.</returns>
        public EcSlave GetSlave(EcEniSlave eniSlave)
        {
            // Assert returns true on failure, so a null argument yields null.
            if (Logger.InternalError.Assert(eniSlave != null, Ec.ID_STR_ARGUMENT_IS_NULL))
                return null;

            // After a rebuild the passed ENI slave may belong to the old device and no longer be a
            // key. It is re-resolved by bus address, or as the root slave, among the new keys.
            if (IsDirty)
            {
                AutoRebuild();
                uint address = eniSlave.Address;
                List<EcEniSlave> slaves =
                    eniSlaveToSlave.Select(kvp => kvp.Key).ToList();
                // Address lookup picks the first match, so duplicate bus addresses resolve to
                // whichever key enumerates first.
                eniSlave = eniSlave.IsRootSlave ? slaves.FirstOrDefault(slave => slave.IsRootSlave) : slaves.FirstOrDefault(slave => slave.Address == eniSlave.Address);
                if (Logger.InternalError.Assert(eniSlave != null, String.Format(Ec.ID_STR_SLAVE_FOR_BUS_ADDRESS_NOT_FOUND, address)))
                    return null;
            }
            // The root slave is found by flag rather than by reference, so a root object from an
            // older device still maps.
            if (eniSlave.IsRootSlave)
                return eniSlaveToSlave.FirstOrDefault(slave => slave.Key.IsRootSlave).Value;
            return !eniSlaveToSlave.ContainsKey(eniSlave) ? null : eniSlaveToSlave[eniSlave];
        }

        /// <summary>
        /// Returns the parent slave for a given slave.
        /// </summary>
        /// <param name="slave">Slave for which to obtain the parent.</param>
        /// <returns>Parent slave or <c>null</c> if no parent was found.</returns>
        public static EcSlave GetParentSlave(EcSlave slave)
        {
            // Static, so the parent is resolved through the slave's own device's process image
            // rather than through this instance.
            if (Logger.InternalError.AssertArgument(slave != null, Ec.ID_STR_SLAVE_IS_NULL))
                return null;

            EcEniSlave eniSlave = slave.Device.ProcessImage.GetSlave(slave);
            if (eniSlave == null || eniSlave.Parent == null)
                return null;
            return slave.Device.ProcessImage.GetSlave(eniSlave.Parent);
        }

        /// <summary>
        /// Checks if the given slave is the first slave in an EtherCAT segment.
        /// </summary>
        public static bool IsFirstSlave(EcSlave slave)
        {
            EcSlave parentSlave = GetParentSlave(slave);
            // A slave whose parent is the root slave sits directly behind the master, which makes
            // it the first slave of the segment.
            return parentSlave != null && parentSlave.IsRootSlave;
        }

        /// <summary>
        /// Returns the reference clock.
        /// </summary>
        /// <returns>Reference clock slave or <c>null</c> if no reference clock slave is selected.</returns>
        public EcSlave GetReferenceClock()
        {
            // Returns null before the first Rebuild has created an eniDevice; AutoRebuild alone
            // does not create one here.
            if (Logger.InternalError.AssertArgument(eniDevice != null, Ec.ID_STR_DEVICE_NOT_INITIALIZED))
                return null;
            AutoRebuild();
            if (eniDevice.SettingsData2.Settings.ReferenceClock == null)
                return null;
            // Matches by bus address, so the result is the first model slave sharing the reference
            // clock's address.
            return device.Slaves.FirstOrDefault(s => IsReferenceClock(s));
        }

        /// <summary>
        /// Returns the ENI device that corresponds the device given in the constructor. Depending on <see cref="AutoRebuild"/>
        /// the underlying ENI device is rebuilt before it is returned.
        /// </summary>
        /// <returns>Eni-device or <c>null</c>if an error happens.</returns>
        public EcEniDevice GetDevice()
        {
            // Can return null if no rebuild has yet succeeded.
            AutoRebuild();
            return eniDevice;
        }

        /// <summary>
        /// Returns the ENI slave for the slave with the corresponding unique id.
        /// </summary>
        /// <param name="uniqueId">Unique id.</param>
        /// <returns>ENI slave or <c>null</c> if no slave for the id is found.</returns>
        public EcEniSlave GetSlave(uint uniqueId)
        {
            if (Logger.InternalError.AssertArgument(eniDevice != null, Ec.ID_STR_DEVICE_NOT_INITIALIZED))
                return null;
            AutoRebuild();
            // Find slave for unique id
            EcSlave slave = device.Slaves.FirstOrDefault(sl => sl.UniqueId == uniqueId);
            if (slave == null)
                return null;
            // Find eni slave for bus address
            return eniDevice.Slaves.FirstOrDefault(sl => sl.Address == slave.Address);
        }

        /// <summary>
        /// Returns the ENI slave for a given slave.
        /// </summary>
        /// <param name="slave">Slave for which to obtain the ENI slave.</param>
        /// <returns>ENI slave or <c>null</c> if no slave for the given slave is found.</returns>
        public EcEniSlave GetSlave(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, Ec.ID_STR_SLAVE_IS_NULL))
                return null;
            if (Logger.InternalError.AssertArgument(eniDevice != null, Ec.ID_STR_DEVICE_NOT_INITIALIZED))
                return null;
            AutoRebuild();
            // The root slave has no bus address in eniDevice.Slaves, so it maps directly to the
            // device's root slave.
            if (slave.IsRootSlave)
                return eniDevice.RootSlave;
            return eniDevice.Slaves.FirstOrDefault(sl => sl.Address == slave.Address);
        }

        /// <summary>
        /// Sorts and returns the slaves of the underlying device's process image
        /// as they are in bus order, meaning from the master to the last slave.
        /// </summary>
        /// <returns>Sorted slaves.</returns>
        public List<EcEniSlave> GetEniSlavesInBusOrder()
        {
            AutoRebuild();
            // Computed once per ENI device; Rebuild clears it. The returned list is the cached
            // instance itself, so callers share it.
            if (enisInBusOrder == null)
                EcPerfMon.Trace("GetEniSlavesInBusOrder", TraceEnisInBusOrder);
            return enisInBusOrder;
        }

        /// <summary>
        /// Sorts and returns the slaves of the underlying device's process image
        /// as they are in bus order, meaning from the master to the last slave.
        /// </summary>
        /// <returns>Sorted slaves.</returns>
        public List<EcSlave> GetSlavesInBusOrder()
        {
            if (Logger.InternalError.AssertArgument(eniDevice != null, Ec.ID_STR_DEVICE_NOT_INITIALIZED))
                return null;
            System.Collections.ObjectModel.ReadOnlyCollection<EcSlave> toSort = device.Slaves;
            var sorted = new List<EcSlave>();
            List<EcEniSlave> enisInBusOrder = GetEniSlavesInBusOrder();
            // With duplicate bus addresses an address-based mapping would be ambiguous. Model
            // order is returned instead; this is also the fallback when the list holds a single
            // entry per address.
            if (enisInBusOrder.GroupBy(x => x.Address).Any(group => group.Count() > 1))
                return toSort.ToList();
            foreach (EcEniSlave eniSlave in enisInBusOrder)
            {
                // Model slaves missing from bus order (for example disconnected ones) are left out
                // of the result. Compare SortSlavesInBusOrder, which appends them.
                EcSlave lclSlave = toSort.FirstOrDefault(x => x.EniSlave.Address == eniSlave.Address);
                if (lclSlave != null)
                    sorted.Add(lclSlave);
            }
            return sorted;
        }  

        /// <summary>
        /// Sorts the given slaves list into a list that contains the slaves in bus order, meaning from the
        /// first to the last slave.
        /// </summary>
        /// <param name="slaves">Slaves to sort. The result contains slaves from this list in sorted order.</param>
        public void SortSlavesInBusOrder(List<EcSlave> slaves)
        {
            if (Logger.InternalError.AssertListArgument(slaves, Ec.ID_STR_LIST_IS_NULL))
                return;
            if (Logger.InternalError.AssertArgument(eniDevice != null, Ec.ID_STR_DEVICE_NOT_INITIALIZED))
                return;
            // Snapshot first, because the list is cleared and refilled in place, so the caller's
            // list reference is kept.
            EcSlave[] lclSlaves = slaves.ToArray();
            slaves.Clear();
            foreach (EcEniSlave eniSlave in GetEniSlavesInBusOrder())
            {
                EcSlave slave = lclSlaves.FirstOrDefault(x => x.EniSlave.Address == eniSlave.Address);
                if (slave != null)
                    slaves.Add(slave);
            }
            // Append slaves that were not found in bus order
            foreach (EcSlave slave in lclSlaves)
            {
                // Slaves with no bus-order match keep their original relative order and are
                // appended after the sorted ones.
                if (!slaves.Any(x => x.EniSlave.Address == slave.Address))
                    slaves.Add(slave);
            }
        }

        /// <summary>
        /// Converts the given slaves in ENI slaves to slaves.
        /// </summary>
        /// <param name="eniSlaves">ENI slaves to convert to slaves.</param>
        public IEnumerable<EcSlave> ConvertEniSlaves(IEnumerable<EcEniSlave> eniSlaves)
        {
            if (Logger.InternalError.AssertListArgument(eniSlaves, Ec.ID_STR_LIST_IS_NULL))
                return null;
            if (eniSlaves == null)
                return null; 
            // Unknown addresses are dropped silently, so the result may be shorter than the input.
            EcDevice dev = device;
            var result = new List<EcSlave>();
            foreach (EcEniSlave eniSlave in eniSlaves)
            {
                EcSlave slave = dev.Slaves.FirstOrDefault(x => x.Address == eniSlave.Address);
                if (slave != null)
                    result.Add(slave);
            }
            return result;
        }
 
        /// <summary>
        /// Converts slaves to ENI slaves.
        /// </summary>
        /// <param name="slaves">Slaves to convert to ENI slaves.</param>
        /// <returns>List of ENI slaves or <c>null</c> if an error happens.</returns>
        public IEnumerable<EcEniSlave> ConvertSlaves(IEnumerable<EcSlave> slaves)
        {
            if (slaves == null)
                return null;
            var result = new List<EcEniSlave>();
            foreach (EcSlave slave in slaves)
            {
                EcEniSlave eniSlave = GetSlave(slave);
                if (eniSlave != null)
                    result.Add(eniSlave);
            }
            return result;
        }

        /// <summary>
        /// Serializes the complete ENI (also called Device Description File) to an XML stream.
        /// The ENI describes all devices on an EtherCAT segment with their parameters for the cyclic and acyclic communication.
        /// </summary>
        /// <param name="outStream">Output stream to write the config data to.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public bool GenerateEni(Stream outStream)
        {
            if (Logger.InternalError.AssertArgument(outStream != null, Ec.ID_STR_STREAM_IS_NULL))
                return false;
            if (Logger.InternalError.AssertArgument(eniDevice != null, Ec.ID_STR_DEVICE_NOT_INITIALIZED))
                return false;
            // Always a full rebuild, not AutoRebuild, so the export reflects the model even when
            // auto rebuild is off or nothing is marked dirty.
            Rebuild();
            return eniDevice.GenerateEni(outStream);
        }
        /// <summary>
        /// Rebuilds the EC-Engineer device tree from the current EC-ENI device. The device tree contains all information needed
        /// to persist topology information in an EC-Engineer configuration .emi file. 
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise</returns>
        public bool RebuildDeviceTree()
        {
            if (Logger.InternalError.AssertArgument(eniDevice != null, Ec.ID_STR_DEVICE_NOT_INITIALIZED))
                return false;
            // Dependencies must be settled before the tree is read from the ENI device, or the
            // tree could reflect stale topology.
            eniDevice.VerifyUpdateDependencies(false);

            EcEniDevice.EniDeviceTree eniTree = EcEniDevice.EniDeviceTree.FromEcDevice(eniDevice);
            return RebuildDeviceTree(eniTree);
        }

        /// <summary>
        /// Rebuilds the EC-Engineer device tree from the provided <see cref="EcEniDevice.EniDeviceTree"/>. The device tree contains all information needed
        /// to persist topology information in an EC-Engineer configuration .emi file. 
        /// </summary>
        /// <param name="eniTree">EC-ENI device tree.</param>
        /// <returns><c>true</c> on success, <c>false</c> otherwise</returns>
        public bool RebuildDeviceTree(EcEniDevice.EniDeviceTree eniTree)
        {
            if (Logger.InternalError.AssertArgument(eniTree != null, Ec.ID_STR_DEVICE_TREE_NULL))
                return false;
            var tree = new EcTree();

            // SortedEntries comes from the ENI device tree; parents are looked up among existing
            // model slaves by address, so an entry whose parent slave is unknown is skipped rather
            // than attached elsewhere.
            foreach (EcEniDevice.EniDeviceTree.Entry entry in eniTree.SortedEntries)
            {
                EcTreeDevice parent = null;
                if (entry.Type == EcEniDevice.EniDeviceTree.EntryType.Master)
                    parent = device;
                else if (entry.Type == EcEniDevice.EniDeviceTree.EntryType.Slave)
                {
                    parent = device.Slaves.FirstOrDefault(s => s.Address == entry.ParentSlave);
                    if (parent == null)
                        continue;
                }

                EcSlave child = device.Slaves.FirstOrDefault(s => s.Address == entry.Slave);
                if (child != null)
                {
                    if (entry.Type == EcEniDevice.EniDeviceTree.EntryType.HotConnect)
                    {
                        // We only have "hot connect groups" from eni
                        uint[] hcTypeData = new uint[3];
                        // Hot-connect entries carry the group in slot 0. Slot 1 is uint.MaxValue
                        // and slot 2 the undefined port, since no real port applies.
                        var defaultPortNameIsIgnored = EcSlave.SlavePort.PortName.EPortUndef; 
                        hcTypeData[0] = entry.HcGroup;
                        hcTypeData[1] = uint.MaxValue;
                        hcTypeData[2] = (uint)defaultPortNameIsIgnored;                       
                        var hcTreeEntry = new EcTree.Entry()
                        {
                            Dst = device, // Invalid in case of hotconnect entry
                            Src = child, // By convention slave in case of hotconnect
                            Type = EcTree.EntryType.EHcSlave, // Hotconnect
                            TypeDataAsUintArray = hcTypeData
                        };
                        tree.Add(hcTreeEntry);
                    }
                    else
                    {
                        uint port = EcTree.PortNameToPort(entry.ParentPort);
                        // PortNameToPort yields uint.MaxValue for an unmappable port, and such
                        // links are dropped from the tree.
                        if (port != uint.MaxValue)
                        {
                            tree.Add(parent, child, port);
                        }
                    }
                }
            }
            // The tree is replaced wholesale, so any model tree entry not derivable from the ENI
            // tree is lost.
            device.Tree = tree;
            device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// Rebuilds the underlying ENI device if automatic rebuilding is enabled and the process image is dirty.
        /// </summary>
        public void AutoRebuild()
        {
            // With auto rebuild off, getters return the ENI device as it was last built even when
            // dirty.
            if (!autoRebuild)
                return; // Caller has to manually update this object
            if (!IsDirty)
                return; // Already up to date
            // Runs Rebuild under a performance trace; it is the only route by which getters
            // rebuild.
            EcPerfMon.Trace("Rebuild", TraceRebuild);
        }

        private EcSlave InitRootSlave(EcEniDevice eniDevice)
        {
            device.RootSlave = eniDevice.RootSlave;
            var slave = EcSlave.CreateSlave(device, eniDevice.RootSlave);
            slave.IsRootSlave = true;
            // The root slave is never looked up by unique id here, so 0 is used.
            slave.UniqueId = 0; // Unused for root slave
            // Port physics must be set before Init, which is why the fixed master port string is
            // parsed first.
            slave.EniSlave.ParsePortPhysics(Ec.MASTER_STRING_PORT_PHYSICS);
            slave.Init();
            slave.EniSlave.Name = eniDevice.Name;
            return slave;
        }

        /// <summary>
        /// Rebuilds the underlying ENI device. The newly built ENI device contains device type, vendor ID, std. mailbox,
        /// mailbox size, Chkecksum, Address (for upload), Alias, DL-Mode flags and SiiDCSettings from the slave as an SII-Backup.
        /// All modifications that have been done in EC-Engineer tabs var, pd (processdata), Config, CfgSettings, CycCmds and
        /// AcyclicCommands are transfered to the ENI.
        /// </summary>
        /// <param name="force">Mark all slaves dirty before rebuilding.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public bool Rebuild(bool force = false)
        {
            // Returns false without touching state when called off the owning thread, so IsDirty
            // stays set and a later call retries.
            if (!EcDevice.CheckThreadAccess())
                return false;
            device.AppInstance.RaiseCoreNotification(SeldaLorCode.EStatUpdateDependenciesStarted, device);
            if (force)
            {
                // Mark all slaves dirty to bring the ENI slaves up to date
                foreach (EcSlave slave in device.Slaves)
                    MarkSlaveDirty(slave);
            }
            // A fresh ENI device is built each time; the current one stays in use until the swap
            // near the end, so a failure leaves the old mapping intact.
            EcEniDevice newEniDevice = EcEniDevice.CreateDevice(device.EniFile);
            if (newEniDevice == null)
                return false;
            // Despite its name, this maps model slave to ENI slave; the next dictionary maps the
            // other way.
            var newEniSlaveToSlave = new Dictionary<EcSlave, EcEniSlave>();
            var newSlaveToEniSlave = new Dictionary<EcEniSlave, EcSlave>();
            try
            {
                ApplyDefaults(newEniDevice);
                newEniDevice.Name = device.Name;
                EcDeviceCfgSettings.ConvertSettings(device.SettingsData.Settings, newEniDevice.SettingsData2.Settings);
                newEniDevice.SettingsData2.Write(newEniDevice.SettingsData2.Settings);
                newEniDevice.TraceData.ClearVariables();
                foreach (EcDeviceCfgTraceData.Variable btvar in device.TraceData.Variables)
                {
                    newEniDevice.TraceData.AddVariable(EcDeviceCfgTraceData.CreateEniVariable(btvar));
                }
                EcSlave rootSlave = InitRootSlave(newEniDevice);
                newEniSlaveToSlave.Add(rootSlave, newEniDevice.RootSlave);
                newSlaveToEniSlave.Add(newEniDevice.RootSlave, rootSlave);
                foreach (EcTreeDevice childDevice in device.Children)
                {
                    var slave = childDevice as EcSlave;
                    // Disabled and disconnected subtrees get no ENI slave; they are collected
                    // later into DisabledSlaves or UnconnectedSlaves.
                    if (slave == null || device.Tree.IsSubTreeMember(childDevice, EcTree.EntryType.EDisabled))
                        continue;
                    if (device.Tree.IsSubTreeMember(childDevice, EcTree.EntryType.EDisconnected))
                        continue;
                    slave.EniSlave.Device.VerifyUpdateDependencies(false);
                    var info = GetInfo(slave);
                    // Only stale or never-built slaves are rebuilt, in a throwaway single-slave
                    // device, so build errors and name checks stay isolated from the real device.
                    if (info.GetIsStale() || info.GetEniSlave() == null)
                    {
                        // Create temporary device containing only the slave
                        EcEniDevice eniDevice = EcEniDevice.CreateDevice(device.EniFile);
                        // Errors are silenced while building the temporary device, and the
                        // previous flag is restored before moving on.
                        bool hideErrors = eniDevice.AppInstance.HideErrors;
                        eniDevice.AppInstance.HideErrors = true;
                        EcEniSlave eniSlave = null;
                        // The lambda assigns eniSlave, and Trace is assumed to run it
                        // synchronously before AddSlave uses the value.
                        EcPerfMon.Trace("InitEniSlave", () => { eniSlave = InitEniSlave(eniDevice, slave); });
                        eniDevice.AddSlave(eniSlave);
                        eniDevice.VerifyUniqueVariableNames(new List<EcEniSlave> { eniSlave }, false);
                        eniDevice.VerifyUpdateDependencies(false);
                        // Apply name and address as they are used for all slaves and root slave
                        eniSlave.Name = slave.Name;
                        // Name and address are set after dependency verification so they are not
                        // reset by it.
                        eniSlave.Address = slave.Address;
                        // Init the slave
                        ApplySlaveSettings(slave, eniSlave);
                        eniDevice.AppInstance.HideErrors = hideErrors;
                        // Move slave from temporary to new device
                        EcEniDevice.ChangeSlaveDevice(eniSlave, newEniDevice);
                        // Save info
                        info.SetEniSlave(eniSlave);
                        info.SetIsStale(false);
                    }
                    else
                    {
                        // Info is already up to date, move slave
                        EcEniDevice.ChangeSlaveDevice(info.GetEniSlave(), newEniDevice);
                        EcEniDeviceGroups.ResetGroupSettings(info.GetEniSlave());
                        info.GetEniSlave().ResetPhysicalTreeNode();
                    }
                    newEniSlaveToSlave.Add(slave, info.GetEniSlave());
                    newSlaveToEniSlave.Add(info.GetEniSlave(), slave);
                }
                // Only the root was added, so with no other slaves there is no tree to walk. The
                // root counts too, so this is always true; the tree walk always runs.
                if (newEniSlaveToSlave.Count > 0)
                {
                    // Now add slaves in tree order to the new device
                    foreach (EcTree.IEntry entry in device.Tree.SortedEntries)
                    {
                        // The sorted tree lists master, slave and hot-connect entries first, so
                        // the first other kind ends the topology part.
                        if (entry.Type != EcTree.EntryType.EMaster && entry.Type != EcTree.EntryType.ESlave && entry.Type != EcTree.EntryType.EHcSlave)
                            break; // From tree sorting this holds
                        var slave = entry.Src as EcSlave;
                        if (slave != null)
                        {
                            // An entry whose destination is the device itself is a segment start:
                            // a plain slave attaches to the master, and a hot-connect slave
                            // becomes a detached hot-connect node.
                            if (entry.Dst == device && entry.Type != EcTree.EntryType.EHcSlave)
                            {
                                newEniDevice.AddSlave(newEniSlaveToSlave[slave]);
                            }
                            else if ( (entry.Dst == device) && (entry.Type == EcTree.EntryType.EHcSlave) )
                            {
                                EcEniDeviceGroups.AddAsDetachedHcNode(newEniSlaveToSlave[slave]);  
                            }
                            else
                            {
                                var parentSlave = entry.Dst as EcSlave;
                                if (parentSlave != null)
                                {
                                    if (parentSlave.IsRootSlave)
                                        parentSlave = rootSlave;
                                    bool probeAndMove = true;
                                    if (!newEniSlaveToSlave.ContainsKey(parentSlave))
                                        continue;
                                    // First call with probeAndMove true; when it reports true, the
                                    // append is repeated with it false.
                                    if (newEniSlaveToSlave[parentSlave].AppendSlave(newEniSlaveToSlave[slave], (EcEniSlave.SlavePort.PortName)EcTree.PortNameFromPort(entry.TypeDataAsUint), probeAndMove))
                                        newEniSlaveToSlave[parentSlave].AppendSlave(newEniSlaveToSlave[slave], (EcEniSlave.SlavePort.PortName)EcTree.PortNameFromPort(entry.TypeDataAsUint), !probeAndMove);
                                }
                            }
                        }
                    }
                }
                bool OldHideErrors = newEniDevice.AppInstance.HideErrors;
                EcEniDevice.EUpdateDependencyMode UpdateDependencyMode = newEniDevice.UpdateDependencyMode;
                newEniDevice.AppInstance.HideErrors = true;
                // Verified twice with errors hidden, since one pass may change dependencies that
                // the next pass resolves. The mode is restored because verification may change it.
                newEniDevice.VerifyUpdateDependencies(false);
                newEniDevice.VerifyUpdateDependencies(false);
                newEniDevice.AppInstance.HideErrors = OldHideErrors;
                newEniDevice.UpdateDependencyMode = UpdateDependencyMode;

                // Despite its name, this is dictionary order, not bus order.
                List<EcSlave> sortedSlaves = newEniSlaveToSlave.Select(x => x.Key).ToList();

                // Apply groups configuration before slave to slave and variables, because groups can alter the PDO size
                foreach (var group in device.GroupsData.Groups)
                {
                    // Set up head slave
                    var head = sortedSlaves.FirstOrDefault(x => x.UniqueId == group.Members[0]);
                    if (head != null)
                    {
                        EcEniDeviceGroups.Group newGrp = new EcEniDeviceGroups.Group();
                        newGrp.HeadSlave = newEniSlaveToSlave[head];
                        newGrp.GroupMemberCnt = (uint)group.Members.Count;
                        newGrp.PinGroup = group.PinGroup;
                        // Separate in/out offsets are used only when they differ; PdiOffset
                        // mirrors the input offset.
                        newGrp.UseSeparateInOutOffset = !(group.PdiInOffset == group.PdiOutOffset);
                        newGrp.PdiOffset = group.PdiInOffset;
                        newGrp.PdiInOffset = group.PdiInOffset;
                        newGrp.PdiOutOffset = group.PdiOutOffset;
                        newGrp.HcIdentificationValue = group.HcIdentificationValue;
                        newGrp.Name = group.Name;
                        newGrp.MsuId = group.MsuId;
                        newGrp.TaskId = group.TaskId;
                        newEniDevice.GroupsData.Add(newGrp,true);
                    }
                }

                // Apply slave to slave configuration
                newEniDevice.SlaveToSlaveData.ClearLinks();
                foreach (var copyLink in device.SlaveToSlaveData.CopyLinks)
                {
                    // Find slaves
                    var eniSlaveSrc = device.Slaves.FirstOrDefault(x => x.UniqueId == copyLink.Src.UniqueId);
                    var eniSlaveDst = device.Slaves.FirstOrDefault(x => x.UniqueId == copyLink.Dst.UniqueId); 
                    if (eniSlaveDst == null)
                        continue;
                    // A source with no model slave is taken to be the master, and its link starts
                    // at the root slave.
                    var src = eniSlaveSrc != null ? newEniDevice.Slaves.FirstOrDefault(x => x.Address == eniSlaveSrc.Address) : newEniDevice.RootSlave;
                    var dst = newEniDevice.Slaves.FirstOrDefault(x => x.Address == eniSlaveDst.Address);
                    if (src == null || dst == null)
                        continue;
                    // Links with PDO indices on both ends are applied by PDO reference.
                    // Master-sourced links only need the destination PDO. All others fall back to
                    // raw bit offsets.
                    if (copyLink.Src.PdoIndex.HasValue && copyLink.Dst.PdoIndex.HasValue)
                    {
                        var srcPdoInfo = new EcEniDeviceSlaveToSlave.PdoInfo
                        {
                            PdoIndex = copyLink.Src.PdoIndex.Value,
                            PdoEntryIndex = copyLink.Src.PdoEntryIndex,
                            PdoEntrySubIndex = copyLink.Src.PdoEntrySubIndex,
                            AliasOffset = copyLink.Src.AliasOffset
                        };
                        var dstPdoInfo = new EcEniDeviceSlaveToSlave.PdoInfo
                        {
                            PdoIndex = copyLink.Dst.PdoIndex.Value,
                            PdoEntryIndex = copyLink.Dst.PdoEntryIndex,
                            PdoEntrySubIndex = copyLink.Dst.PdoEntrySubIndex,
                            AliasOffset = copyLink.Dst.AliasOffset
                        };
                        newEniDevice.SlaveToSlaveData.ApplyLinkWithPdoInfo2(
                            src,
                            dst,
                            srcPdoInfo,
                            dstPdoInfo,
                            copyLink.BitSize,
                            copyLink.InCycle,
                            copyLink.IsReadOnly);
                    }
                    else if (src.IsRootSlave && copyLink.Dst.PdoIndex.HasValue)
                    {
                        EcEniDeviceSlaveToSlave.PdoInfo dstPdoInfo = new EcEniDeviceSlaveToSlave.PdoInfo
                        {
                            PdoIndex = copyLink.Dst.PdoIndex.Value,
                            PdoEntryIndex = copyLink.Dst.PdoEntryIndex,
                            PdoEntrySubIndex = copyLink.Dst.PdoEntrySubIndex,
                            AliasOffset = copyLink.Dst.AliasOffset
                        };
                        newEniDevice.SlaveToSlaveData.ApplyLinkWithPdoInfo2(
                            src,
                            dst,
                            null,
                            dstPdoInfo,
                            copyLink.BitSize,
                            copyLink.InCycle,
                            copyLink.IsReadOnly);
                    }
                    else
                    {
                        newEniDevice.SlaveToSlaveData.ApplyLinkWithRelativeOffsets(
                            src,
                            dst,
                            copyLink.Src.BitOffset,
                            copyLink.Dst.BitOffset,
                            copyLink.BitSize,
                            copyLink.IsReadOnly);
                    }
                }

                // Apply cyclic tasks configuration
                newEniDevice.CyclicTasksData.MasterSyncUnits.Clear();
                foreach (var btmsu in device.CyclicTasksData.MasterSyncUnits)
                {
                    newEniDevice.CyclicTasksData.MasterSyncUnits.Add(EcDeviceCfgCyclicTasks.ConvertMasterSyncUnit(btmsu));
                }
                newEniDevice.CyclicTasksData.SyncUnitPairs.Clear();
                foreach (var btsup in device.CyclicTasksData.SyncUnitPairs)
                {
                    newEniDevice.CyclicTasksData.SyncUnitPairs.Add(EcDeviceCfgCyclicTasks.ConvertSyncUnitPair(btsup));
                }
                // List contents were edited in place; Write commits them.
                newEniDevice.CyclicTasksData.Write(newEniDevice.CyclicTasksData.MasterSyncUnits, newEniDevice.CyclicTasksData.SyncUnitPairs);

                // Update disabled, disconnected and unconnected slaves
                device.DisabledSlaves.Clear();
                if (device.Tree.Entries.Count > 0)
                {
                    // Determine all tree entries that are disabled and store slaves of sub-trees
                    foreach (EcTree.IEntry entry in device.Tree.Entries.Where(x => x.Type == EcTree.EntryType.EDisabled).ToList())
                    {
                        EcTree subTree = device.Tree.BuildSubTree(entry);
                        if (subTree == null)
                            continue;
                        foreach (EcTree.IEntry subEntry in subTree.Entries)
                            device.DisabledSlaves.Add(subEntry.Src as EcSlave);
                    }
                }
                device.UnconnectedSlaves.Clear();
                // Skipped only when there is neither a tree nor any non-root slave.
                if (device.Tree.Entries.Count > 0 || newSlaveToEniSlave.Count > 1)
                {
                    // Determine all direct children that are not connected and store them
                    foreach (KeyValuePair<EcEniSlave, EcSlave> kvp in newSlaveToEniSlave)
                    {
                        if (kvp.Key.IsRootSlave || kvp.Value.IsDisabled)
                            continue;
                        // A slave built but never attached by the tree walk is reported as
                        // unconnected. Comparison is by reference, since addresses may repeat.
                        if (!newEniDevice.Slaves.Any(x => ReferenceEquals(x, kvp.Key)))
                            device.UnconnectedSlaves.Add(kvp.Value);
                    }
                    // Determine all unconnected sub-trees and store the roots
                    foreach (EcTreeDevice childDevice in device.Children)
                    {
                        var slave = childDevice as EcSlave;
                        if (slave == null)
                            continue;
                        // Store if this slave is a root of a disconnected sub-tree
                        if (device.Tree.IsSubTreeMember(childDevice, EcTree.EntryType.EDisconnected))
                        {
                            device.UnconnectedSlaves.Add(slave);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                device.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrInternal, ex.Message);
                Logger.LogManager.GlobalLogger.LogException("", ex);
                // After a failure the dirty flag is cleared, so auto rebuild does not retry on
                // every getter; the old ENI device and mappings remain in place.
                IsDirty = false;
                return false;
            }
            // Remove unused slave infos
            if (newSlaveToEniSlave.Count < eniSlaveToSlave.Count)
            {
                foreach (EcSlave slave in slaveToInfo.Keys.ToArray())
                {
                    if (!newEniSlaveToSlave.ContainsKey(slave))
                        slaveToInfo.Remove(slave);
                }
            }
            // The maps and device are swapped only after everything above succeeded; the bus-order
            // cache is invalidated with them.
            eniSlaveToSlave = newSlaveToEniSlave;
            EniDevice = newEniDevice;
            enisInBusOrder = null;
            IsDirty = false;

            // Let device update its dependencies
            device.VerifyDependencies();
            device.AppInstance.RaiseCoreNotification(SeldaLorCode.EStatOnVerifyDependencies, device);
            device.AppInstance.RaiseCoreNotification(SeldaLorCode.EStatUpdateDependenciesStopped, device);

            // Notify subscribers
            EniDevice.IsFinalRebuild = true;
            newEniDevice.VerifyUpdateDependencies(false);
            EniDevice.IsFinalRebuild = false;
            device.OnUpdateDependency();

            return true;
        }

        private SlaveState GetInfo(EcSlave slave)
        {
            // Creates state on demand, so an unknown slave starts not stale and without an ENI
            // slave, which Rebuild treats as needing a build.
            if (!slaveToInfo.ContainsKey(slave))
                slaveToInfo[slave] = new SlaveState();
            return slaveToInfo[slave];
        }

        private EcEniSlave InitEniSlave(EcEniDevice eniDevice, EcSlave slave)
        {
            // Create new eni slave
            var eniSlave = EcEniSlave.CreateSlaveFromEsiData(eniDevice, slave.EniSlave);

            // Check if port physics are available
            if (eniSlave.PortPhysics.Length == 0)
            {
                // Set default port physics
                eniSlave.ParsePortPhysics(slave.EniSlave.PortPhysics);
            }
            return eniSlave;
        }

        /// <summary>
        /// Applies the data of the given slave to the given eni slave.
        /// </summary>
        /// <param name="slave">Slave to get the settings data from.</param>
        /// <param name="eniSlave">ENI slave to update.</param>
        private static void ApplySlaveSettings(EcSlave slave, EcEniSlave eniSlave)
        {
            // Without valid ESI data there is nothing to configure, and the slave is left as
            // created.
            if (!eniSlave.IsEsiInfoValid)
                return; // If device could not be loaded we do not need to apply settings of the slave
            // Apply settings data
            if (EcSlaveCfgSettings.SettingsChanged(slave.SettingsData.Settings, EcSlaveCfgSettings.CreateSettings(eniSlave)))
            {
                eniSlave.SettingsData.Write(slave.EniSlave.SettingsData.Settings);
                eniSlave.Device.VerifyUpdateDependencies(false);
            }
            if (slave.Gateways.Gateways.Count > 0)
            {
                foreach (EcGateway gateway in slave.Gateways.Gateways)
                {
                    gateway.ConfigureEsiSlave(eniSlave);
                }
            }
            // Apply dc data
            if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EDc) && EcSlaveCfgDc.SettingsChanged(slave.DcData.Settings, EcSlaveCfgDc.CreateSettings(eniSlave)))
            {
                eniSlave.DcData.Write(slave.EniSlave.DcData.Settings);
                eniSlave.Device.VerifyUpdateDependencies(false);
            }
            EcSlaveCfgPdo.Modifier pdoModifier = new EcSlaveCfgPdo.Modifier(eniSlave);
            bool pdosAddedFromFile;
            // Apply pdo data
            // Items are not precreated PDOs need to be reloaded
            if (EcEniEngine.EcListHelper.Update(pdoModifier,
                                                new EcSlaveCfgPdo.ItemListPdo(
                                                    slave.PdosData.Pdos),
                                                new EcEniSlavePdo.ItemListPdo(eniSlave.PdosData.Pdos),
                                                out pdosAddedFromFile))
            {
                eniSlave.Device.VerifyUpdateDependencies(false);
                if (pdosAddedFromFile)
                {
                    // Then restore pdo settings given from project
                    EcEniEngine.EcListHelper.Update(pdoModifier,
                                                   new EcSlaveCfgPdo.ItemListPdo(slave.PdosData.Pdos),
                                                   new EcEniSlavePdo.ItemListPdo(eniSlave.PdosData.Pdos));
                }
            }
            // Runs even when nothing changed, so PDO-dependent data is settled before the CoE,
            // SoE, AoE and EoE steps that follow.
            eniSlave.Device.VerifyUpdateDependencies(false);
            // Apply coe data
            if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe))
            {
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgCoe.Modifier(eniSlave),
                                                new EcSlaveCfgCoe.ItemListInitCmd(slave.CoeData.InitCmds),
                                                new EcEniSlaveCoe.ItemListInitCmd(eniSlave.CoeData.InitCmds));

                if (EcSlaveCfgCoe.SettingsChanged(slave.CoeData.Settings, EcSlaveCfgCoe.CreateSettings(slave, eniSlave)))
                {
                    eniSlave.CoeData.Write(slave.EniSlave.CoeData.Settings);
                }
                eniSlave.Device.VerifyUpdateDependencies(false);
            }
            // Apply soe data
            if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ESoe))
            {
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgSoe.Modifier(eniSlave),
                                                new EcSlaveCfgSoe.ItemListInitCmd(slave.SoeData.InitCmds),
                                                new EcEniSlaveSoe.ItemListInitCmd(eniSlave.SoeData.InitCmds));
                eniSlave.Device.VerifyUpdateDependencies(false);
            }
            // Apply aoe data
            if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EAoe))
            {
                if (EcSlaveCfgAoe.SettingsChanged(slave.AoeData.Settings, EcSlaveCfgAoe.CreateSettings(eniSlave)))
                {
                    eniSlave.AoeData.Write(slave.EniSlave.AoeData.Settings);
                }
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgAoe.Modifier(eniSlave),
                                                new EcSlaveCfgAoe.ItemListInitCmd(slave.AoeData.InitCmds),
                                                new EcEniSlaveAoe.ItemListInitCmd(eniSlave.AoeData.InitCmds));
                eniSlave.Device.VerifyUpdateDependencies(false);
            }
            // Apply eoe data
            if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EEoe))
            {
                if (EcSlaveCfgEoe.SettingsChanged(slave.EoeData.Settings, EcSlaveCfgEoe.CreateSettings(slave, eniSlave)))
                {
                    eniSlave.EoeData.Write(slave.EniSlave.EoeData.Settings);
                    eniSlave.Device.VerifyUpdateDependencies(false);
                }
            }
            // Apply variables
            EcEniEngine.EcListHelper.Update(new EcSlaveCfgVariables.Modifier(slave, eniSlave),
                                            new EcSlaveCfgVariables.ItemListVariable(slave.VariablesData.ConfigVariables),
                                            new EcEniSlaveVariables.ItemListVariable(eniSlave.VariablesData.Variables));
            EcEniEngine.EcListHelper.Update(new EcSlaveCfgVariables.ModifierAliasList(eniSlave),
                                            new EcSlaveCfgVariables.ItemListAliasVariable(slave.VariablesData.ConfigAliasList),
                                            new EcEniSlaveVariables.ItemListAliasVariable(eniSlave.VariablesData.AliasList));
        }

        internal void MarkSlaveDirty(EcSlave slave)
        {
            // Marks only the state; rebuilding is deferred until a getter calls AutoRebuild or
            // Rebuild is called.
            GetInfo(slave).SetIsStale(true);
            IsDirty = true;
        }

        internal void ClearCaches()
        {
            if (eniSlaveToSlave != null)
                eniSlaveToSlave.Clear();
            if (slaveToInfo != null)
                slaveToInfo.Clear();
            // Clears the cached list in place rather than nulling it, so GetEniSlavesInBusOrder
            // returns it empty until the next Rebuild.
            if (enisInBusOrder != null)
                enisInBusOrder.Clear();
        }

        /// <summary>
        /// Checks if the given slave is the reference clock.
        /// </summary>
        /// <param name="slave">Slave.</param>
        /// <returns><c>true</c> if given slave is reference clock, <c>false</c> otherwise.</returns>
        private bool IsReferenceClock(EcSlave slave)
        {
            // Callers must first check that ReferenceClock is not null.
            return slave.Address == eniDevice.SettingsData2.Settings.ReferenceClock.Address;
        }

        private void TraceEnisInBusOrder()
        {
            enisInBusOrder = eniDevice.SlavesInBusOrder.ToList();
        }

        private void TraceRebuild()
        {
            Rebuild();
        }

        /// <summary>
        /// Per-slave build cache: the last built ENI slave and whether the model changed since it
        /// was built.
        /// </summary>
        private class SlaveState
        {
            private bool isStale;
            private EcEniSlave eniSlave;

            public bool GetIsStale()
            {
                return isStale;
            }

            public void SetIsStale(bool value)
            {
                isStale = value;
            }

            public EcEniSlave GetEniSlave()
            {
                return eniSlave;
            }

            public void SetEniSlave(EcEniSlave value)
            {
                eniSlave = value;
            }
        }
    }
}
