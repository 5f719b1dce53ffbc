/*
 * Loads an ENI/ENIX file into the device's engine-side model and then rebuilds the live EtherCAT
 * device configuration from that model. ImportEni3 loads the file into device.EniFile.Device.
 * ApplyEniDevice then runs BuildDevice with notifications and process-image updates cached and
 * errors hidden. BuildDevice works in stages: create slaves, create groups, build the topology
 * tree with hot-connect handling, apply per-slave settings through ApplySlaveSettings, and import
 * slave-to-slave copy links. After each stage, a progress bar update can abort the build. The
 * dictionary that maps each ENI slave to its newly created slave is the shared state that later
 * stages rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaLor;
using EcEniEngine.Xml.Eni;

namespace EniImport
{
    // Configure an EtherCAT device from an ENI/ENIX file
    internal class EniImporter2
    {
        /// <summary>
        /// Target device: its EniFile receives the parsed file, and its slaves, groups, tree and
        /// copy links are replaced by BuildDevice.
        /// </summary>
        private readonly EcDevice device;

        public EniImporter2(EcDevice device)
        {
            this.device = device;
        }

        /// <summary>Import a configuration from an ENI/ENIX file, override the actual device configuration.</summary>
        /// <param name="fileName">The ENI/ENIX file name.</param>
        /// <param name="format">The file format to use or to expect.</param>
        /// <param name="skipUpdateDependents">If true, skip the dependents update (you will have to do it manually).</param>
        /// <returns>True if successful, else false.</returns>
        public bool ImportEni2(string fileName, EcEniImport.EFormat format, bool skipUpdateDependents = false)
        {
            // Same as ImportEni3 with EFlagNone, so callers without special import needs do not
            // pass flags.
            return ImportEni3(fileName, format, EcEniImport.EFlags.EFlagNone, skipUpdateDependents);
        }

        /// <summary>Import a configuration from an ENI/ENIX file, override the actual device configuration.</summary>
        /// <param name="fileName">The ENI/ENIX file name.</param>
        /// <param name="format">The file format to use or to expect.</param>
        /// <param name="flags">The import flags.</param>
        /// <param name="skipUpdateDependents">If true, skip the dependents update (you will have to do it manually).</param>
        /// <returns>True if successful, else false.</returns>
        public bool ImportEni3(string fileName, EcEniImport.EFormat format, EcEniImport.EFlags flags, bool skipUpdateDependents = false)
        {
            // The importer writes into the device's existing ENI model, which ApplyEniFile reads
            // back afterwards. If loading fails, the method returns false before any slave, group
            // or tree change is made.
            EcEniImport ecEniImport = new EcEniImport(device.EniFile.Device) { Flags = flags };
            if (!ecEniImport.ImportEni(fileName, format))
            {
                return false;
            }
            // ApplyEniDevice sets and resets the same caching mode itself, so caching is already
            // EOff by the time the reset on the following lines runs.
            device.SetCaching(EcDevice.ECaching.ENoNotifications | EcDevice.ECaching.ENoProcessImageUpdate);
            bool result = ApplyEniFile(device.EniFile);
            device.SetCaching(EcDevice.ECaching.EOff);
            if (!result)
            {
                return false;
            }
            // With skipUpdateDependents the caller must run UpdateDependencies itself. BuildDevice
            // has already called UpdateDependencies(false), and only this path adds the call with
            // true.
            if (skipUpdateDependents)
            {
                return true;
            }
            device.UpdateDependencies(true);
            return true;
        }

        private bool ApplyEniFile(EcEniEngine.EcEniFile eniFile)
        {
            return ApplyEniDevice(eniFile.Device);
        }

        private bool ApplyEniDevice(EcEniEngine.EcEniDevice eniDevice)
        {
            // The caller's HideErrors value is saved so it can be put back after the build,
            // whether BuildDevice returns true or false.
            bool hideErrors = device.AppInstance.HideErrors;
            device.AppInstance.HideErrors = true;
            device.SetCaching(EcDevice.ECaching.ENoNotifications | EcDevice.ECaching.ENoProcessImageUpdate);
            bool result = BuildDevice(device, eniDevice);
            device.SetCaching(EcDevice.ECaching.EOff);
            device.AppInstance.HideErrors = hideErrors;
            return result;
        }

        private static bool BuildDevice(EcDevice device, EcEniEngine.EcEniDevice eniDevice)
        {
            // A false from any Update below returns false at once, leaving the device in whatever
            // partial state the earlier stages produced, for example with all old slaves already
            // cleared.
            using (EcEniEngine.EcProgressBar ecProgressBar = EcEniEngine.EcProgressBar.Create(4))
            {
                // Verify all dependencies to detect possible cyclic dependency error (e.g. variable link copy)
                eniDevice.VerifyUpdateDependencies(true);

                // Remove all slaves from tree
                device.ClearAllSlaves();
                // num becomes the highest address of any visible ENI slave, but never less than 1.
                // Example: visible addresses 1001 and 1002 plus an invisible 5000 give num = 1002,
                // so the created slaves get temporary addresses 1003, 1004 and so on.
                uint num = 1u;

                // To avoid conflicts with inherently defined slave addresses auto increment addresses to start above last manual defined address
                foreach (EcEniEngine.EcEniSlave current in eniDevice.Slaves)
                {
                    if (!current.SettingsData.Settings.Invisible && current.Address >= num)
                    {
                        num = current.Address;
                    }
                }

                // Maps each ENI slave object to the slave created for it. The group, tree and
                // settings stages resolve slaves only through this map.
                Dictionary<EcEniEngine.EcEniSlave, EcSlave> dictionary = new Dictionary<EcEniEngine.EcEniSlave, EcSlave>();
                foreach (EcEniEngine.EcEniSlave current2 in eniDevice.Slaves)
                {
                    // Slaves are created by vendor id, product code and revision. If any lookup
                    // yields null, the whole import fails, and the slaves added so far stay in the
                    // device.
                    EcSlave ecSlave = EcSlave.CreateSlave(device, current2.VendorId, current2.ProductCode, current2.RevisionNo);
                    if (ecSlave == null)
                    {
                        return false;
                    }
                    device.AddSlave(ecSlave);
                    // The increment happens before the assignment, so the first slave gets highest
                    // address + 1. The same num is used in the temporary name, and both address
                    // and name are overwritten in the settings stage.
                    ecSlave.Address = (num += 1u);
                    ecSlave.Name = string.Format(Localization.Messages.dH(), EcEniEngine.EcEniEngineDefaults.DefaultSlaveName, num);
                    // PortPhysics is copied from the ENI slave only when the created slave has
                    // none of its own.
                    if (string.IsNullOrEmpty(ecSlave.PortPhysics))
                    {
                        ecSlave.PortPhysics = current2.PortPhysics;
                    }
                    // Dictionary.Add throws ArgumentException if the same ENI slave object appears
                    // twice in the Slaves list.
                    dictionary.Add(current2, ecSlave);
                }
                if (!ecProgressBar.Update())
                {
                    return false;
                }

                // MsuId counter: each group that is created and found again takes the next value.
                // Three such groups get 10, 11 and 12.
                ushort num2 = 10;
                foreach (EcEniEngine.EcEniDeviceGroups.Group current3 in eniDevice.GroupsData.Groups)
                {
                    // The head slave goes first, then the members. ENI slaves with no created
                    // counterpart are left out of the list passed to Create.
                    List<EcEniEngine.EcEniSlave> list = new List<EcEniEngine.EcEniSlave>
                    {
                        current3.HeadSlave
                    };
                    list.AddRange(current3.Slaves);
                    List<EcSlave> list2 = new List<EcSlave>();
                    foreach (EcEniEngine.EcEniSlave current4 in list)
                    {
                        if (dictionary.ContainsKey(current4))
                        {
                            list2.Add(dictionary[current4]);
                        }
                    }
                    // Group properties are set only when Create succeeds and the group can be
                    // found again by the same slave list. Otherwise the group is silently skipped
                    // and no MsuId is used up.
                    if (device.GroupsData.Create(list2, true, false))
                    {
                        EcDeviceCfgGroups.Group groupBySlaves = device.GroupsData.GetGroupBySlaves(list2);
                        if (groupBySlaves != null)
                        {
                            groupBySlaves.MsuId = num2;
                            num2 += 1;
                            groupBySlaves.PinGroup = current3.PinGroup;
                            // Without separate offsets, both input and output take PdiOffset. With
                            // separate offsets, each takes its own nullable value or 0. Example:
                            // separate, in = 256, out = null gives PdiInOffset 256 and
                            // PdiOutOffset 0.
                            groupBySlaves.PdiInOffset = (uint)(!current3.UseSeparateInOutOffset ? current3.PdiOffset : (current3.PdiInOffset ?? 0));
                            groupBySlaves.PdiOutOffset = (uint)(!current3.UseSeparateInOutOffset ? current3.PdiOffset : (current3.PdiOutOffset ?? 0));
                            groupBySlaves.HcIdentificationValue = current3.HcIdentificationValue;
                            // The changed properties only take effect in the device once Update
                            // writes the group back.
                            device.GroupsData.Update(groupBySlaves, true);
                        }
                    }
                }
                if (!ecProgressBar.Update())
                {
                    return false;
                }

                // Records whether the slave attached to the master heads a hot-connect group. With
                // several master entries, the last one decides.
                bool flag = false;
                SeldaLor.EcTree tree = device.Tree;
                // Create tree
                using (List<EcEniEngine.EcEniDevice.EniDeviceTree.Entry>.Enumerator enumerator = EcEniEngine.EcEniDevice.EniDeviceTree.FromEcDevice(eniDevice).SortedEntries.GetEnumerator())
                {
                    // Entries are taken in SortedEntries order. Any entry whose parent or child
                    // slave cannot be resolved is skipped, so that slave stays unconnected in the
                    // tree.
                    while (enumerator.MoveNext())
                    {
                        EcEniEngine.EcEniDevice.EniDeviceTree.Entry entry = enumerator.Current;
                        EcTreeDevice ecTreeDevice = null;
                        // Master entries hang off the device itself, and slave entries hang off
                        // the created slave whose ENI address equals ParentSlave. Hot-connect
                        // entries keep ecTreeDevice null, because their branch does not use it.
                        if (entry.Type == EcEniEngine.EcEniDevice.EniDeviceTree.EntryType.Master)
                        {
                            ecTreeDevice = device;
                        }
                        else if (entry.Type == EcEniEngine.EcEniDevice.EniDeviceTree.EntryType.Slave)
                        {
                            EcEniEngine.EcEniSlave ecEniSlave6 = eniDevice.Slaves.FirstOrDefault((EcEniEngine.EcEniSlave s) =>
                            s.Address == entry.ParentSlave);
                            if (ecEniSlave6 == null) continue;
                            ecTreeDevice = dictionary[ecEniSlave6];
                        }
                        // Lookups compare against ENI addresses, not the temporary ones, and go
                        // through the dictionary to reach the created slave.
                        EcEniEngine.EcEniSlave ecEniSlave7 = eniDevice.Slaves.FirstOrDefault((EcEniEngine.EcEniSlave s) =>
                        s.Address == entry.Slave);
                        if (ecEniSlave7 == null)
                        {
                            continue;
                        }
                        EcSlave ecSlave3 = dictionary[ecEniSlave7];
                        if (entry.Type == EcEniEngine.EcEniDevice.EniDeviceTree.EntryType.HotConnect)
                        {
                            // A hot-connect slave is added as an EHcSlave entry from the device,
                            // with type data holding a fresh group id, uint.MaxValue and the
                            // undefined port.
                            SeldaLor.EcSlave.SlavePort.PortName ecind = SeldaLor.EcSlave.SlavePort.PortName.EPortUndef;
                            uint[] typeData = new uint[]
                            {
                                tree.GenNextGroupId(SeldaLor.EcTree.EntryType.EHcSlave),
                                uint.MaxValue,
                                (uint)ecind
                            };
                            tree.Add(new EcTree.Entry
                            {
                                Dst = device,
                                Src = ecSlave3,
                                Type = SeldaLor.EcTree.EntryType.EHcSlave,
                                TypeDataAsUintArray = typeData
                            });
                        }
                        else
                        {
                            if (entry.Type == EcEniEngine.EcEniDevice.EniDeviceTree.EntryType.Master)
                            {
                                flag = EcEniEngine.EcEniDeviceGroups.IsHeadOfHcGroup(ecEniSlave7);
                            }
                            // An unknown parent port name maps to uint.MaxValue, and the link is
                            // then dropped instead of being added to the tree.
                            uint num3 = SeldaLor.EcTree.PortNameToPort(entry.ParentPort);
                            if (num3 == uint.MaxValue)
                            {
                                continue;
                            }
                            tree.Add(ecTreeDevice, ecSlave3, num3);
                        }
                    }
                }
                // When the master's first slave heads a hot-connect group, the master entry is
                // turned into a hot-connect separator on port B. All hot-connect slave entries are
                // then moved to the end of the tree, behind it.
                if (flag)
                {
                    SeldaLor.EcTree.IEntry treeEntry = tree.Entries.FirstOrDefault((SeldaLor.EcTree.IEntry t) =>
                    t.Type == SeldaLor.EcTree.EntryType.EMaster);
                    if (treeEntry != null)
                    {
                        SeldaLor.EcTree.Entry entry2 = tree.GetEntry(treeEntry);
                        entry2.Type = SeldaLor.EcTree.EntryType.EHcSlave; // Change to HC slave separator
                        entry2.TypeDataAsUintArray = new uint[]
                        {
                            tree.GenNextGroupId(SeldaLor.EcTree.EntryType.EHcSlave),
                            0u,
                            SeldaLor.EcTree.PortNameToPort(SeldaLor.EcSlave.SlavePort.PortName.EPortB) // Port B
                        };
                    }
                    // Make sure all slaves of a HC group are behind the HC separator
                    List<SeldaLor.EcTree.IEntry> list3 = tree.Entries
                    .Where((SeldaLor.EcTree.IEntry t) =>
                    t.Type == SeldaLor.EcTree.EntryType.EHcSlave &&
                    t.Src is SeldaLor.EcSlave)
                    .OrderBy((SeldaLor.EcTree.IEntry t) =>
                    ((SeldaLor.EcSlave)t.Src).Address)
                    .ToList();
                    list3.Insert(0, treeEntry);
                    foreach (SeldaLor.EcTree.IEntry current10 in list3)
                    {
                        // Removing and re-adding each entry in list order puts them at the end of
                        // the tree in exactly that order.
                        tree.Remove(current10);
                        tree.Add(current10);
                    }
                }
                if (!ecProgressBar.Update())
                {
                    return false;
                }

                // Update all user defined settings
                foreach (EcEniEngine.EcEniSlave current11 in eniDevice.Slaves)
                {
                    // Every ENI slave has an entry here, because the creation loop either added
                    // all of them or returned early.
                    EcSlave ecSlave4 = dictionary[current11];
                    if (ecSlave4 != null)
                    {
                        // Real names and addresses replace the temporary ones only now, after
                        // groups and the tree were built with the non-clashing temporary
                        // addresses.
                        ecSlave4.Name = current11.Name;
                        ecSlave4.Address = current11.Address;
                        ApplySlaveSettings(current11, ecSlave4);
                    }
                }
                if (!ecProgressBar.Update())
                {
                    return false;
                }

                // Import S2S copy links
                if (eniDevice.SlaveToSlaveData.CopyLinks.Count > 0)
                {
                    // The device's existing copy links are replaced only when the file has at
                    // least one link. An import without links leaves the old ones in place.
                    device.SlaveToSlaveData.CopyLinks.Clear();
                    using (List<EcEniEngine.EcEniDeviceSlaveToSlave.CopyLink>.Enumerator enumerator2 = eniDevice.SlaveToSlaveData.CopyLinks.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            EcEniEngine.EcEniDeviceSlaveToSlave.CopyLink current12 = enumerator2.Current;
                            // Both link ends must exist as ENI slaves and as device slaves with
                            // that physical address. The device lookup relies on the real
                            // addresses applied in the previous stage.
                            EcEniEngine.EcEniSlave ecEniSlave8 = eniDevice.Slaves.FirstOrDefault((EcEniEngine.EcEniSlave s) => s.Address == current12.Src.PhysAddress);
                            EcEniEngine.EcEniSlave ecEniSlave9 = eniDevice.Slaves.FirstOrDefault((EcEniEngine.EcEniSlave s) => s.Address == current12.Dst.PhysAddress);
                            if (ecEniSlave8 != null && ecEniSlave9 != null)
                            {
                                EcSlave ecSlave5 = device.Slaves.FirstOrDefault((EcSlave s) => s.Address == current12.Src.PhysAddress);
                                EcSlave ecSlave6 = device.Slaves.FirstOrDefault((EcSlave s) => s.Address == current12.Dst.PhysAddress);
                                if (ecSlave5 != null && ecSlave6 != null)
                                {
                                    EcDeviceCfgSlaveToSlave.PdoInfo pdoInfo = null;
                                    EcDeviceCfgSlaveToSlave.PdoInfo pdoInfo2 = null;
                                    // PDO details are passed only when both ends carry them. If
                                    // either end lacks them, both are passed as null.
                                    if (current12.Src.PdoInfo != null && current12.Dst.PdoInfo != null)
                                    {
                                        pdoInfo = new EcDeviceCfgSlaveToSlave.PdoInfo
                                        {
                                            PdoIndex = current12.Src.PdoInfo.PdoIndex,
                                            PdoEntryIndex = current12.Src.PdoInfo.PdoEntryIndex,
                                            PdoEntrySubIndex = current12.Src.PdoInfo.PdoEntrySubIndex,
                                            AliasOffset = current12.Src.PdoInfo.AliasOffset
                                        };
                                        pdoInfo2 = new EcDeviceCfgSlaveToSlave.PdoInfo
                                        {
                                            PdoIndex = current12.Dst.PdoInfo.PdoIndex,
                                            PdoEntryIndex = current12.Dst.PdoInfo.PdoEntryIndex,
                                            PdoEntrySubIndex = current12.Dst.PdoInfo.PdoEntrySubIndex,
                                            AliasOffset = current12.Dst.PdoInfo.AliasOffset
                                        };
                                    }
                                    // The bit offsets, bit size and read-only flag come from the
                                    // ENI link unchanged.
                                    device.SlaveToSlaveData.ApplyLink(ecSlave5, ecSlave6, current12.Src.BitOffset, current12.Dst.BitOffset, pdoInfo, pdoInfo2, current12.BitSize, current12.IsReadOnly, false);
                                }
                            }
                        }
                    }
                }
                if (!ecProgressBar.Update())
                {
                    return false;
                }
            }
            // Runs only after every stage succeeded and the progress bar has been disposed.
            device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Copies one ENI slave's configuration onto a created slave in a fixed order: general
        /// settings, gateways, DC, PDOs, CoE, SoE, AoE, EoE, variables and alias list. Each list is
        /// merged with EcListHelper.Update into the slave's own list, which is then written back
        /// with false. Only the features the ENI slave supports are copied.
        /// </summary>
        public static void ApplySlaveSettings(EcEniEngine.EcEniSlave eniSlave, EcSlave slave)
        {
            EcSlaveCfgSettings.SlaveSettings settings = EcSlaveCfgSettings.CreateSettings(eniSlave);
            slave.SettingsData.Write(settings, false);
            if (slave.Gateways.Gateways.Count > 0)
            {
                foreach (EcGateway current in slave.Gateways.Gateways)
                {
                    current.ImportEniSlave(eniSlave);
                }
            }
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.EDc))
            {
                // If the imported device cycle time differs, it is first copied into the slave's
                // own engine device, written and verified. Only then are the DC settings created
                // from the ENI slave.
                if (eniSlave.Device.SettingsData2.Settings.CycleTimeUs != slave.EniSlave.Device.SettingsData2.Settings.CycleTimeUs)
                {
                    slave.EniSlave.Device.SettingsData2.Settings.CycleTimeUs = eniSlave.Device.SettingsData2.Settings.CycleTimeUs;
                    slave.EniSlave.Device.SettingsData2.Write(slave.EniSlave.Device.SettingsData2.Settings, false);
                    slave.EniSlave.Device.VerifyUpdateDependencies(false);
                }
                EcSlaveCfgDc.DcSettings settings2 = EcSlaveCfgDc.CreateSettings(eniSlave);
                slave.DcData.Write(settings2, false);
            }
            EcSlaveCfgPdo.Modifier listModifier = new EcSlaveCfgPdo.Modifier(slave.EniSlave);
            bool cancelled;
            // When the PDO merge succeeds but reports cancelled, the current PDOs are written and
            // the merge is run once more without a cancel result. The PDOs are written again below
            // in every case.
            if (EcEniEngine.EcListHelper.Update(listModifier, new EcEniEngine.EcEniSlavePdo.ItemListPdo(eniSlave.PdosData.Pdos), new EcSlaveCfgPdo.ItemListPdo(slave.PdosData.Pdos), out cancelled))
            {
                if (cancelled)
                {
                    slave.PdosData.WritePdos(slave.PdosData.Pdos, false);
                    EcEniEngine.EcListHelper.Update(listModifier, new EcEniEngine.EcEniSlavePdo.ItemListPdo(eniSlave.PdosData.Pdos), new EcSlaveCfgPdo.ItemListPdo(slave.PdosData.Pdos));
                }
            }
            slave.PdosData.WritePdos(slave.PdosData.Pdos, false);
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.ECoe))
            {
                // Only CoE init commands that are not marked as generated-only are carried over.
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgCoe.Modifier(slave.EniSlave), new EcEniEngine.EcEniSlaveCoe.ItemListInitCmd(
                    eniSlave.CoeData.InitCmds
                        .Where(m => !eniSlave.CoeData.IsGeneratedOnlyInitCmd(m))
                        .ToList()
                        .AsReadOnly()), new EcSlaveCfgCoe.ItemListInitCmd(slave.CoeData.InitCmds));
                slave.CoeData.WriteInitCmds(slave.CoeData.InitCmds, false);
            }
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.ESoe))
            {
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgSoe.Modifier(slave.EniSlave), new EcEniEngine.EcEniSlaveSoe.ItemListInitCmd(eniSlave.SoeData.InitCmds), new EcSlaveCfgSoe.ItemListInitCmd(slave.SoeData.InitCmds));
                slave.SoeData.WriteInitCmds(slave.SoeData.InitCmds, false);
            }
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.EAoe))
            {
                // AoE settings are copied and written before the AoE init commands are merged.
                EcSlaveCfgAoe.CopyFromEni(eniSlave.AoeData.Settings, slave.AoeData.Settings);
                slave.AoeData.Write(slave.AoeData.Settings, false);
                EcEniEngine.EcListHelper.Update(new EcSlaveCfgAoe.Modifier(slave.EniSlave), new EcEniEngine.EcEniSlaveAoe.ItemListInitCmd(eniSlave.AoeData.InitCmds), new EcSlaveCfgAoe.ItemListInitCmd(slave.AoeData.InitCmds));
                slave.AoeData.WriteInitCmds(slave.AoeData.InitCmds, false);
            }
            if (eniSlave.IsSupported(EcEniEngine.EcEniSlave.EFeature.EEoe))
            {
                EcSlaveCfgEoe.CopySettingsFromEni(slave, eniSlave.EoeData.Settings, slave.EoeData.Settings);
                // The EoE settings were copied straight into slave.EoeData.Settings, and Write is
                // then called with null.
                slave.EoeData.Write(null, false);
            }
            // Config variables are cleared first, so the list is rebuilt from the ENI variables
            // alone. The alias list below is merged without being cleared.
            slave.VariablesData.ConfigVariables.Clear();
            EcEniEngine.EcListHelper.Update(new EcSlaveCfgVariables.Modifier(slave, slave.EniSlave), new EcEniEngine.EcEniSlaveVariables.ItemListVariable(eniSlave.VariablesData.Variables), new EcSlaveCfgVariables.ItemListVariable(slave.VariablesData.ConfigVariables));
            slave.VariablesData.WriteVariables(slave.VariablesData.ConfigVariables, false);
            EcEniEngine.EcListHelper.Update(new EcSlaveCfgVariables.ModifierAliasList(slave.EniSlave), new EcEniEngine.EcEniSlaveVariables.ItemListAliasVariable(eniSlave.VariablesData.AliasList), new EcSlaveCfgVariables.ItemListAliasVariable(slave.VariablesData.ConfigAliasList));
            slave.VariablesData.WriteAliasList(slave.VariablesData.ConfigAliasList, false);
        }
    }
}
