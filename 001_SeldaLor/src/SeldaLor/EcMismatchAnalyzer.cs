using System;
using System.Collections.Generic;
using System.Linq;

using EcEniEngine;
using EtherCatMaster;
using EcResources;

namespace SeldaLor
{
    /// <summary>
    /// Detects mismatch between configuration and bus slaves.
    /// </summary>
    public class EcMismatchAnalyzer
    {
        /// <summary>
        /// Information about mismatch parameters and if a mismatch has been detected.
        /// Holds information about configured slaves and bus slaves to compare parameters and to print them.
        /// </summary>
        public class Item

        {
            private string m_Name;
            /// <summary>
            /// Name of slave.
            /// </summary>
            public string Name
            {
                get { return this.m_Name; }
                set { this.m_Name = value; }
            }
            private string m_CfgSlave;
            /// <summary>
            /// Parent of configured slave.
            /// </summary>
            public string CfgSlave
            {
                get { return this.m_CfgSlave; }
                set { this.m_CfgSlave = value; }
            }
            private string m_CfgSlaveRev;
            /// <summary>
            /// Revision of configured slave.
            /// </summary>
            public string CfgSlaveRev
            {
                get { return this.m_CfgSlaveRev; }
                set { this.m_CfgSlaveRev = value; }
            }
            private string m_CfgSlaveAlias;
            /// <summary>
            /// Alias of configured slave.
            /// </summary>
            public string CfgSlaveAlias
            {
                get { return this.m_CfgSlaveAlias; }
                set { this.m_CfgSlaveAlias = value; }
            }
            private string m_BusSlave;
            /// <summary>
            /// Parent of connected slave.
            /// </summary>
            public string BusSlave
            {
                get { return this.m_BusSlave; }
                set { this.m_BusSlave = value; }
            }
            private string m_BusSlaveRev;
            /// <summary>
            /// Revision of connected slave.
            /// </summary>
            public string BusSlaveRev
            {
                get { return this.m_BusSlaveRev; }
                set { this.m_BusSlaveRev = value; }
            }

            private string m_BusSlaveAlias;
            /// <summary>
            /// Alias of connected slave.
            /// </summary>
            public string BusSlaveAlias
            {
                get { return this.m_BusSlaveAlias; }
                set { this.m_BusSlaveAlias = value; }
            }

            private bool m_Different;
            /// <summary>
            /// Indicates whether param of configured slave is compatible with conneced bus slave.
            /// </summary>
            public bool Different
            {
                get { return this.m_Different; }
                set { this.m_Different = value; }
            }
        }

        #region Table with all types of gateway slaves
        private class SlotEntry
        {
            public string Label;
            public string ModuleName;
        }
        #endregion Table with all types of gateway slaves

        #region Table
        private class SlaveDescriptor
        {
            public string Name2;
            public string Revision;
            public string SlaveType;
            public string Alias;
            public List<SlotEntry> Entries;
        }

        private class SlaveGroup
        {
            public uint Key;
            public readonly List<SlaveDescriptor> Members = new List<SlaveDescriptor>();
        }
        #endregion

        /// <summary>
        /// Create a mismatch info item collection
        /// </summary>
        /// <param name="device">compare bus slaves with configured slaves of this device</param>
        /// <param name="configuration">get gateway information</param>
        /// <returns>collection of a mismatch analysis</returns>
        public static Item[] Create(EcDevice device, EcConfiguration configuration = null)
        {
            return MismatchBuilder.Build(device, configuration);
        }

        /// <summary>
        /// Configured and bus slaves can have the same mandatory param content. Therefore, it is not always enough to only check mandatory params to detect a mismatch.
        /// Additionally, non-mandatory params are defined for each mandatory param value. Thus, every value of a mandatory param has a specific number of non-mandatory params which must be extracted from ENI file and bus scan.
        /// </summary>
        private class MismatchBuilder

        {
            private readonly EcDevice m_Device;
            private readonly EcConfiguration m_Configuration;

            private MismatchBuilder(EcDevice device, EcConfiguration configuration)
            {
                this.m_Device = device;
                this.m_Configuration = configuration;
            }

            public static Item[] Build(EcDevice device, EcConfiguration configuration = null)
            {
                // The return is null when the device argument is rejected, so callers must handle
                // null as well as an empty array.
                if (EcResources.Logger.InternalError.AssertArgument(device != null, Localization.Messages.DeviceArgumentInvalid()))
                {
                    return null;
                }

                MismatchBuilder builder = new MismatchBuilder(device, configuration);

                List<SlaveGroup> cfgClusters = new List<SlaveGroup>();
                List<SlaveGroup> busClusters = new List<SlaveGroup>();

                builder.GetCfgMismatchTableEntryClusters(cfgClusters, busClusters);

                // Build passes empty lists, so GetClusterItems returns null only if the flow above
                // changes.
                var items = builder.GetClusterItems(cfgClusters, busClusters);
                return items != null ? items.ToArray() : null;
            }

            /// <summary>
            /// Clusters contain all slaves with same mandatory param value.
            /// Thegateway slaves contains all non-mandatory params.
            /// Therefore cluster items have to be compared according to same non-mandatory params.
            /// </summary>
            private void GetCfgMismatchTableEntryClusters(List<SlaveGroup> cfgClusters, List<SlaveGroup> busClusters)
            {
                this.GetCfgMismatchTableEntryClusters(this.m_Device, cfgClusters, busClusters);
            }

            private void GetCfgMismatchTableEntryClusters(EcDevice device, List<SlaveGroup> cfgClusters, List<SlaveGroup> busClusters)
            {
                // The bar has three steps, one for each Update call. If Update returns false the
                // bar was cancelled, the method returns early, and the cluster lists stay partly
                // filled.
                using (EcEniEngine.EcProgressBar progressBar = EcEniEngine.EcProgressBar.Create(3))
                {
                    Master.CyclicTimingInfo[] cfgSlaves;
                    Master.ExtendedTimingInfo[] cfgSlaveExtensions;
                    if (device.GetMasterUnit().GetSlaveConfigs(out cfgSlaves, out cfgSlaveExtensions))
                    {
                        if (!progressBar.Update()) return;

                        // Bus rows are derived from the same cfgSlaves array, so both sides hold
                        // one row per slave in the same order, and the bus label is the
                        // empty-value text.
                        Master.ExtendedTimingInfo[] busSlaveExtensions = new Master.ExtendedTimingInfo[cfgSlaves.Length];

                        List<Master.HotConnectGroup> cfgSlaveExtensionsFromBus;
                        for (int i = 0; i < cfgSlaves.Length; i++)
                        {
                            Master.CyclicTimingInfo busSlave = cfgSlaves[i];
                            busSlaveExtensions[i] = new Master.ExtendedTimingInfo()
                            {
                                CurrTicks = busSlave.CurrTicks,
                                MinTicks = busSlave.MinTicks,
                                MaxTicks = busSlave.MaxTicks,
                                AvgTicks = busSlave.AvgTicks,
                                BinCount = busSlave.BinCount,
                                Version = busSlave.Version,
                                Label = Localization.Messages.EmptyValue()
                            };
                        }

                        // When the groups cannot be read, both cluster lists stay empty and Build
                        // returns an empty array.
                        if (device.GetMasterUnit().GetHotConnectGroups(out cfgSlaveExtensionsFromBus))
                        {
                            if (!progressBar.Update()) return;

                            this.FetchCfgMismatchTableEntrysFromCfgOrBus(device, cfgSlaveExtensions, cfgSlaveExtensionsFromBus, cfgClusters, true);
                            if (!progressBar.Update()) return;

                            this.FetchCfgMismatchTableEntrysFromCfgOrBus(device, busSlaveExtensions, cfgSlaveExtensionsFromBus, busClusters, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Gets for all passed slaves every non-mandatory param value.
            /// Sets the category from the group the slave belongs to.
            /// </summary>
            /// <param name="device">current device</param>
            /// <param name="slaves">from ENI file or bus</param>
            /// <param name="fromCfg">true if slaves are taken from ENI file, false if bus</param>
            private void FetchCfgMismatchTableEntrysFromCfgOrBus(EcDevice device, IEnumerable<Master.ExtendedTimingInfo> slaves, List<Master.HotConnectGroup> cfgSlaveExtensionsFromBus, List<SlaveGroup> clusters, bool fromCfg)
            {
                foreach (var slave in slaves)
                {
                    if (EcProgressBar.WasCancelPressed()) return;

                    var row = new SlaveDescriptor()
                    {
                        Name2 = slave.Label,
                        Revision = string.Format(Localization.Messages.RevisionFormat(), slave.MaxTicks),
                        Alias = string.Concat(device.GetMasterUnit().GetSlaveAliasAddress(slave.BinCount, fromCfg)),
                        SlaveType = this.GetSlaveParentInfo(device, slave.BinCount, slave.CurrTicks, slave.MinTicks, slave.MaxTicks)
                    };

                    // The CoE index chooses the source: 0xF030 reads the configured module list
                    // and 0xF050 the detected one. GetNonMandatoryParamValues also keys its
                    // fallback on 0xF050.
                    row.Entries = this.GetGatewaySlaves(device, slave.BinCount, fromCfg ? (ushort)0xF030/*cfg*/ : (ushort)0xF050/*bus*/);

                    SlaveDescriptor item = row;
                    uint slaveCategory = 0;
                    // The category is the Start of the first group whose End equals the slave
                    // address. When no group matches, the slave falls into category 0.
                    foreach (var group in cfgSlaveExtensionsFromBus)
                    {
                        if (group.End == slave.BinCount)
                        {
                            slaveCategory = group.Start;
                            break;
                        }
                    }

                    //sorts the rows in clusters by slave category value
                    SlaveGroup cluster = clusters.FirstOrDefault(c => c.Key == slaveCategory);
                    if (cluster == null)
                    {
                        cluster = new SlaveGroup()
                        {
                            Key = slaveCategory
                        };
                        clusters.Add(cluster);
                    }
                    cluster.Members.Add(item); //insert item (SlaveDescriptor) in corresponding cluster
                }
                // A list that would otherwise be empty gets one empty cluster with key 0, so the
                // pairing loops still have something to iterate.
                if (clusters.Count == 0)
                {
                    clusters.Add(new SlaveGroup());
                }
            }

            #region Helper
            /// <summary>
            /// Collects the information about the parent slave of the bus slaves and compares it with the configured  slaves information.
            /// </summary>
            /// <param name="device">the current device</param>
            /// <param name="slaveAddress">address of the salve</param>
            /// <param name="vendorId">vendor Id of the slave</param>
            /// <param name="productCode">product Code of the slave</param>
            /// <param name="revisionNo">revision no of the slave</param>
            private string GetSlaveParentInfo(EcDevice device, ushort slaveAddress, uint vendorId, uint productCode, uint revisionNo)
            {
                string slaveParentTypeStr = device.AppInstance.EsiManager.GetSlaveType(vendorId, productCode, revisionNo);
                // When the ESI lookup gives no type, the vendor and product are shown instead.
                // Since type strings are compared for Different, two unknown slaves with equal ids
                // still match.
                return slaveParentTypeStr != null ? 
                    string.Format(Localization.Messages.SlaveTypeAddressFormat(), slaveParentTypeStr, slaveAddress) : 
                    string.Format(Localization.Messages.VendorProductFormat(), vendorId, productCode);
            }
            #endregion

            /// <summary>
            /// Get particular gateway cfg slave with all params from all gateway slaves.
            /// To get values from bus slave specify index 0xF050. 
            /// From slave description use 0xF030
            /// </summary>
            private List<SlotEntry> GetGatewaySlaves(EcDevice device, ushort slaveAddress, ushort index)
            {
                List<SlotEntry> entries = new List<SlotEntry>();
                // Every precondition failure returns an empty list rather than null, so callers
                // can read Count without a check.
                if (device.GetMasterUnit() == null)
                {
                    return entries;
                }

                EcSlave slave = device.Slaves.FirstOrDefault(s => s.Address == slaveAddress);
                if (slave == null)
                {
                    return entries;
                }

                if (!slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe))
                {
                    return entries;
                }

                // The slot objects are only read while the master is not started.
                if (device.GetMasterUnit().GetIsBusMismatch())
                {
                    return entries;
                }

                // The master is raised to Init and the slave to PreOp before the CoE read. A
                // failed state change gives no slot rows, and no error is reported.
                if (device.GetMasterUnit().GetRequestedState() < EcEtherCatState.EInit && !device.GetMasterUnit().RequestState(EcEtherCatState.EInit))
                {
                    return entries;
                }

                if (device.GetMasterUnit().GetSlaveState(slaveAddress) < EcEtherCatState.EPreop && !device.GetMasterUnit().SetSlaveState(slaveAddress, EcEtherCatState.EPreop))
                {
                    return entries;
                }

                EcGatewayMdp gateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;

                if (gateway == null)
                {
                    return entries;
                }

                string slotName = Localization.Messages.DefaultSlotName();
                // The first slot's name, when present, labels every row, and the row number comes
                // from the position. Position 0 gives "1" with that name.
                if (gateway.Slots.Count >= 1 && !string.IsNullOrEmpty(gateway.Slots[0].Name))
                {
                    slotName = gateway.Slots[0].Name;
                }
               
                //read all module ident values of the non mandatory params. Value 0 means not found
                List<uint> nonMandatoryParamValues = this.GetNonMandatoryParamValues(device, slave, device.GetSlaveId(slave), device.HasCoeObjectOfSlaveCompleteAccess(slave, index), index);

                if (nonMandatoryParamValues == null)
                {
                    return entries;
                }

                for (int i = 0; i < nonMandatoryParamValues.Count; i++)
                {
                    SlotEntry entry = new SlotEntry()
                    {
                        Label = string.Format(Localization.Messages.SlotLabelFormat(), i + 1, slotName),
                        ModuleName = nonMandatoryParamValues[i].ToString()
                    };
                    // A value of 0 marks a padded or missing slot and shows as not applicable. A
                    // non-zero ident with no module entry keeps its number as the name.
                    if (nonMandatoryParamValues[i] > 0)
                    {
                        EcGatewayMdp.ModuleEntry moduleEntry = gateway.FindModuleEntry(nonMandatoryParamValues[i]);
                        if (moduleEntry != null)
                        {
                            entry.ModuleName = moduleEntry.Name;
                        }
                    }
                    else
                    {
                        entry.ModuleName = Localization.Messages.NotApplicable();
                    }
                    entries.Add(entry);
                }
                return entries;
            }

            /// <summary>
            /// Finds the MDP gateway of the matching slave in the configuration.
            /// </summary>
            /// <param name="device">the current config</param>
            /// <param name="slave">the current slave</param>
            private EcGatewayMdp GetGateway(EcDevice device, EcSlave slave)
            {
                // Without a configuration the configuration side cannot fall back to ENI slot data
                // and keeps the all-zero list.
                if (this.m_Configuration == null)
                {
                    return null;
                }

                foreach (var dev in this.m_Configuration.Devices)
                {
                    if (dev.Name.Equals(device.Name))
                    {
                        foreach (var sl in dev.Slaves)
                        {                                                       
                            // A slave matches only on both display name and address. Entries that
                            // are null are skipped.
                            if (sl != null && sl.DisplayName.Equals(slave.DisplayName) && sl.Address == slave.Address)
                            {
                                return sl.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                            }
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Get info about detected non-mandatory params. All ordinal numbers from 1 to highNo of param which are not found are completed by 0.
            /// </summary>
            /// <param name="device">used device</param>
            /// <param name="slave">the slave to read</param>
            /// <param name="slaveId">id of the slave</param>
            /// <param name="completeAccess">whether the object is read with complete access</param>
            /// <param name="index">index of coe object which contains info about non-mandatory params</param>
            /// <returns>collection of values of non-mandatory params</returns>
            private List<uint> GetNonMandatoryParamValues(EcDevice device, EcSlave slave, uint slaveId, bool completeAccess, ushort index)
            {
                // ReadPdoMapping may return null; an empty map then yields an empty list rather
                // than null, so callers can always iterate.
                Dictionary<uint/*ordinalNo*/, uint/*value*/> ordNoValuesMap = slave.Device.GetMasterUnit().ReadPdoMapping(slaveId, completeAccess, index, slave.Address) ?? new Dictionary<uint, uint>();

                List<KeyValuePair<uint, uint>> nonMandatoryParams = ordNoValuesMap.Where(et => et.Value != 0).ToList();

                // Only ordinals with a non-zero value set the length. Example: keys {1:5, 2:0,
                // 4:7} give highOrdNo 4, so key 2 stays in the range even though its value is 0.
                uint highOrdNo = (uint)(nonMandatoryParams.Count > 0 ? nonMandatoryParams.Max(et => et.Key) : 0);

                List<uint> nonMandatoryParamValues = new List<uint>();
                // Ordinals are 1-based and contiguous in the result: position i holds ordinal i+1,
                // and gaps are filled with 0. With keys {1:5, 4:7} the result is [5, 0, 0, 7].
                for (uint i = 0; i < highOrdNo; ++i)
                {
                    if (ordNoValuesMap.ContainsKey(i + 1))
                    {
                        nonMandatoryParamValues.Add(ordNoValuesMap[i + 1]);
                    }
                    else
                    {
                        nonMandatoryParamValues.Add(0);
                    }
                }

                // Bus reads (0xF050) are returned as read, even when every value is 0; only the
                // configuration side falls back to the gateway slots below.
                if (index == 0xF050)
                {
                    return nonMandatoryParamValues;
                }

                // A configuration read with at least one non-zero module ident is used directly,
                // and the ENI gateway is not consulted.
                if (nonMandatoryParamValues.Any(v => v != 0))
                {
                    return nonMandatoryParamValues;
                }

                //get all gateway slots which contain modules
                EcGatewayMdp ownerGateway = this.GetGateway(device, slave);

                if (ownerGateway == null)
                {                  
                    return nonMandatoryParamValues;
                }
                                
                //get all slots that contain modules 
                List<EcGatewayMdp.Slot> gwSlots = ownerGateway.Slots.Where(s => s.IsModuleAssigned).ToList();

                //for example last slot - higest slot nr in the list
                uint highestSlotNo = (uint) (gwSlots.Count > 0 ? gwSlots.Max(s => s.Nr) : 0);

                List<uint> orderedSlotModuleIdents = new List<uint>();

                // Empty slots add 0 so list positions stay aligned with slot positions, matching
                // the gap-filled bus list index for index. The loop stops after the highest
                // numbered assigned slot, so trailing empty slots are dropped.
                foreach (var slot in ownerGateway.Slots)
                {
                    if (slot.ModuleEntry == null)
                    {
                        orderedSlotModuleIdents.Add(0); //add unmatching item to ensure same length of data.
                    }
                    else
                    {
                        orderedSlotModuleIdents.Add(slot.ModuleEntry.ModuleIdent);
                        if (slot.Nr == highestSlotNo) break;
                    }
                   
                }
                return orderedSlotModuleIdents;
            }

            /// <summary>
            /// Creates collection of all params of corresponding cfg and bus slaves which must be compared. 
            /// </summary>
            private List<Item> GetClusterItems(List<SlaveGroup> cfgClusters, IEnumerable<SlaveGroup> busClusters)
            {
                List<Item> items = new List<Item>();

                foreach (SlaveGroup busCluster in busClusters)            
                {
                    foreach (SlaveGroup cfgCluster in cfgClusters)
                    {
                        if (busCluster.Key == cfgCluster.Key)
                        {
                            // Members are paired by position inside a cluster, not by address or
                            // name, so the order in which slaves were added decides which pairs
                            // are compared. The shorter side is padded with placeholder values.
                            for (int i = 0; i < Math.Max(busCluster.Members.Count, cfgCluster.Members.Count); i++)
                            {
                                string name = Localization.Messages.NotPresent();

                                string cfgParentSlave = Localization.Messages.EmptyValue();
                                string cfgSlaveRev = Localization.Messages.EmptyValue(), cfgSlaveAlias = Localization.Messages.EmptyValue();
                                string busParentSlave = Localization.Messages.EmptyValue();
                                string busSlaveRev = Localization.Messages.EmptyValue(), busSlaveAlias = Localization.Messages.EmptyValue();
                                SlaveDescriptor cfgTable = null;
                                SlaveDescriptor busTable = null;

                                // A row is marked different unless both sides exist and their
                                // slave type strings match; revision and alias are shown but never
                                // compared.
                                bool different = true;

                                if (cfgCluster.Members.Count > i) //in cfgTable
                                {
                                    name = cfgCluster.Members[i].Name2;
                                    cfgSlaveRev = cfgCluster.Members[i].Revision;
                                    cfgSlaveAlias = cfgCluster.Members[i].Alias;
                                    cfgParentSlave = cfgCluster.Members[i].SlaveType;
                                    cfgTable = cfgCluster.Members[i];
                                }

                                if (busCluster.Members.Count > i) //in busTable
                                {
                                    busParentSlave = busCluster.Members[i].SlaveType;
                                    busSlaveRev = busCluster.Members[i].Revision;
                                    busSlaveAlias = busCluster.Members[i].Alias;
                                    busTable = busCluster.Members[i];

                                    // SlaveType always holds a formatted string from
                                    // GetSlaveParentInfo, so Equals is not called on null here.
                                    if (cfgCluster.Members.Count > i && busCluster.Members[i].SlaveType.Equals(cfgCluster.Members[i].SlaveType))
                                    {
                                        different = false;
                                    }
                                }

                                items.Add(new Item()
                                    {
                                        Name = name,
                                        CfgSlave = cfgParentSlave,
                                        CfgSlaveRev = cfgSlaveRev,
                                        CfgSlaveAlias = cfgSlaveAlias,
                                        BusSlave = busParentSlave,
                                        BusSlaveRev = busSlaveRev,
                                        BusSlaveAlias = busSlaveAlias,
                                        Different = different
                                    });

                                // Slot rows are only added for matching pairs, so cfgTable and
                                // busTable are both non-null when AddGatewaySlotItems runs.
                                if (!different)
                                {
                                    //add rows of the non mandatory param values
                                    AddGatewaySlotItems(items, cfgTable, busTable);                          
                                }
                            }
                            // Each bus cluster is joined with the first configuration cluster that
                            // has the same key. A bus cluster with no matching key adds no rows,
                            // and configuration clusters whose key is absent on the bus are never
                            // shown.
                            break;
                        }
                    }
                }

                return items;
            }

            /// <summary>
            /// The ordinal rows are printed according to their ordinal numbers in the slots of the gateway
            /// </summary>
            private void AddGatewaySlotItems(List<Item> items, SlaveDescriptor cfgTable, SlaveDescriptor busTable)
            {
                // Entries is assigned for every descriptor in
                // FetchCfgMismatchTableEntrysFromCfgOrBus, and GetGatewaySlaves always returns a
                // list, so Count is safe here.
                for (int count = 0; count < Math.Max(busTable.Entries.Count, cfgTable.Entries.Count); count++)
                {
                    string name = Localization.Messages.NotPresent();

                    string cfgParentSlave = Localization.Messages.NotPresent();

                    string busParentSlave = Localization.Messages.NotPresent();

                    bool different = true;

                    if (cfgTable.Entries.Count > count) //in cfgTable
                    {
                        name = cfgTable.Entries[count].Label;

                        cfgParentSlave = cfgTable.Entries[count].ModuleName;
                    }

                    // The label is taken from the bus side only when configuration has no entry at
                    // this position, so a slot missing from configuration is still named.
                    if (name.Equals(Localization.Messages.NotPresent()) && busTable.Entries.Count > count)
                    {
                        name = busTable.Entries[count].Label;
                    } //in busTable but not in cfgTable

                    if (busTable.Entries.Count > count) //in busTable
                    {
                        busParentSlave = busTable.Entries[count].ModuleName;

                        // Slot rows compare module names as display strings, so an ident with no
                        // module entry in the gateway is compared by its numeric text.
                        if (cfgTable.Entries.Count > count && busTable.Entries[count].ModuleName.Equals(cfgTable.Entries[count].ModuleName))
                        {
                            different = false;
                        }
                    }

                    items.Add(new Item()
                        {
                            Name = name,
                            CfgSlave = cfgParentSlave,
                            CfgSlaveRev = Localization.Messages.NotApplicable(),
                            BusSlave = busParentSlave,
                            BusSlaveRev = Localization.Messages.NotApplicable(),
                            Different = different
                        });
                }
            }
        }
    }
}
