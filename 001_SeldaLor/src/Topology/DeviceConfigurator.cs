/*
 * Rebuilds an EcDevice's slaves and topology from an ENI file. ApplyConfiguration loads the file
 * into the slave repository's config handle. ImportTopology then runs with notifications and
 * process-image updates cached and the project file suspended. It clears the device and rebuilds
 * it in phases: slaves, groups, tree links, per-slave settings, then slave-to-slave copy links. A
 * false result from slave creation or from any progress step stops the import and returns false.
 * CopySlaveSettings copies one ENI slave's configuration into a created slave and can also be
 * called on its own.
 */
namespace Topology
{
    using System.Collections.Generic;
    using System.Linq;
    using App.Engine;
    using App.Outline;
    using SeldaLor.UpgradeV30.SeldaLor;
    using EcEniEngine = EcEniEngine;
    using EcSlaveCfgSettings = SeldaLor.EcSlaveCfgSettings;

    internal class DeviceConfigurator
    {
        private readonly EcDevice device;

        public DeviceConfigurator(EcDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Returns false if the ENI file does not load or the import fails, and caching is reset to
        /// EOff in either case. With skipUpdate true the final UpdateDependencies(true) is not run,
        /// though ImportTopology has already called UpdateDependencies(false) on success.
        /// </summary>
        public bool ApplyConfiguration(string fileName, bool skipUpdate = false)
        {
            if (!this.device.GetSlaveRepository().GetConfigHandle().LoadEni(fileName))
            {
                return false;
            }
            // This caching mode is still set when ImportTopology makes its closing
            // UpdateDependencies(false) call.
            this.device.SetCaching(EcDevice.ECaching.ENoNotifications | EcDevice.ECaching.ENoProcessImageUpdate);
            bool result = this.ApplyFromSession(this.device.GetSlaveRepository());
            this.device.SetCaching(EcDevice.ECaching.EOff);
            if (!result)
            {
                return false;
            }
            if (skipUpdate)
            {
                return true;
            }
            this.device.UpdateDependencies(true);
            return true;
        }

        private bool ApplyFromSession(CoreSession session)
        {
            return this.ApplyFromHandle(session.GetConfigHandle());
        }

        private bool ApplyFromHandle(ConfigHandle handle)
        {
            // The previous suspended flag is saved and restored, so a project file that was
            // already suspended stays suspended afterwards.
            bool previous = this.device.GetProjectFile().IsSuspended();
            this.device.GetProjectFile().SetSuspended(true);
            this.device.SetCaching(EcDevice.ECaching.ENoNotifications | EcDevice.ECaching.ENoProcessImageUpdate);
            bool result = DeviceConfigurator.ImportTopology(this.device, handle);
            this.device.SetCaching(EcDevice.ECaching.EOff);
            this.device.GetProjectFile().SetSuspended(previous);
            return result;
        }

        /// <summary>
        /// The slaves are cleared up front, so a false return from any phase leaves the device
        /// holding whatever was built until then.
        /// </summary>
        private static bool ImportTopology(EcDevice device, ConfigHandle handle)
        {
            using (ProfileScope progress = ProfileScope.Begin(4))
            {
                handle.SetDirty(true);
                device.ClearAllSlaves();
                // Temporary addresses start above the highest ENI address. For ENI addresses 1001
                // and 1002, this loop leaves nextAddress at 1002, and the created slaves get 1003
                // and 1004, so none clashes with an ENI address while the tree is built. With no
                // ENI slaves it stays 1.
                uint nextAddress = 1;
                foreach (EcEniEngine.EcEniSlave eniSlave in handle.GetSlaves())
                {
                    if (eniSlave.Address >= nextAddress)
                    {
                        nextAddress = eniSlave.Address;
                    }
                }
                Dictionary<EcEniEngine.EcEniSlave, EcSlave> slaveMap = new Dictionary<EcEniEngine.EcEniSlave, EcSlave>();
                foreach (EcEniEngine.EcEniSlave eniSlave in handle.GetSlaves())
                {
                    EcSlave slave = EcSlave.CreateSlave(device, eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo);
                    if (slave == null)
                    {
                        // The device was already cleared, so the slaves created before this point
                        // remain on it.
                        return false;
                    }
                    slave.Address = ++nextAddress;
                    // The name is built from the temporary address and is replaced by the ENI name
                    // in a later phase.
                    slave.Name = string.Format(Localization.Messages.uy(), nextAddress);
                    device.AddSlave2(slave);
                    // Keys are the ENI slave objects themselves, and Dictionary.Add throws if
                    // GetSlaves yields the same object twice. Later phases index this map with ENI
                    // slaves taken from GetSlaves again.
                    slaveMap.Add(eniSlave, slave);
                }
                // Each Next call closes one phase, and a false result abandons the import at that
                // point.
                if (!progress.Next())
                {
                    return false;
                }
                // MsuId values are handed out from 10 upward, one for each group that is both
                // created and found again: the first such group gets 10, the second 11.
                ushort msuId = 10;
                foreach (ConfigHandle.EniGroup group in handle.GetGroups())
                {
                    // The first entry in the list is the group's head, followed by the
                    // group's members. Members that have no created slave are dropped.
                    List<EcEniEngine.EcEniSlave> eniMembers = new List<EcEniEngine.EcEniSlave> { group.Head };
                    eniMembers.AddRange(group.Members);
                    List<EcSlave> members = new List<EcSlave>();
                    foreach (EcEniEngine.EcEniSlave member in eniMembers)
                    {
                        if (slaveMap.ContainsKey(member))
                        {
                            members.Add(slaveMap[member]);
                        }
                    }
                    if (device.GroupsData.Create(members, true))
                    {
                        EcDeviceCfgGroups.Group cfgGroup = device.GroupsData.GetGroupBySlaves(members);
                        if (cfgGroup != null)
                        {
                            cfgGroup.MsuId = msuId++;

                            cfgGroup.PinGroup = group.PinGroup;
                            // When group.HasPdiOffsets is false both offsets take PdiOffset.
                            // Otherwise each uses its own value, and a missing value becomes 0.
                            cfgGroup.PdiInOffset = (!group.HasPdiOffsets ? group.PdiOffset : group.PdiInOffset ?? 0);
                            cfgGroup.PdiOutOffset = (!group.HasPdiOffsets ? group.PdiOffset : group.PdiOutOffset ?? 0);
                            cfgGroup.HcIdentificationValue = group.HcIdent;
                            device.GroupsData.Update(cfgGroup, true);
                        }
                    }
                }
                if (!progress.Next())
                {
                    return false;
                }
                // Each B link overwrites hasHcHead, so the child of the last B link decides
                // whether the master entry is converted below.
                bool hasHcHead = false;
                EcTree tree = device.Tree;
                // Links name slaves by ENI address, so they are resolved through
                // handle.GetSlaves() and slaveMap. The device's slaves still carry temporary
                // addresses at this point and cannot be matched by address.
                foreach (ConfigHandle.TopologyLinkList.TopologyLink link in ConfigHandle.TopologyLinkList.Create(handle).GetLinks())
                {
                    EcTreeDevice parentDevice = null;
                    // For a B link the parent is the device itself. For an a link the parent is
                    // the first ENI slave at the parent address, and the link is skipped when
                    // there is none.
                    if (link.GetKind() == ConfigHandle.TopologyLinkList.LinkKind.B)
                    {
                        parentDevice = device;
                    }
                    else if (link.GetKind() == ConfigHandle.TopologyLinkList.LinkKind.a)
                    {
                        EcEniEngine.EcEniSlave parentEni = handle.GetSlaves().FirstOrDefault((EcEniEngine.EcEniSlave e) => e.Address == link.GetParentAddress());
                        if (parentEni == null)
                        {
                            continue;
                        }
                        parentDevice = slaveMap[parentEni];
                    }
                    // A link whose address matches no ENI slave adds nothing.
                    EcEniEngine.EcEniSlave childEni = handle.GetSlaves().FirstOrDefault((EcEniEngine.EcEniSlave e) => e.Address == link.GetAddress());
                    if (childEni != null)
                    {
                        EcSlave childSlave = slaveMap[childEni];
                        if (link.GetKind() == ConfigHandle.TopologyLinkList.LinkKind.b)
                        {
                            // For a b link, an EHcSlave entry is added from the child to the
                            // device. Its type data is a freshly generated group id, uint.MaxValue
                            // and the undefined port.
                            EcSlave.SlavePort.PortName portName = EcSlave.SlavePort.PortName.EPortUndef;
                            uint[] typeData = new[]
                            {
                                tree.GenNextGroupId(EcTree.EntryType.EHcSlave),
                                uint.MaxValue, (uint) portName
                            };
                            tree.Add(new EcTree.Entry
                            {
                                Dst = device,
                                Src = childSlave,
                                Type = EcTree.EntryType.EHcSlave,
                                TypeDataAsUintArray = typeData
                            });
                        }
                        else
                        {
                            if (link.GetKind() == ConfigHandle.TopologyLinkList.LinkKind.B)
                            {
                                hasHcHead = childEni.IsHeadOfHcGroup();
                            }
                            uint port = EcTree.PortNameToPort(link.GetParentPort());
                            // A parent port that maps to uint.MaxValue adds no tree entry.
                            if (port != uint.MaxValue)
                            {
                                tree.Add(parentDevice, childSlave, port);
                            }
                        }
                    }
                }
                if (hasHcHead)
                {
                    // The first EMaster entry, if any, becomes an EHcSlave entry. Its type data is
                    // a new group id, 0 and port B.
                    EcTree.Entry masterEntry = tree.Entries.FirstOrDefault((EcTree.Entry e) => e.Type == EcTree.EntryType.EMaster);
                    if (masterEntry != null)
                    {
                        masterEntry.Type = EcTree.EntryType.EHcSlave;
                        masterEntry.TypeDataAsUintArray = new[]
                        {
                            tree.GenNextGroupId(EcTree.EntryType.EHcSlave), 0u,
                            EcTree.PortNameToPort(EcSlave.SlavePort.PortName.EPortB)
                        };
                    }
                    // Sorting by address here follows GetSlaves order, because the temporary
                    // addresses rose by one per slave in that order. For example, the slave at
                    // 1004 sorts after the one at 1003.
                    List<EcTree.Entry> hcEntries = tree.Entries.Where((EcTree.Entry e) =>
                        e.Type == EcTree.EntryType.EHcSlave && e.Src is EcSlave)
                        .OrderBy(e => (e.Src as EcSlave).Address).ToList();
                    // The master entry, if any, goes first.
                    if (masterEntry != null)
                    {
                        hcEntries.Insert(0, masterEntry);
                    }
                    // Removing and re-adding moves each entry to the end of Entries, so they
                    // finish last and in this order, with the master entry first.
                    foreach (EcTree.Entry entry in hcEntries)
                    {
                        tree.Entries.Remove(entry);
                        tree.Entries.Add(entry);
                    }
                }
                if (!progress.Next())
                {
                    return false;
                }
                // Real ENI names and addresses replace the temporary ones only now, after groups
                // and tree entries have been built on object references.
                foreach (EcEniEngine.EcEniSlave eniSlave in handle.GetSlaves())
                {
                    EcSlave slave = slaveMap[eniSlave];
                    if (slave != null)
                    {
                        slave.Name = eniSlave.Name;
                        slave.Address = eniSlave.Address;
                        DeviceConfigurator.CopySlaveSettings(eniSlave, slave);
                    }
                }
                if (!progress.Next())
                {
                    return false;
                }
                // This phase must follow the address restore, because device slaves are matched by
                // the ENI address held in Source.Index and Destination.Index. Existing copy links
                // are cleared only when the ENI has at least one such record; otherwise they are
                // kept.
                if (handle.GetTopo().GetOtherPins().Count > 0)
                {
                    device.SlaveToSlaveData.CopyLinks.Clear();
                    foreach (ProcessImageMapper.LinkRecord linkRecord in handle.GetTopo().GetOtherPins())
                    {
                        EcEniEngine.EcEniSlave srcEni = handle.GetSlaves().FirstOrDefault((EcEniEngine.EcEniSlave e) => e.Address == linkRecord.Source.Index);
                        EcEniEngine.EcEniSlave dstEni = handle.GetSlaves().FirstOrDefault((EcEniEngine.EcEniSlave e) => e.Address == linkRecord.Destination.Index);
                        // A record is skipped when its source or destination matches no slave,
                        // either in the ENI or on the device.
                        if (srcEni != null && dstEni != null)
                        {
                            EcSlave srcSlave = device.Slaves.FirstOrDefault((EcSlave e) => e.Address == linkRecord.Source.Index);
                            EcSlave dstSlave = device.Slaves.FirstOrDefault((EcSlave e) => e.Address == linkRecord.Destination.Index);
                            if (srcSlave != null && dstSlave != null)
                            {
                                device.SlaveToSlaveData.ApplyLink(srcSlave, dstSlave, linkRecord.Source.SubIndex, linkRecord.Destination.SubIndex, linkRecord.Source.PdoIndex, linkRecord.Destination.PdoIndex, linkRecord.BitLength, linkRecord.IsInput, false);
                            }
                        }
                    }
                }
                if (!progress.Next())
                {
                    return false;
                }
            }
            // This runs after the progress scope is disposed, and only when every phase succeeded.
            device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Copies settings section by section, mostly by merging the ENI list into the slave's list
        /// with EcListHelper.Update and then writing the list back. General settings, PDOs, sync
        /// units, variables and aliases are always copied. DC, MDP, CoE, SoE, AoE and EoE are
        /// copied only when the ENI slave reports that feature.
        /// </summary>
        public static void CopySlaveSettings(EcEniEngine.EcEniSlave eniSlave, EcSlave slave)
        {
            EcSlaveCfgSettings.SlaveSettings settings = EcSlaveCfgSettings.CreateSettings(eniSlave);
            slave.SettingsData.Write(settings, false);
            // XML slave settings are copied only when the engine default enables them, the ENI
            // slave has an XML source, and the slave's XML values exist and are configured. The
            // merged settings are then applied.
            if (EcEniEngine.EcEniEngineDefaults.EnableXmlSlaveSupport && eniSlave.GetXmlSlaveSource() != null && slave.GetXmlValues() != null &&
                slave.GetXmlValues().IsConfigured())
            {
                EcEniEngine.EcListHelper.CopyStringDictionary(eniSlave.GetXmlSlaveSource().Settings, slave.GetXmlValues().GetSettings());
                slave.GetXmlValues().ApplySettings(slave.GetXmlValues().GetSettings(), false);
            }
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.EDc))
            {
                // When the ENI's master cycle time differs from the one in the slave's own ENI
                // document, that document takes the new value. It is written back and its dirty
                // flag is cleared before the DC settings are built.
                if (eniSlave.GetEniDocument().GetMasterSettings().GetCycleTimeUs() != slave.GetEniSlave().GetEniDocument().GetMasterSettings().GetCycleTimeUs())
                {
                    slave.GetEniSlave().GetEniDocument().GetMasterSettings().SetCycleTime(eniSlave.GetEniDocument().GetMasterSettings().GetCycleTimeUs());
                    slave.GetEniSlave().GetEniDocument().SetMasterSettings(slave.GetEniSlave().GetEniDocument().GetMasterSettings(), false);
                    slave.GetEniSlave().GetEniDocument().SetDirty(false);
                }
                EcSlaveCfgDc.DcSettings2 dcSettings = EcSlaveCfgDc.BuildSettings2(eniSlave);
                slave.DcData.Write2(dcSettings, false);
            }
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.EMdp))
            {
                // The download-slot flag is set and UpdateSettings is called before the
                // slot/module pairs are merged and written.
                slave.MdpData.Settings.DownloadSlotCfg = eniSlave.MdpData.DownloadSlotConfiguration;
                slave.MdpData.UpdateSettings();
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgMdp.SlotModuleListModifier(slave, slave.GetEniSlave()),
                    new EcEniEngine.EcEniSlaveMdp.ItemListSlotModule(eniSlave.MdpData.SlotModulePairs),
                    new EcSlaveCfgMdp.SlotModuleList(slave.MdpData.SlotModulePairs));
                slave.MdpData.WriteSlotModulePairs(slave.MdpData.SlotModulePairs, false);
            }
            EcSlaveCfgPdo.PdoListModifier pdoModifier = new EcSlaveCfgPdo.PdoListModifier(slave, slave.GetEniSlave());
            bool rewritten;
            // Update reports success, and through rewritten whether the list was rewritten. When
            // both are true, the PDOs are written and the merge runs again against the written
            // list. The PDOs are then written once more whatever the outcome.
            if (EcEniEngine.EcListHelper.Update(pdoModifier,
                    new EcEniEngine.EcEniSlavePdo.ItemListPdo(eniSlave.PdosData.Pdos),
                    new EcSlaveCfgPdo.PdoItemList(slave.PdosData.Pdos), out rewritten))
            {
                if (rewritten)
                {
                    slave.PdosData.WritePdos(slave.PdosData.Pdos, false);
                    EcEniEngine.EcListHelper.Update(pdoModifier,
                        new EcEniEngine.EcEniSlavePdo.ItemListPdo(eniSlave.PdosData.Pdos),
                        new EcSlaveCfgPdo.PdoItemList(slave.PdosData.Pdos));
                }
            }
            slave.PdosData.WritePdos(slave.PdosData.Pdos, false);
            // Sync units are merged only after the PDO list has been written.
            EcEniEngine.EcListHelper.Update(new EcSlaveCfgPdo.SyncUnitListModifier(slave, slave.GetEniSlave()),
                new EcEniEngine.EcEniSlavePdo.ItemListSyncUnit(eniSlave.PdosData.SyncUnits),
                new EcSlaveCfgPdo.SyncUnitItemList(slave.PdosData.SyncUnits));
            slave.PdosData.WriteSyncUnits(slave.PdosData.SyncUnits, false);
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.ECoe))
            {
                // Init commands for which IsGeneratedOnlyInitCmd is true are left out of the
                // source list, so they are not merged into the slave.
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgCoe.CoeListModifier(slave, slave.GetEniSlave()),
                    new EcEniEngine.EcEniSlaveCoe.ItemListInitCmd(eniSlave.CoeData.InitCmds
                        .Where(cmd => !eniSlave.CoeData.IsGeneratedOnlyInitCmd(cmd)).ToList().AsReadOnly()),
                    new EcSlaveCfgCoe.InitCmdListWrapper(slave.CoeData.InitCmds));
                slave.CoeData.WriteInitCmds(slave.CoeData.InitCmds, false);
            }
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.ESoe))
            {
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgSoe.ListItemModifier(slave, slave.GetEniSlave()),
                    new EcEniEngine.EcEniSlaveSoe.ItemListInitCmd(eniSlave.SoeData.InitCmds),
                    new EcSlaveCfgSoe.InitCmdList(slave.SoeData.InitCmds));
                slave.SoeData.WriteInitCmds(slave.SoeData.InitCmds, false);
            }
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.EAoe))
            {
                // AoE settings are copied and written before the AoE init commands are merged.
                EcSlaveCfgAoe.CopySettings(eniSlave.AoeData.Settings, slave.AoeData.Settings);
                slave.AoeData.Write(slave.AoeData.Settings, false);
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgAoe.InitCmdListModifier(slave, slave.GetEniSlave()),
                    new EcEniEngine.EcEniSlaveAoe.ItemListInitCmd(eniSlave.AoeData.InitCmds),
                    new EcSlaveCfgAoe.InitCmdList(slave.AoeData.InitCmds));
                slave.AoeData.WriteInitCmds(slave.AoeData.InitCmds, false);
            }
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.EEoe))
            {
                EcSlaveCfgEoe.CopySettingsFromEni(slave, eniSlave.EoeData.Settings, slave.EoeData.Settings);
                slave.EoeData.Write(null, false);
            }
            // Config variables are cleared first, so after the merge they hold only what the ENI
            // lists. The alias list below is merged into without being cleared.
            slave.VariablesData.ConfigVariables.Clear();
            EcEniEngine.EcListHelper.Update(new EcSlaveCfgVariables.VariableListModifier(slave, slave.GetEniSlave()),
                new EcEniEngine.EcEniSlaveVariables.ItemListVariable(eniSlave.VariablesData.Variables),
                new EcSlaveCfgVariables.ConfigVariableItemList(slave.VariablesData.ConfigVariables));
            slave.VariablesData.WriteVariables(slave.VariablesData.ConfigVariables, false);
            EcEniEngine.EcListHelper.Update(new EcSlaveCfgVariables.AliasListModifier(slave, slave.GetEniSlave()),
                new EcEniEngine.EcEniSlaveVariables.ItemListAliasVariable(eniSlave.VariablesData.AliasList),
                new EcSlaveCfgVariables.ConfigAliasItemList(slave.VariablesData.ConfigAliasList));
            slave.VariablesData.WriteAliasList(slave.VariablesData.ConfigAliasList, false);
        }
    }
}
