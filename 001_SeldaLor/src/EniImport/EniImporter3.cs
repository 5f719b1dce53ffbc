using System;
using System.Collections.Generic;
using System.Linq;
using SeldaLor;
using EcEniEngine;
using EcEniEngine.Xml.Ebi;
using Messages = Localization.Messages;

namespace EniImport
{
    /// <summary>
    /// This class allows importing an Ebi device configuration file into a device configuration.
    /// </summary>
    class EniImporter3
    {
        /// <summary>
        /// The device every import step writes into. ImportFile clears its slave list and rebuilds
        /// it from the file, while settings, groups and cyclic task data are merged into what the
        /// device already holds.
        /// </summary>
        private readonly EcDevice _device;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">Device for which an Ebi configuration should be imported.</param>
        public EniImporter3(EcDevice device)
        {
            // No work happens here; ImportFile does everything, and the target device is fixed for
            // the lifetime of the importer.
            _device = device;
        }

        /// <summary>
        /// Import an Ebi device configuration.
        /// </summary>
        /// <param name="filePath">File path to the Ebi configuration file.</param>
        /// <returns>True, if the import was successful (at least partially), false otherwise.</returns>
        internal bool ImportFile(string filePath)
        {
            // A fresh EcEniBuilderConfig holds the parsed file. Its Device part feeds MergeDevice,
            // MergeGroups, MergeSyncUnitPairs and MergeCopyLinks, and its Slaves list drives slave
            // creation, topology and the per-slave import.
            EcEniBuilderConfig config = new EcEniBuilderConfig();

            // parse the Ebi file and extract all device and slave configuration information
            if (!config.LoadConfiguration(filePath, true))
                return false;

            // apply the general device settings
            if (!MergeDevice(config))
                return false;

            // Existing slaves are cleared only after the file has loaded and MergeDevice has
            // succeeded, so a file that fails early leaves the device's slaves untouched. From
            // here on every slave comes from the file alone.
            _device.ClearAllSlaves();

            // find the highest station address that is used for ESI slaves
            // and is not for manually defined stations
            uint maxEsiAutoAddress = 1;
            foreach (EcEbiSlave slave in config.Slaves)
            {
                // Addresses at or above 0x10000 are left out of the maximum. Example: file
                // addresses 1001, 1002 and 0x10000 give 1002; if no address is below 0x10000, the
                // starting value 1 remains and the first temporary address becomes 2.
                if (slave.StationAddress < 0x10000 && slave.StationAddress >= maxEsiAutoAddress)
                    maxEsiAutoAddress = slave.StationAddress;
            }

            // create all slaves that are defined in the Ebi file

            Dictionary<EcEbiSlave, EcSlave> createdSlaves = new Dictionary<EcEbiSlave, EcSlave>();

            // Each parsed slave becomes a new device slave. The dictionary filled here is the only
            // link between a parsed slave and its device counterpart for every later step.
            foreach (EcEbiSlave ebiSlave in config.Slaves)
            {
                // The slave is created from the identity triple alone, so its PDOs, init commands
                // and settings start from the ESI information behind that identity and are
                // adjusted later by ImportSlave.
                EcSlave slave = EcSlave.CreateSlave(_device, ebiSlave.VendorId, ebiSlave.ProductCode, ebiSlave.RevisionNo);

                // A null result or invalid ESI information aborts the entire import after the
                // engine notification. Slaves already added in earlier passes of this loop stay in
                // the device.
                if ((slave == null) || !slave.EniSlave.IsEsiInfoValid)
                {
                    _device.AppInstance.EniEngine.Notify(EcEniEngineCode.EEcEniEngineEbiCreateSlaveFailed, ebiSlave.Name, ebiSlave.VendorId, ebiSlave.ProductCode, ebiSlave.RevisionNo);
                    return false;
                }

                // The slave joins the device before it gets any address, so the temporary address
                // and name below are set on a slave the device already holds.
                _device.AddSlave(slave);
                // Temporary addresses continue above the maximum found earlier, so they stay above
                // every file address below 0x10000 while slaves are still being added. Example:
                // with a maximum of 1002, the first created slave gets 1003 and the second 1004.
                slave.Address = ++maxEsiAutoAddress;
                // The temporary name is the file name with the temporary address appended; for
                // example, a slave named Term with address 1003 is temporarily called Term1003.
                slave.Name = ebiSlave.Name + maxEsiAutoAddress;

                // Keyed by the parsed slave object; the same object appearing twice in
                // config.Slaves would make Add throw an ArgumentException.
                createdSlaves.Add(ebiSlave, slave);
            }

            // set station address and device names for created slaves (the names contain
            // the station address set previously, so this needs to be in a second iteration)
            foreach (EcEbiSlave ebiSlave in config.Slaves)
            {
                // Only now does each slave receive the station address from the file.
                // CreateTopology, group membership, sync unit pairs and copy links all find slaves
                // by this address.
                createdSlaves[ebiSlave].Address = ebiSlave.StationAddress;
                // The file name replaces the temporary one, so the final names are exactly those
                // given in the file.
                createdSlaves[ebiSlave].Name = ebiSlave.Name;
            }

            // create topology from parsed slave connections and data
            // (needs to be done before the merge of slave to slave data)
            if (!CreateTopology(createdSlaves.Select(kvp => kvp.Value).ToList(), config, createdSlaves))
                return false;

            // now we can merge the config for all device slaves
            foreach (EcEbiSlave ebiSlave in config.Slaves)
            {
                // Slaves are imported in file order after the topology exists. The first slave
                // whose import fails ends ImportFile with false, and the slaves handled before it
                // keep their changes.
                if (!ImportSlave(ebiSlave, createdSlaves[ebiSlave]))
                    return false;
            }

            // import slave groups
            if (!MergeGroups(config.Device))
                return false;

            // import sync unit pairs
            if (!MergeSyncUnitPairs(config.Device))
                return false;

            // import device-to-device copy links
            if (!MergeCopyLinks(config.Device))
                return false;

            // let the device update all internal data structures that are affected by changes during import
            _device.UpdateDependencies(false);

            // True means no step reported failure. Several steps only log a missing target and
            // keep going, so a true result can still come with logged errors.
            return true;
        }

        /// <summary>
        /// Create the internal topology representation of the device from the Ebi configuration data.
        /// </summary>
        /// <remarks>
        /// The created topology must match the physical circumstances, because it is used to calculate addresses and
        /// package lengths.
        /// </remarks>
        /// <param name="slaves">All device slaves.</param>
        /// <param name="ebiConfig">Ebi configuration in whch all slaves are defined.</param>
        /// <param name="ebiSlaveToDeviceSlaveMap">Map to match device slaves to Ebi slaves.</param>
        private bool CreateTopology(List<EcSlave> slaves, EcEniBuilderConfig ebiConfig, Dictionary<EcEbiSlave, EcSlave> ebiSlaveToDeviceSlaveMap)
        {
            // apply the individual connections of the slaves
            foreach (EcEbiSlave ebiSlave in ebiConfig.Slaves)
            {

                // The do/while(false) wraps one slave's placement. Each break ends the work for
                // that slave and moves on to the next, like a continue, while return false still
                // aborts the whole topology.
                do
                {
                    // check whether the slave is the head of a group
                    bool bIsMemberGroup = false;
                    // A slave counts as a group head when its station address equals the first
                    // member listed by any group that has both a members entry and a station alias
                    // entry. Groups lacking either key never mark a head here.
                    foreach (Dictionary<string, string> group in ebiConfig.Device.Groups)
                    {
                        if (group.ContainsKey(Messages.GroupMembers()) && group.ContainsKey(Messages.GroupConfigStationAlias()))
                        {
                            string[] sMembers = group[Messages.GroupMembers()].Split(';');
                            // The first member is parsed as hex, as MergeGroups parses members, so
                            // the same text names the same address in both places. Split always
                            // returns at least one element, so Length > 0 holds.
                            if (sMembers.Length > 0 && ebiSlaveToDeviceSlaveMap[ebiSlave].Address == EcEniEngine.EcXmlUtility.ParseHexInt(sMembers[0]))
                            {
                                // Group head has no PreviousPort
                                bIsMemberGroup = true;
                                // One matching group is enough; later groups are not checked.
                                break;
                            }
                        }
                    }


                    // The first slave can only be connected to the Ecat port of the master
                    if (ebiSlave.PreviousPort == null  &&  !bIsMemberGroup)
                    {
                        // Every slave without a previous port that is not a group head is attached
                        // straight to the master on port B. If the file has several such slaves,
                        // each one is added there.
                        _device.Tree.Add(_device, ebiSlaveToDeviceSlaveMap[ebiSlave], EcTree.PortNameToPort(EcSlave.SlavePort.PortName.EPortB));
                        break;
                    }

                    // The head of a group is appended to the master as a group entry.
                    if (ebiSlave.PreviousPort == null  &&  bIsMemberGroup)
                    {
                        // The undefined port name serves as an empty port bitmask for the group
                        // entry.
                        EcSlave.SlavePort.PortName portBitMask = EcSlave.SlavePort.PortName.EPortUndef;
                        // The type data holds three values in this order: a new group id generated
                        // for the EHcSlave entry type, uint.MaxValue, and the port bitmask cast to
                        // uint.
                        uint[] typeDataArray = { _device.Tree.GenNextGroupId(EcTree.EntryType.EHcSlave), uint.MaxValue, (uint)portBitMask };
                        // This entry is built explicitly rather than with the port-based Add, so
                        // its type and type data can be set. The master device is the destination
                        // and the group head slave is the source.
                        _device.Tree.Add(new EcTree.Entry { Dst = _device, Src = ebiSlaveToDeviceSlaveMap[ebiSlave], Type = EcTree.EntryType.EHcSlave, TypeDataAsUintArray = typeDataArray });
                        break;
                    }


                    // The topology of this slave (and its subsequent slaves) must be appended to the previous slave.
                    if (ebiSlave.PreviousPort == null)
                    {
                        EcEniBuilderConfig.LogError(Messages.PreviousPortMustNotBeEmpty());
                        return false;
                    }

                    // The previous slave is looked up by final station address among the slaves
                    // created from the file. PreviousPort.PhysAddr must therefore name an address
                    // the file itself assigns, or the import fails.
                    EcSlave previousSlaveToAppendTopologyTo = slaves.FirstOrDefault(tmp => tmp.Address == ebiSlave.PreviousPort.PhysAddr);
                    if (previousSlaveToAppendTopologyTo == null)
                    {
                        EcEniBuilderConfig.LogError(Messages.PreviousSlaveMustExist());
                        return false;
                    }
                    // The short port name from the file is converted with ParsePortShortName and
                    // matched against the ports the previous slave actually has. A name for a port
                    // it lacks fails the import.
                    EcSlave.SlavePort previousPortToAppendTopologyTo = previousSlaveToAppendTopologyTo.Ports.FirstOrDefault(tmp => tmp.Name == EcSlave.SlavePort.ParsePortShortName(ebiSlave.PreviousPort.Port));
                    if (previousPortToAppendTopologyTo == null)
                    {
                        EcEniBuilderConfig.LogError(Messages.PreviousSlavePortMustExist());
                        return false;
                    }
                    // Port A of the previous slave is refused as an attach point; only its other
                    // ports can lead on to this slave.
                    if (previousPortToAppendTopologyTo.Name == EcSlave.SlavePort.PortName.EPortA)
                    {
                        EcEniBuilderConfig.LogError(Messages.PreviousSlavePortMustNotBeTypeA());
                        return false;
                    }

                    // The slave is hung under the previous slave at the chosen port, which
                    // PortNameToPort converts into the form the tree expects.
                    _device.Tree.Add(previousSlaveToAppendTopologyTo, ebiSlaveToDeviceSlaveMap[ebiSlave], EcTree.PortNameToPort(previousPortToAppendTopologyTo.Name));

                } while (false);
            }
            // Reached only when every slave was placed; each failure path above has already logged
            // its reason and returned false.
            return true;
        }

        /// <summary>
        /// Adjust the general device settings of the device configuration to match the Ebi data.
        /// </summary>
        /// <param name="ebiConfig">Ebi configuration whose device data is applied.</param>
        private bool MergeDevice(EcEniBuilderConfig ebiConfig)
        {
            EcEbiDevice ebiDeviceConfig = ebiConfig.Device;

            // A missing or empty name in the file falls back to the default device name from
            // Messages instead of clearing the current name.
            _device.Name = string.IsNullOrEmpty(ebiDeviceConfig.Name) ? Messages.EcatBuilderDevice() : ebiDeviceConfig.Name;

            // A cycle time of zero is skipped, so the device keeps its current cycle time.
            if (ebiDeviceConfig.CycleTimeUs != 0)
            {
                // check if the cycle time is supported
                int iIndexOfCycleTime = Array.IndexOf(_device.Emi.MasterGrp[Messages.CycleTimeEmiGrp()].Value.Split(';'), ebiDeviceConfig.CycleTimeUs.ToString());
                // The supported times come from the master group of the device's Emi data as one
                // semicolon-separated string. They are compared as text with the decimal form of
                // the file value. Example: with a list 1000;2000;4000, a file value of 2000 is
                // found at index 1 and applied, while 3000 gives -1.
                if (iIndexOfCycleTime != -1)
                {
                    _device.SettingsData.Settings.CycleTimeUs = ebiDeviceConfig.CycleTimeUs;
                    // The settings are written back right after this change. The DC block and the
                    // cyclic task block below each write the settings again on their own.
                    _device.SettingsData.Write(_device.SettingsData.Settings);
                }
                else
                {
                    // An unsupported time is not fatal: the warning is logged, the old cycle time
                    // stays, and the import goes on.
                    EcEniBuilderConfig.LogWarn(Messages.MessageDeviceCycleTimeUnknown());
                }
            }

            if (ebiDeviceConfig.DcInfo != null)
            {
                // ParseDcMode maps the mode text from the file. Any text it does not know,
                // including a missing value, becomes bus shift.
                _device.SettingsData.Settings.DcMode = ParseDcMode(ebiDeviceConfig.DcInfo.DcMode);
                _device.SettingsData.Settings.SyncWindowMonitoring = ebiDeviceConfig.DcInfo.SyncWindowMonitoring;
                _device.SettingsData.Settings.SystemTime64Bit = ebiDeviceConfig.DcInfo.SystemTime64Bit;
                _device.SettingsData.Write(_device.SettingsData.Settings);
            }

            // Cyclic tasks are replaced only when the file lists some; a file without tasks keeps
            // the device's current ones.
            if (ebiDeviceConfig.CyclicTasks.Count > 0)
            {
                _device.SettingsData.Settings.CyclicTasks.Clear();
                foreach (Dictionary<string, string> entry in ebiDeviceConfig.CyclicTasks)
                {
                    EcDeviceCfgSettings.CyclicTask cyclicTask = new EcDeviceCfgSettings.CyclicTask();
                    // An entry without an id stops the import with false. Entries before it have
                    // already been added to the in-memory list, but that list is not written.
                    if (entry.ContainsKey(Messages.AttributeId()))
                        cyclicTask.TaskId = entry[Messages.AttributeId()];
                    else
                    {
                        EcEniBuilderConfig.LogError(Messages.MessageCyclicTaskNoId());
                        return false;
                    }

                    if (entry.ContainsKey(Messages.AttributeComment()))
                        cyclicTask.Comment = entry[Messages.AttributeComment()];

                    // The cycle time attribute is parsed as hex. Without it, the task inherits the
                    // cycle time read from the device's SettingsData at this moment.
                    cyclicTask.CycleTime = (entry.ContainsKey(Messages.AttributeCycleTimeUs()) ?
                                                                EcEniEngine.EcXmlUtility.ParseHexInt(entry[Messages.AttributeCycleTimeUs()]):
                                                                _device.SettingsData.CycleTimeUs);

                    _device.SettingsData.Settings.CyclicTasks.Add(cyclicTask);
                }

                _device.SettingsData.Write(_device.SettingsData.Settings);
            }

            // Master sync units follow the same rule as cyclic tasks: they are cleared and rebuilt
            // only when the file has at least one.
            if (ebiDeviceConfig.MasterSyncUnits.Count > 0)
            {
                _device.CyclicTasksData.MasterSyncUnits.Clear();

                foreach (Dictionary<string, string> entry in ebiDeviceConfig.MasterSyncUnits)
                {
                    EcDeviceCfgCyclicTasks.MasterSyncUnit masterSu = new EcDeviceCfgCyclicTasks.MasterSyncUnit();
                    // The id is required. It is parsed as hex and then cast to ushort, which keeps
                    // only the low 16 bits, so 0x12345 would become 0x2345.
                    if (entry.ContainsKey(Messages.AttributeSyncUnitId()))
                        masterSu.SyncUnitId = (ushort) EcEniEngine.EcXmlUtility.ParseHexInt(entry[Messages.AttributeSyncUnitId()]);
                    else
                    {
                        EcEniBuilderConfig.LogError(Messages.MessageMasterSuNoId());
                        return false;
                    }
                    // Without an id attribute, the unit is assigned to the default task name from
                    // Messages.
                    masterSu.TaskId = (entry.ContainsKey(Messages.AttributeId()) ?
                                                        entry[Messages.AttributeId()] :
                                                        Messages.Task());
                    // Without a name, the default name is formatted from the sync unit id, so it
                    // shows the already truncated 16-bit value.
                    masterSu.Name = (entry.ContainsKey(Messages.AttributeName()) ?
                                                        entry[Messages.AttributeName()] :
                                                        string.Format(Messages.DefaultDeviceConfigMasterSuName(), masterSu.SyncUnitId));

                    // Fixed process data offsets apply only when both the input and the output
                    // offset are present. With only one of them, neither is used and
                    // UseFixedOffsets keeps its default.
                    if (entry.ContainsKey(Messages.AttributePdiInputOffset()) && entry.ContainsKey(Messages.AttributePdiOutputOffset()))
                    {
                        masterSu.InputOffset = EcEniEngine.EcXmlUtility.ParseHexInt(entry[Messages.AttributePdiInputOffset()]);
                        masterSu.OutputOffset = EcEniEngine.EcXmlUtility.ParseHexInt(entry[Messages.AttributePdiOutputOffset()]);
                        masterSu.UseFixedOffsets = true;
                    }

                    // Master sync units are not written here. MergeSyncUnitPairs writes them later
                    // together with the sync unit pairs, but only when the file contains sync unit
                    // pairs.
                    _device.CyclicTasksData.MasterSyncUnits.Add(masterSu);
                }
            }

            // Trace variables are rebuilt from the file only when it lists some, and they are laid
            // out one after another in file order.
            if (ebiDeviceConfig.TraceVariables.Count > 0)
            {
                _device.TraceData.Variables.Clear();

                foreach (Dictionary<string, string> entry in ebiDeviceConfig.TraceVariables)
                {
                    EcDeviceCfgTraceData.Variable traceVar = new EcDeviceCfgTraceData.Variable();
                    // Name, bit size and data type are read with the dictionary indexer, so an
                    // entry missing any of them throws KeyNotFoundException instead of making the
                    // method return false.
                    traceVar.Name = entry[Messages.AttributeName()];
                    // Each new variable starts at the end of the furthest-reaching existing
                    // variable. With variables at offset 0 size 8 and offset 8 size 16 the next
                    // gets 24; the first gets 0.
                    traceVar.BitOffset = _device.TraceData.Variables.Count > 0 ? _device.TraceData.Variables.Max(tmp => tmp.BitOffset + tmp.BitSize) : 0;
                    // The bit size is parsed as hex; for example, a value of 10 gives 16 bits.
                    traceVar.BitSize = EcEniEngine.EcXmlUtility.ParseHexInt(entry[Messages.AttributeBitSize()]);
                    traceVar.DataType = entry[Messages.AttributeDataType()];
                    // AddVariable places the variable, and the next pass computes its offset from
                    // whatever Variables then contains.
                    _device.TraceData.AddVariable(traceVar);
                }
            }

            return true;
        }

        /// <summary>
        /// Adjust the configuration of a slave to match the data parsed from the Ebi configuration file.
        /// </summary>
        /// <param name="ebiSlave">Slave configuration data extracted from the Ebi configuration file.</param>
        /// <param name="slave">Slave for which the configuration is imported.</param>
        internal bool ImportSlave(EcEbiSlave ebiSlave, EcSlave slave)
        {
            // DC settings are touched only when the file has a DC block for this slave. A slave
            // without DC support then fails the whole import.
            if (ebiSlave.DcInfo != null)
            {
                if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.EDs))
                {
                    EcEniBuilderConfig.LogError(Messages.MessageSlaveNoDcCapable1() + slave.Name + Messages.MessageSlaveNoDcCapable2());
                    return false;
                }

                // In overwrite mode, the target is the entry found under the fixed user-defined
                // name. The file's own mode name is then used only to find the original mode whose
                // description and latch flags are copied.
                string operationModeName = (ebiSlave.DcInfo.OverwriteMode ? Messages.UserDefinedOpModeName() : ebiSlave.DcInfo.OperationMode);  // get name of the operation mode

                // search for operation mode in the available operation modes
                EcSlaveCfgDc.OpModeEntry opModeEntry = slave.DcData.OpModes.FirstOrDefault(tmp => tmp.Name == operationModeName);
                // The mode must already exist on the slave. An unknown mode name, or in overwrite
                // mode a slave without a user-defined entry, fails the import.
                if (opModeEntry == null)
                {
                    EcEniBuilderConfig.LogError(Messages.MessageSlaveOpModeUnknown1() + operationModeName + Messages.MessageSlaveOpModeUnknown2());
                    return false;
                }

                // check for the overwrite mode
                if (ebiSlave.DcInfo.OverwriteMode)
                {
                    // The original mode is optional. If the file names a mode the slave lacks,
                    // nothing is copied and only the values below are set.
                    EcSlaveCfgDc.OpModeEntry origOpModeEntry = slave.DcData.OpModes.FirstOrDefault(tmp => tmp.Name.Equals(ebiSlave.DcInfo.OperationMode));
                    if (origOpModeEntry != null)
                        CopyOpMode(origOpModeEntry, opModeEntry);
                    // IsUserDefined and the fixed name are set every time, so the entry is found
                    // again under the user-defined name by a later import.
                    opModeEntry.IsUserDefined = true;
                    opModeEntry.Name = Messages.UserDefinedOpModeName();
                    opModeEntry.CycleTimeSync0 = ebiSlave.DcInfo.CycleTimeSync0;
                    // Each factor is set to null together with its absolute time, so the entry
                    // holds the file's times without any factor.
                    opModeEntry.FactorCycleTimeSync0 = null;
                    opModeEntry.ShiftTimeSync0 = ebiSlave.DcInfo.ShiftTimeSync0;
                    opModeEntry.FactorShiftTimeSync0 = null;
                    opModeEntry.CycleTimeSync1 = ebiSlave.DcInfo.CycleTimeSync1;
                    opModeEntry.FactorCycleTimeSync1 = null;
                    opModeEntry.ShiftTimeSync1 = ebiSlave.DcInfo.ShiftTimeSync1;
                    opModeEntry.FactorShiftTimeSync1 = null;
                    // A sync signal counts as enabled when its cycle time is not zero, and sync
                    // output is enabled when either signal is. Example: Sync0 at 1000 and Sync1 at
                    // 0 enable Sync0 and sync output but not Sync1.
                    opModeEntry.RegHelper.Sync0Enabled = ebiSlave.DcInfo.CycleTimeSync0 != 0;
                    opModeEntry.RegHelper.Sync1Enabled = ebiSlave.DcInfo.CycleTimeSync1 != 0;
                    opModeEntry.RegHelper.SyncOutEnabled = opModeEntry.RegHelper.Sync0Enabled || opModeEntry.RegHelper.Sync1Enabled;
                }

                // write the setting
                slave.DcData.Settings.OpMode = opModeEntry;
                // The chosen entry, whether user-defined or taken as it stands, becomes the
                // slave's DC operation mode and is written back in one call.
                slave.DcData.Write(slave.DcData.Settings);
            }

            // Each gateway of the slave first receives the whole parsed slave through
            // ImportEbiSlave. Type-specific settings and PDO requests are applied after that.
            if (slave.Gateways.Gateways.Count > 0)
            {
                foreach (EcGateway gateway in slave.Gateways.Gateways)
                {
                    gateway.ImportEbiSlave(ebiSlave);
                }
            }

            // process Ebi data of the extra section "TypeSpecific" (currently for coe gateway, inputs and outputs of ecat slot module)
            if (!SetupGateways(ebiSlave, slave))
                return false;   // reason for fail is already set
            
            // process PDO remove requests
            if (!RemovePdos(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process PDO add requests
            if (!AddPdos(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process PDO edit requests
            if (!EditPdos(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process PDO entry remove requests
            if (!RemovePdoEntries(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process PDO entry add requests
            if (!AddPdoEntries(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process PDO entry edit requests
            if (!EditPdoEntries(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process Variables edit requests
            if (!EditVariables(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process alias variable add requests
            if (!AddAliasVariables(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process exclude pdo add requests
            if (!AddExcludePdos(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process exclude pdo remove requests
            if (!RemoveExcludePdos(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process CoE init command remove requests
            if (!RemoveInitCmds(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process CoE init command add requests
            if (!AddInitCmds(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process CoE init command edit requests
            if (!EditInitCmds(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process SoE init command remove requests
            if (!RemoveSoeInitCmds(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process SoE init command add requests
            if (!AddSoeInitCmds(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process SoE init command edit requests
            if (!EditSoeInitCmds(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process copy link add requests
            if (!AddCopyLinks(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process eoe parameterization values
            if (!ImportEoeSettings(ebiSlave, slave))
                return false;   // reason for fail is already set

            // process common slave settings
            if (!ImportSettings(ebiSlave, slave))
                return false;   // reason for fail is already set

            // Success means every request either applied or only logged a missing target. PDO, PDO
            // entry and init command requests run as removals, then additions, then edits. So an
            // edit can address something added by the same file, and a removal cannot delete a PDO
            // that the same file adds.
            return true;
        }

        /// <summary>
        /// Copies only the description and the two latch enable flags from the original mode into
        /// the user-defined one. The caller sets the sync times and factors afterwards, so this
        /// copy has to come first.
        /// </summary>
        private static void CopyOpMode(EcSlaveCfgDc.OpModeEntry origOpModeEntry, EcSlaveCfgDc.OpModeEntry userDefinedOpModeEntry)
        {
            userDefinedOpModeEntry.Description = origOpModeEntry.Description;
            userDefinedOpModeEntry.RegHelper.Latch0Enabled = origOpModeEntry.RegHelper.Latch0Enabled;
            userDefinedOpModeEntry.RegHelper.Latch1Enabled = origOpModeEntry.RegHelper.Latch1Enabled;
        }



        /// <summary>
        /// Remove PDO requests for a slave from the device configuration.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the PDOs should be removed.</param>
        private bool RemovePdos(EcEbiSlave ebiSlave, EcSlave slave)
        {
            // Computed once per slave: whether the ESI information supports CoE PDO configuration.
            // This decides whether PDOs generated from MDP data are protected from deletion.
            bool bEsiKnowsPdo = slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoePdoConfig);

            // Each removal request names a PDO by its hex index; a missing or unreadable index
            // aborts with false.
            foreach (Dictionary<string, string> entry in ebiSlave.Pdos.DataToRemove)
            {
                uint pdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoDelete(), Messages.AttributeIndex(), false, out pdoIndex))
                    return false;

                // The index is used as read from the file; removal requests get no slot-module
                // relocation.
                EcSlaveCfgPdo.Pdo pdoToDelete = slave.PdosData.Pdos.FirstOrDefault(pdo => pdo.Index == pdoIndex);

                // A PDO generated from MDP data can be removed only when the slave lacks CoE PDO
                // configuration support; otherwise the request fails the import.
                if (pdoToDelete != null && pdoToDelete.MdpGenerated && bEsiKnowsPdo)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoDeleteMdp());
                    return false;
                }

                // Removing a PDO that does not exist fails the import. Missing PDO entries and
                // missing init commands, by contrast, are only logged.
                if (pdoToDelete == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoDeleteNoPdo());
                    return false;
                }

                slave.PdosData.Delete(pdoToDelete);
            }

            return true;
        }

        /// <summary>
        /// Add PDO requests for a slave to the device configuration.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the PDOs should be added.</param>
        private bool AddPdos(EcEbiSlave ebiSlave, EcSlave slave)
        {
            // Each addition needs an index, a name and a type; if any of them is missing, the
            // import ends with false.
            foreach (Dictionary<string, string> entry in ebiSlave.Pdos.DataToAdd)
            {
                // read PDO index
                uint pdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoAdd(), Messages.AttributeIndex(), false, out pdoIndex))
                    return false;

                // read PDO name
                string pdoName;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementPdoAdd(), Messages.AttributeName(), false, out pdoName))
                    return false;

                // read type "input"/"output"
                string sIsOutput;
                // Only the exact output value from Messages makes an output PDO. Any other type
                // text, including a misspelled one, yields an input PDO.
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementPdoAdd(), Messages.AttributeType(), false, out sIsOutput))
                    return false;

                // create new PDO
                EcSlaveCfgPdo.Pdo newPdo = new EcSlaveCfgPdo.Pdo
                {
                    Index = pdoIndex,
                    Name = pdoName,
                    IsOutput = sIsOutput.Equals(Messages.ValueOutput())
                };

                // The new PDO is added with both middle arguments null and the flag set to true.
                // It is then passed to ChangeAssignment with true, the reverse of the false that
                // AddExcludePdos passes.
                slave.PdosData.Add(newPdo, null, null, true);
                slave.PdosData.ChangeAssignment(newPdo, true);
            }

            return true;
        }

        /// <summary>
        /// Edit PDO requests for a slave.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for a slave.</param>
        /// <param name="slave">Slave in which the PDO edits should be applied.</param>
        private bool EditPdos(EcEbiSlave ebiSlave, EcSlave slave)
        {
            foreach (Dictionary<string, string> entry in ebiSlave.Pdos.DataToEdit)
            {
                // read PDO index
                uint pdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEdit(), Messages.AttributeIndex(), false, out pdoIndex))
                    return false;

                // calculate the extended index
                uint extPdoIndex = 0;
                // Only the PDO index is relocated here. extPdoIndex starts at 0, so
                // SlaveGetToSlaveExtPdoIndex skips entry index relocation and leaves it at 0.
                if (!SlaveGetToSlaveExtPdoIndex(entry, Messages.ElementPdoEdit(), slave, ebiSlave, ref pdoIndex, ref extPdoIndex))
                    return false;

                // read type "input"/"output" (the topology type is relevant here, but it cannot be changed)
                string sIsOutput;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementPdoEdit(), Messages.AttributeType(), false, out sIsOutput))
                    return false;

                // read the new PDO name
                string pdoName;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementPdoEdit(), Messages.AttributeName(), false, out pdoName))
                    return false;

                // get the PDO to edit
                EcSlaveCfgPdo.Pdo pdoToEdit = (sIsOutput.Equals(Messages.ValueInput()) ? slave.PdosData.InputPdos : slave.PdosData.OutputPdos).FirstOrDefault(tmp => tmp.Index == pdoIndex);

                // The lookup above searches input PDOs only for the exact input value, and output
                // PDOs for any other text. A PDO with the right index but the other direction is
                // therefore reported as missing.
                if (pdoToEdit == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoEditNoPdo());
                    return false;
                }

                // apply the changes

                pdoToEdit.Name = pdoName;

                // Only the name changes. The entries are passed back as a new list holding the
                // PDO's current entries, with no value for the middle argument.
                slave.PdosData.Write(pdoToEdit, null, pdoToEdit.PdoEntries.ToList());
            }

            // check if all sync manager channels should be activated
            bool activateAllSyncManagers;
            // The activate-all-sync-managers setting is optional. Sorting happens only when it
            // reads successfully as true, and it runs once after all edits.
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Pdos.Settings, Messages.ElementActivateAllSm(), Messages.AttributeValue(), true, out activateAllSyncManagers))
            {
                if (activateAllSyncManagers)
                    SortPdos(slave);
            }

            return true;
        }



        /// <summary>
        /// Remove PDO entry requests for a slave from the device configuration.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the PDO entries should be removed.</param>
        private bool RemovePdoEntries(EcEbiSlave ebiSlave, EcSlave slave)
        {
            foreach (Dictionary<string, string> entry in ebiSlave.PdoEntries.DataToRemove)
            {
                uint pdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryDelete(), Messages.AttributePdoIndex(), false, out pdoIndex))
                    return false;

                uint pdoEntryIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryDelete(), Messages.AttributeIndex(), false, out pdoEntryIndex))
                    return false;

                // Both the PDO index and the entry index go through relocation, so indexes from a
                // request tied to a slot-module pair are turned into the slave's own indexes
                // before lookup.
                if (!SlaveGetToSlaveExtPdoIndex(entry, Messages.ElementPdoEntryDelete(), slave, ebiSlave, ref pdoIndex, ref pdoEntryIndex))
                    return false;

                uint pdoEntrySubIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryDelete(), Messages.AttributeSubIndex(), false, out pdoEntrySubIndex))
                    return false;

                EcSlaveCfgPdo.Pdo pdo = slave.PdosData.Pdos.FirstOrDefault(tmp => tmp.Index == pdoIndex);
                if (pdo == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoEntryDeleteNoPdo());
                    return false;
                }

                bool bPdoEntryFound = false;
                foreach (EcSlaveCfgPdo.PdoEntry pdoEntry in pdo.PdoEntries)
                {
                    // A null subindex on an existing entry counts as 0, so a request with subindex
                    // 0 matches an entry whose subindex is not set.
                    if (pdoEntry.Index == pdoEntryIndex  &&  (pdoEntry.Subindex ?? 0) == pdoEntrySubIndex)
                    {
                        // The entry is removed from a copy of the list, and the whole copy is
                        // written back through PdosData.Write rather than changing the PDO's
                        // collection directly.
                        List<EcSlaveCfgPdo.PdoEntry> newPdoEntries = pdo.PdoEntries.ToList();
                        newPdoEntries.Remove(pdoEntry);
                        slave.PdosData.Write(pdo, null, newPdoEntries);
                        bPdoEntryFound = true;
                        // Only the first matching entry is removed.
                        break;
                    }
                }

                // A missing entry is logged but does not fail the import: the loop goes on and the
                // method still returns true.
                if (!bPdoEntryFound)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoEntryDeleteNoPdoEntry());
                }
            }

            return true;
        }

        /// <summary>
        /// Add PDO entry requests for a slave to the device configuration.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the PDO entries should be added.</param>
        private bool AddPdoEntries(EcEbiSlave ebiSlave, EcSlave slave)
        {
            foreach (Dictionary<string, string> entry in ebiSlave.PdoEntries.DataToAdd)
            {
                uint pdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryAdd(), Messages.AttributePdoIndex(), false, out pdoIndex))
                    return false;

                string pdoEntryName;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementPdoEntryAdd(), Messages.AttributeName(), false, out pdoEntryName))
                    return false;

                string pdoEntryComment;
                // The comment attribute is optional and its read result is ignored; later, only a
                // non-empty comment is applied.
                EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementPdoEntryAdd(), Messages.AttributeComment(), true, out pdoEntryComment);

                uint pdoEntryIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryAdd(), Messages.AttributeIndex(), false, out pdoEntryIndex))
                    return false;

                // With bAcceptInvalid set, an entry index that cannot be relocated keeps its value
                // from the file instead of failing the request.
                if (!SlaveGetToSlaveExtPdoIndex(entry, Messages.ElementPdoEntryAdd(), slave, ebiSlave, ref pdoIndex, ref pdoEntryIndex, true))
                    return false;

                uint pdoEntrySubIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryAdd(), Messages.AttributeSubIndex(), false, out pdoEntrySubIndex))
                    return false;

                string datatype;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementPdoEntryAdd(), Messages.AttributeDataType(), false, out datatype))
                    return false;

                uint pdoEntryBitLen;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryAdd(), Messages.AttributeBitLen(), false, out pdoEntryBitLen))
                    return false;

                EcSlaveCfgPdo.PdoEntry newPdoEntry = new EcSlaveCfgPdo.PdoEntry
                {
                    Index = pdoEntryIndex,
                    Subindex = pdoEntrySubIndex,
                    BitLen = pdoEntryBitLen,
                    Name = pdoEntryName,
                    Datatype = datatype,
                };

                if (!string.IsNullOrEmpty(pdoEntryComment))
                    newPdoEntry.Comment = pdoEntryComment;

                // The PDO is looked up with the relocated index; adding an entry to a PDO the
                // slave does not have fails the import.
                EcSlaveCfgPdo.Pdo targetPdo = slave.PdosData.Pdos.FirstOrDefault(tmp => tmp.Index == pdoIndex);
                if (targetPdo == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoEntryAddNoPdo());
                    return false;
                }

                // The new entry goes at the end of the PDO's entries. Entries are not sorted here,
                // and duplicate index and subindex pairs are not checked.
                List<EcSlaveCfgPdo.PdoEntry> newPdoEntries = targetPdo.PdoEntries.ToList();
                newPdoEntries.Add(newPdoEntry);

                slave.PdosData.Write(targetPdo, null, newPdoEntries);
            }

            return true;
        }

        /// <summary>
        /// Edit PDO requests for a slave.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for a slave.</param>
        /// <param name="slave">Slave in which the PDO edits should be applied.</param>
        private bool EditPdoEntries(EcEbiSlave ebiSlave, EcSlave slave)
        {
            foreach (Dictionary<string, string> entry in ebiSlave.PdoEntries.DataToEdit)
            {
                uint pdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryEdit(), Messages.AttributePdoIndex(), false, out pdoIndex))
                    return false;

                uint pdoEntryIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryEdit(), Messages.AttributeIndex(), false, out pdoEntryIndex))
                    return false;

                if (!SlaveGetToSlaveExtPdoIndex(entry, Messages.ElementPdoEntryEdit(), slave, ebiSlave, ref pdoIndex, ref pdoEntryIndex))
                    return false;

                uint pdoEntrySubIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementPdoEntryEdit(), Messages.AttributeSubIndex(), false, out pdoEntrySubIndex))
                    return false;

                string pdoEntryName;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementPdoEntryEdit(), Messages.AttributeName(), false, out pdoEntryName))
                    return false;

                string pdoEntryComment;
                EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementPdoEntryEdit(), Messages.AttributeComment(), true, out pdoEntryComment);

                EcSlaveCfgPdo.Pdo targetPdo = slave.PdosData.Pdos.FirstOrDefault(tmp => tmp.Index == pdoIndex);
                if (targetPdo == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoEntryEditNoPdo());
                    return false;
                }

                List<EcSlaveCfgPdo.PdoEntry> newPdoEntries = targetPdo.PdoEntries.ToList();

                // Matching uses the relocated entry index and the subindex, with a null subindex
                // read as 0.
                EcSlaveCfgPdo.PdoEntry pdoEntryToEdit = newPdoEntries.FirstOrDefault(tmp => tmp.Index == pdoEntryIndex && (tmp.Subindex ?? 0) == pdoEntrySubIndex);
                if (pdoEntryToEdit == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoEntryEditNoEntry());
                    return false;
                }

                pdoEntryToEdit.Name = pdoEntryName;

                // When the edited entry has a root variable name, that root is renamed too: on the
                // edited entry and on each entry after it that has the same root, stopping at the
                // first entry whose root is different or empty.
                if (!string.IsNullOrEmpty(pdoEntryToEdit.RootVarName))
                {
                    string varName = pdoEntryToEdit.RootVarName;
                    // Example: entries A, B and C with roots R, R and S; editing A to N gives
                    // roots N, N and S. The scan starts at the edited entry, so an entry before it
                    // with root R keeps that root.
                    for (int i = newPdoEntries.IndexOf(pdoEntryToEdit); i < newPdoEntries.Count; ++i)
                    {
                        if (string.IsNullOrEmpty(newPdoEntries[i].RootVarName) || !newPdoEntries[i].RootVarName.Equals(varName))
                            break;

                        newPdoEntries[i].RootVarName = pdoEntryName;
                    }
                }

                // An empty comment leaves the existing one in place, so a comment can be changed
                // here but not cleared.
                if (!string.IsNullOrEmpty(pdoEntryComment))
                    pdoEntryToEdit.Comment = pdoEntryComment;

                slave.PdosData.Write(targetPdo, null, newPdoEntries);
            }

            return true;
        }

        /// <summary>
        /// Apply Edit Variables requests of an Ebi file to a slave.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the variable edits should be applied.</param>
        private bool EditVariables(EcEbiSlave ebiSlave, EcSlave slave)
        {
            foreach (Dictionary<string, string> entry in ebiSlave.Variables.DataToEdit)
            {
                uint targetPdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementVariable(), Messages.AttributePdoIndex(), false, out targetPdoIndex))
                    return false;

                uint targetPdoEntryIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementVariable(), Messages.AttributeEntryIndex(), false, out targetPdoEntryIndex))
                    return false;

                uint targetPdoSubIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementVariables(), Messages.AttributeEntrySubIndex(), false, out targetPdoSubIndex))
                    return false;

                string varName;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementVariable(), Messages.AttributeName(), false, out varName))
                    return false;

                // The PDO index is used as read, without relocation.
                EcSlaveCfgPdo.Pdo targetPdo = slave.PdosData.Pdos.FirstOrDefault(tmp => tmp.Index == targetPdoIndex);
                if (targetPdo == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageVarEditNoPdo());
                    return false;
                }

                // The PDO and its entry must both exist, with a null subindex read as 0; if either
                // is missing, the import fails.
                if (targetPdo.PdoEntries.ToList().FirstOrDefault(tmp => tmp.Index == targetPdoEntryIndex && (tmp.Subindex ?? 0) == targetPdoSubIndex) == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageVarEditNoPdoEntry());
                    return false;
                }

                // The variable is searched among all of the slave's variables by entry index and
                // subindex only, not by PDO, so the first variable with that pair is the one
                // renamed.
                EcSlaveCfgVariables.Variable variableToEdit = slave.VariablesData.Variables.ToList().FirstOrDefault(tmp => tmp.PdoEntryIndex == targetPdoEntryIndex && tmp.PdoEntrySubIndex == targetPdoSubIndex);
                slave.VariablesData.WriteName(variableToEdit, varName, true);
            }

            return true;
        }

        /// <summary>
        /// Apply Add Alias Variable requests of an Ebi file to a slave.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the variable edits should be applied.</param>
        private bool AddAliasVariables(EcEbiSlave ebiSlave, EcSlave slave)
        {
            foreach (Dictionary<string, string> entry in ebiSlave.AliasVariables.DataToAdd)
            {
                uint targetPdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementAliasVariableAdd(), Messages.AttributePdoIndex(), false, out targetPdoIndex))
                    return false;

                uint targetPdoEntryIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementAliasVariableAdd(), Messages.AttributeEntryIndex(), false, out targetPdoEntryIndex))
                    return false;

                uint targetPdoSubIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementAliasVariableAdd(), Messages.AttributeEntrySubIndex(), false, out targetPdoSubIndex))
                    return false;

                string aliasVariableInputOutput;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementAliasVariableAdd(), Messages.AttributeAliasVariableInputOutput(), false, out aliasVariableInputOutput))
                    return false;

                uint aliasVariableBitOffset;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementAliasVariableAdd(), Messages.AttributeBitOffset(), false, out aliasVariableBitOffset))
                    return false;

                string aliasVariableName;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementAliasVariableAdd(), Messages.AttributeName(), false, out aliasVariableName))
                    return false;

                uint aliasVariableBitLen;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementAliasVariableAdd(), Messages.AttributeBitLen(), false, out aliasVariableBitLen))
                    return false;

                string aliasVariableDatatype;
                // The data type is optional; when it cannot be read, null is passed on to
                // AddAlias.
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementAliasVariableAdd(), Messages.AttributeDataType(), true, out aliasVariableDatatype))
                    aliasVariableDatatype = null;

                // Besides a matching index, the direction selects the PDO: the exact input value
                // from Messages selects an input PDO, and any other text an output PDO.
                EcSlaveCfgPdo.Pdo targetPdo = slave.PdosData.Pdos.FirstOrDefault(tmp => tmp.Index == targetPdoIndex && tmp.IsOutput == (aliasVariableInputOutput != Messages.AliasVariableInput()));
                if (targetPdo == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageAliasVarAddNoPdo());
                    return false;
                }

                // The target entry must exist in that PDO, with a null subindex read as 0.
                EcSlaveCfgPdo.PdoEntry targetPdoEntry = targetPdo.PdoEntries.ToList().FirstOrDefault(tmp => tmp.Index == targetPdoEntryIndex && (tmp.Subindex ?? 0) == targetPdoSubIndex);
                if (targetPdoEntry == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageAliasVarAddNoPdoEntry());
                    return false;
                }

                // AddAlias receives the found PDO and entry together with the bit offset, name,
                // data type and bit length from the file; none of these values are range-checked
                // here.
                slave.VariablesData.AddAlias(targetPdo, targetPdoEntry, aliasVariableBitOffset, aliasVariableName, aliasVariableDatatype, aliasVariableBitLen);
            }

            return true;
        }

        /// <summary>
        /// Apply exclude PDO add requests of an Ebi file to a device or slave.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the exclude PDO edits should be applied.</param>
        private bool AddExcludePdos(EcEbiSlave ebiSlave, EcSlave slave)
        {
            foreach (Dictionary<string, string> entry in ebiSlave.ExcludePdos.DataToAdd)
            {
                uint pdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementAddExcludePdo(), Messages.AttributeIndex(), false, out pdoIndex))
                    return false;

                uint extPdoIndex = 0;
                // Only the PDO index is relocated; extPdoIndex stays 0.
                if (!SlaveGetToSlaveExtPdoIndex(entry, Messages.ElementAddExcludePdo(), slave, ebiSlave, ref pdoIndex, ref extPdoIndex))
                    return false;

                EcSlaveCfgPdo.Pdo pdoToExclude = slave.PdosData.Pdos.FirstOrDefault(tmp => tmp.Index == pdoIndex);
                if (pdoToExclude == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageExcludePdoAddNoPdo());
                    return false;
                }

                // Passing false here is the reverse of the true that AddPdos passes for a new PDO.
                slave.PdosData.ChangeAssignment(pdoToExclude, false);
            }

            return true;
        }

        /// <summary>
        /// Apply exclude PDO remove requests of an Ebi file to a device or slave.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the exclude PDO edits should be applied.</param>
        private bool RemoveExcludePdos(EcEbiSlave ebiSlave, EcSlave slave)
        {
            foreach (Dictionary<string, string> entry in ebiSlave.ExcludePdos.DataToRemove)
            {
                uint pdoIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementDeleteExcludePdo(), Messages.AttributeIndex(), false, out pdoIndex))
                    return false;

                uint extPdoIndex = 0;
                if (!SlaveGetToSlaveExtPdoIndex(entry, Messages.ElementDeleteExcludePdo(), slave, ebiSlave, ref pdoIndex, ref extPdoIndex))
                    return false;

                uint? smIndex = null;
                uint newSmIndex;
                // The target sync manager index is optional; when it is present, it is used as
                // given.
                if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementDeleteExcludePdo(), Messages.AttributeDeleteExcludePdoNewSm(), true, out newSmIndex))
                    smIndex = newSmIndex;

                EcSlaveCfgPdo.Pdo pdoToRemove = slave.PdosData.Pdos.FirstOrDefault(tmp => tmp.Index == pdoIndex);
                if (pdoToRemove == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageExcludePdoRemoveNoPdo());
                    return false;
                }

                // Without an explicit index, the PDO goes to the first sync manager whose type
                // matches its direction, and that manager's position in the list becomes the
                // index. Example: if the first EInputs manager is fourth in the list, an input PDO
                // gets index 3.
                if (smIndex == null)
                {
                    // A slave without a sync manager list fails here without a logged reason.
                    if (slave.PdosData.SyncManagers == null)
                        return false;

                    EcSlaveCfgPdo.SyncManager sm = slave.PdosData.SyncManagers.FirstOrDefault(tmpSm => tmpSm.Type == (pdoToRemove.IsOutput ? EcSlaveCfgPdo.ESyncManagerType.EOutputs : EcSlaveCfgPdo.ESyncManagerType.EInputs));

                    if (sm == null)
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageExcludePdoRemoveNoSm());
                        return false;
                    }
                    smIndex = (uint) slave.PdosData.SyncManagers.IndexOf(sm);
                }

                // This overload of ChangeAssignment takes the sync manager index and reports
                // failure, which is logged and fails the import.
                if (!slave.PdosData.ChangeAssignment(pdoToRemove, smIndex))
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageExcludePdoRemoveChangeAssignment());
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Remove CoE init command requests for a slave from the device configuration.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the CoE init commands should be removed.</param>
        private bool RemoveInitCmds(EcEbiSlave ebiSlave, EcSlave slave)
        {
            // Slaves without CoE support skip CoE init command requests and report success.
            if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoe))
                return true;

            foreach (Dictionary<string, string> entry in ebiSlave.InitCmds.DataToRemove)
            {
                uint index;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementInitCmdDelete(), Messages.AttributeIndex(), false, out index))
                    return false;

                // The index is relocated for a modular gateway slot before the subindex and the
                // ccs value are read.
                if (!SlaveGetToSlaveExtInitCmdIndex(entry, Messages.ElementInitCmdDelete(), slave, ebiSlave, ref index))
                    return false;

                uint subIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementInitCmdDelete(), Messages.AttributeSubIndex(), false, out subIndex))
                    return false;

                uint ccs;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementInitCmdDelete(), Messages.AttributeCcs(), false, out ccs))
                    return false;

                bool bInitCmdFound = false;
                foreach (EcSlaveCfgCoe.InitCmd initCmd in slave.CoeData.InitCmds)
                {
                    // A command matches only when index, subindex and ccs all agree, and only the
                    // first match is removed.
                    if (initCmd.Index == index && initCmd.SubIndex == subIndex && initCmd.Ccs == ccs)
                    {
                        slave.CoeData.RemoveInitCmd(initCmd);
                        bInitCmdFound = true;
                        break;
                    }
                }

                // As with missing PDO entries, a missing command is logged and the loop continues.
                if (!bInitCmdFound)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageCoeInitCmdDeleteNoCmd());
                }
            }

            return true;
        }

        /// <summary>
        /// Add CoE init command requests for a slave to the device configuration.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the CoE init commands should be added.</param>
        private bool AddInitCmds(EcEbiSlave ebiSlave, EcSlave slave)
        {
            if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoe))
                return true;

            foreach (Dictionary<string, string> entry in ebiSlave.InitCmds.DataToAdd)
            {
                uint index;
                // Index, subindex and ccs are taken as read, without slot relocation.
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementInitCmdAdd(), Messages.AttributeIndex(), false, out index))
                    return false;

                uint subIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementInitCmdAdd(), Messages.AttributeSubIndex(), false, out subIndex))
                    return false;

                uint ccs;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementInitCmdAdd(), Messages.AttributeCcs(), false, out ccs))
                    return false;

                string transition;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementInitCmdAdd(), Messages.AttributeTransition(), false, out transition))
                    return false;

                EcSlaveCfgCoe.InitCmd initCmd = new EcSlaveCfgCoe.InitCmd
                {
                    Index = index,
                    SubIndex = subIndex,
                    Ccs = ccs,
                };

                // The transition attribute may list several transitions separated by semicolons.
                // Each part is parsed on its own, and parts that parse to EUndef are dropped.
                // Example: two valid parts give two transitions, while one valid and one unknown
                // part give one.
                foreach (string singleTransition in transition.Split(';'))
                {
                    // The engine's transition value is cast to this configuration's ETransition,
                    // which converts by numeric value, so both enums must keep matching values.
                    EcSlaveCfgInitCmd.ETransition transitionEnum = (EcSlaveCfgInitCmd.ETransition)EcEniEngine.EcEniSlaveInitCmd.ETransitionHelper.Parse(singleTransition);
                    if (transitionEnum != EcSlaveCfgInitCmd.ETransition.EUndef)
                        initCmd.Transition.Add(transitionEnum);
                }

                string initCmdData;
                // Data is optional and given as hex text, which ParseHexBinary turns into the
                // command's byte data.
                if (EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementInitCmdAdd(), Messages.AttributeInitCmdData(), true, out initCmdData))
                    initCmd.Data = EcEniEngine.EcXmlUtility.ParseHexBinary(initCmdData);

                string initCmdComment;
                if (EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementInitCmdAdd(), Messages.AttributeComment(), true, out initCmdComment))
                    initCmd.Comment = initCmdComment;

                bool completeAccess;
                // CompleteAccess is set only when the attribute is present and reads as a boolean;
                // otherwise the new command keeps its default.
                if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, entry, Messages.ElementInitCmdAdd(), Messages.AttributeCompleteAccess(), true, out completeAccess))
                    initCmd.CompleteAccess = completeAccess;

                slave.CoeData.AddInitCmd(initCmd);
            }

            return true;
        }

        /// <summary>
        /// Edit CoE init command requests of an Ebi file for a slave.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the CoE init commands should be edited.</param>
        private bool EditInitCmds(EcEbiSlave ebiSlave, EcSlave slave)
        {
            if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoe))
                return true;

            foreach (Dictionary<string, string> entry in ebiSlave.InitCmds.DataToEdit)
            {
                uint index;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementInitCmdEdit(), Messages.AttributeIndex(), false, out index))
                    return false;

                if (!SlaveGetToSlaveExtInitCmdIndex(entry, Messages.ElementInitCmdEdit(), slave, ebiSlave, ref index))
                    return false;

                uint subIndex;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementInitCmdEdit(), Messages.AttributeSubIndex(), false, out subIndex))
                    return false;

                uint ccs;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementInitCmdEdit(), Messages.AttributeCcs(), false, out ccs))
                    return false;

                string initCmdData;
                // An edit must carry data, and only the data of the matched command changes.
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementInitCmdEdit(), Messages.AttributeInitCmdData(), false, out initCmdData))
                    return false;

                bool bInitCmdFound = false;
                foreach (EcSlaveCfgCoe.InitCmd initCmd in slave.CoeData.InitCmds)
                {
                    if (initCmd.Index == index && initCmd.SubIndex == subIndex && initCmd.Ccs == ccs)
                    {
                        // The matched command is changed in place and then passed to EditInitCmd.
                        initCmd.Data = EcEniEngine.EcXmlUtility.ParseHexBinary(initCmdData);
                        slave.CoeData.EditInitCmd(initCmd);
                        bInitCmdFound = true;
                        break;
                    }
                }

                if (!bInitCmdFound)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageCoeInitCmdEditNoCmd());
                }
            }

            return true;
        }

        /// <summary>
        /// Remove SoE init command requests for a slave from the device configuration.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the SoE init commands should be removed.</param>
        private bool RemoveSoeInitCmds(EcEbiSlave ebiSlave, EcSlave slave)
        {
            // Slaves without SoE support skip these requests and report success.
            if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ESoe))
                return true;

            foreach (Dictionary<string, string> entry in ebiSlave.SoeInitCmds.DataToRemove)
            {
                uint idn;
                // SoE commands are identified by Idn and Chn, both read as hex and neither
                // relocated.
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementSoeInitCmdDelete(), Messages.AttributeIdn(), false, out idn))
                    return false;

                uint chn;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementSoeInitCmdDelete(), Messages.AttributeChn(), false, out chn))
                    return false;

                bool bSoeInitCmdFound = false;
                foreach (EcSlaveCfgSoe.InitCmd initCmd in slave.SoeData.InitCmds)
                {
                    // Only the first command with the same Idn and Chn is removed; a missing one
                    // is logged without failing the import.
                    if (initCmd.Idn == idn && initCmd.Chn == chn)
                    {
                        slave.SoeData.RemoveInitCmd(initCmd);
                        bSoeInitCmdFound = true;
                        break;
                    }
                }

                if (!bSoeInitCmdFound)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageSoeInitCmdDeleteNoCmd());
                }
            }

            return true;
        }

        /// <summary>
        /// Add SoE init command requests for a slave to the device configuration.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the SoE init commands should be added.</param>
        private bool AddSoeInitCmds(EcEbiSlave ebiSlave, EcSlave slave)
        {
            if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ESoe))
                return true;

            foreach (Dictionary<string, string> entry in ebiSlave.SoeInitCmds.DataToAdd)
            {
                uint idn;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementSoeInitCmdAdd(), Messages.AttributeIdn(), false, out idn))
                    return false;

                uint chn;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementSoeInitCmdAdd(), Messages.AttributeChn(), false, out chn))
                    return false;

                string transition;
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementSoeInitCmdAdd(), Messages.AttributeTransition(), false, out transition))
                    return false;

                EcSlaveCfgSoe.InitCmd initCmd = new EcSlaveCfgSoe.InitCmd
                {
                    Idn = idn,
                    Chn = chn,
                };

                // Transitions are split on semicolons and filtered exactly as for CoE init
                // commands.
                foreach (string singleTransition in transition.Split(';'))
                {
                    EcSlaveCfgInitCmd.ETransition transitionEnum = (EcSlaveCfgInitCmd.ETransition)EcEniEngine.EcEniSlaveInitCmd.ETransitionHelper.Parse(singleTransition);
                    if (transitionEnum != EcSlaveCfgInitCmd.ETransition.EUndef)
                        initCmd.Transition.Add(transitionEnum);
                }

                string initCmdData;
                if (EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementSoeInitCmdAdd(), Messages.AttributeInitCmdData(), true, out initCmdData))
                    initCmd.Data = EcEniEngine.EcXmlUtility.ParseHexBinary(initCmdData);

                string initCmdComment;
                if (EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementSoeInitCmdAdd(), Messages.AttributeComment(), true, out initCmdComment))
                    initCmd.Comment = initCmdComment;

                slave.SoeData.AddInitCmd(initCmd);
            }

            return true;
        }

        /// <summary>
        /// Edit SoE init command requests of an Ebi file for a slave.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the SoE init commands should be edited.</param>
        private bool EditSoeInitCmds(EcEbiSlave ebiSlave, EcSlave slave)
        {
            if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ESoe))
                return true;

            foreach (Dictionary<string, string> entry in ebiSlave.SoeInitCmds.DataToEdit)
            {
                uint idn;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementSoeInitCmdEdit(), Messages.AttributeIdn(), false, out idn))
                    return false;

                uint chn;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementSoeInitCmdEdit(), Messages.AttributeChn(), false, out chn))
                    return false;

                string initCmdData;
                // Data is required for an edit; the first command with matching Idn and Chn
                // receives it.
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entry, Messages.ElementSoeInitCmdEdit(), Messages.AttributeInitCmdData(), false, out initCmdData))
                    return false;

                bool bSoeInitCmdFound = false;
                foreach (EcSlaveCfgSoe.InitCmd initCmd in slave.SoeData.InitCmds)
                {
                    if (initCmd.Idn == idn && initCmd.Chn == chn)
                    {
                        initCmd.Data = EcEniEngine.EcXmlUtility.ParseHexBinary(initCmdData);
                        slave.SoeData.EditInitCmd(initCmd);
                        bSoeInitCmdFound = true;
                        break;
                    }
                }

                if (!bSoeInitCmdFound)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageSoeInitCmdEditNoCmd());
                }
            }

            return true;
        }


        /// <summary>
        /// Add copy link requests of an Ebi file for a slave.
        /// </summary>
        /// <param name="ebiSlave">Ebi configuration for the slave.</param>
        /// <param name="slave">Slave in which the copy links should be added.</param>
        private bool AddCopyLinks(EcEbiSlave ebiSlave, EcSlave slave)
        {
            // Each request links this slave, as the source, to a destination slave of the same
            // device that is found by its station address.
            foreach (Dictionary<string, string> entry in ebiSlave.CopyLinks.DataToAdd)
            {
                uint dstSlaveAddress;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementCopyLinkAdd(), Messages.AttributeDeviceAddress(), false, out dstSlaveAddress))
                    return false;

                // The destination is found because ImportFile gave every slave its final address
                // before any ImportSlave call; an unknown address fails the import.
                EcSlave destEcSlave = slave.Device.Slaves.FirstOrDefault(tmpSlave => tmpSlave.Address == dstSlaveAddress);
                if (destEcSlave == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageCopyLinkAddSlaveNotFound());
                    return false;
                }

                uint bitSizeToCopy;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementCopyLinkAdd(), Messages.AttributeBitSize(), false, out bitSizeToCopy))
                    return false;

                // retrieve source pdo info as EcDeviceCfgSlaveToSlave.PdoInfo
                EcDeviceCfgSlaveToSlave.PdoInfo srcPdoInfo = ImportHelperCreatePdoInfoFromEbi(ebiSlave, entry, Messages.CopyLinkSource());

                // only for group pdo mappings: retrieve destination pdo info as EcDeviceCfgSlaveToSlave.PdoInfo
                EcDeviceCfgSlaveToSlave.PdoInfo dstPdoInfo = ImportHelperCreatePdoInfoFromEbi(ebiSlave, entry, Messages.CopyLinkDestination());

                // The PDO-info form is used only when both source and destination PDO data are
                // present. If only one of them is present, the request falls through to the bit
                // offset form, which needs both offsets.
                if (srcPdoInfo != null && dstPdoInfo != null)
                {
                    bool bVisible;
                    // The visibility flag is optional, and false is used when it cannot be read.
                    if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, entry, Messages.ElementCopyLinkAdd(), Messages.AttributeCopyLinkIsVisible(), true, out bVisible))
                        slave.Device.SlaveToSlaveData.ApplyLinkWithPdoInfo(slave, destEcSlave, srcPdoInfo, dstPdoInfo, bitSizeToCopy, bVisible);
                    else
                        slave.Device.SlaveToSlaveData.ApplyLinkWithPdoInfo(slave, destEcSlave, srcPdoInfo, dstPdoInfo, bitSizeToCopy, false);
                    continue;
                }

                // read source pdo entry
                uint srcPdoEntryOffset;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementCopyLinkAdd(), Messages.AttributeCopyLinkSrcBitOffset(), false, out srcPdoEntryOffset))
                    return false;

                // read destination pdo entry
                uint dstPdoEntryOffset;
                // In the bit offset form both offsets are required. ApplyLink then receives them
                // without PDO data and with the visibility flag false.
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entry, Messages.ElementCopyLinkAdd(), Messages.AttributeCopyLinkDstBitOffset(), false, out dstPdoEntryOffset))
                    return false;

                // apply link
                slave.Device.SlaveToSlaveData.ApplyLink(slave, destEcSlave, srcPdoEntryOffset, dstPdoEntryOffset, null, null, bitSizeToCopy, false);
            }

            return true;
        }

        /// <summary>
        /// Create an EcDeviceCfgSlaveToSlave.PdoInfo object from Ebi data.
        /// </summary>
        /// <param name="ebiNode">Ebi configuration node.</param>
        /// <param name="hashtable">Hashtable with data to be loaded.</param>
        /// <param name="keyRoot">Prefix of the hashtable keys.</param>
        /// <returns>Created EcDeviceCfgSlaveToSlave.PdoInfo object, if data is available, otherwise null.</returns>
        private EcDeviceCfgSlaveToSlave.PdoInfo ImportHelperCreatePdoInfoFromEbi(EcEbiNode ebiNode, Dictionary<string, string> hashtable, string keyRoot)
        {
            // we need at least the pdo index

            uint pdoIndex;
            // Every key is the prefix followed by the attribute name, so one entry can hold
            // separate source and destination data. Without the PDO index key, the method returns
            // null and reads nothing else.
            if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiNode, hashtable, Messages.ElementCopyLinkAdd(), keyRoot + Messages.AttributePdoIndex(), true, out pdoIndex))
                return null;

            // we found the index... so we are continue creating the pdo info

            EcDeviceCfgSlaveToSlave.PdoInfo pdoInfo = new EcDeviceCfgSlaveToSlave.PdoInfo
            {
                PdoIndex = pdoIndex
            };

            // try to get pdo entry index and sub index
            uint tmpUint;
            // Entry index, subindex and alias offset are each optional and set only when read;
            // missing ones keep the PdoInfo defaults.
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiNode, hashtable, Messages.ElementCopyLinkAdd(), keyRoot + Messages.AttributeEntryIndex(), true, out tmpUint))
                pdoInfo.PdoEntryIndex = tmpUint;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiNode, hashtable, Messages.ElementCopyLinkAdd(), keyRoot + Messages.AttributeEntrySubIndex(), true, out tmpUint))
                pdoInfo.PdoEntrySubIndex = tmpUint;

            // try to get alias offset
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiNode, hashtable, Messages.ElementCopyLinkAdd(), keyRoot + Messages.AttributeAliasOffset(), true, out tmpUint))
                pdoInfo.AliasOffset = tmpUint;

            return pdoInfo;
        }

        #region Eoe

        /// <summary>
        /// Apply importable Eoe settings.
        /// </summary>
        /// <param name="ebiSlave">The Ebi slave configuration.</param>
        /// <param name="slave">The device configuration slave</param>
        /// <returns>True, if the parameterization could be imported.</returns>
        private bool ImportEoeSettings(EcEbiSlave ebiSlave, EcSlave slave)
        {
            // Slaves without EoE support are skipped with success.
            if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.EEoe))
                return true;

            // The slave's current settings object is changed field by field, so every value the
            // file omits keeps its current setting when the object is written back at the end.
            EcSlaveCfgEoe.EoeSettings oldConfig = slave.EoeData.Settings;

            // The virtual switch port: true, we want to use it
            // if the element does not exist, the device configuration is not changed
            bool portEnabled;
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoePortEnabled(), true, out portEnabled))
                oldConfig.VirtualSwitchPortEnabled = portEnabled;

            // mac address
            string macAddressAndOptionalA;
            if (EcEniBuilderConfig.ReadValue(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoeMacAddress(), true, out macAddressAndOptionalA))
            {
                // The generated marker from Messages switches the slave to a MAC address derived
                // from its station address, written into the existing MacAddress array.
                if (macAddressAndOptionalA.Equals(Messages.ElementEoeMacAddressGeneratedValue()))
                {
                    oldConfig.UserdefinedMacAddress = false;
                    EcEniEngine.EcEoEHelper.GenerateDefaultMacAddress(slave.Address, oldConfig.MacAddress);
                }
                else
                {
                    oldConfig.UserdefinedMacAddress = true;

                    byte[] interpretedMacAddress = EcEniEngine.EcEoEHelper.MacAddressFromString(macAddressAndOptionalA);
                    // Anything other than exactly six parsed bytes fails the import.
                    if (interpretedMacAddress == null || interpretedMacAddress.Length != 6)
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.ElementEoeMacAddressMessageNotGenerated());
                        return false;
                    }

                    // The parsed bytes are copied into the existing array one by one instead of
                    // replacing the array.
                    for (int iPos = 0; iPos < oldConfig.MacAddress.Length; iPos++)
                    {
                        oldConfig.MacAddress[iPos] = interpretedMacAddress[iPos];
                    }
                }
            }

            bool timeStampSupported;
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoeSupportTimeStamp(), true, out timeStampSupported))
                oldConfig.TimeStampSupported = timeStampSupported;

            bool ipAssigned;
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoeIpAssigned(), true, out ipAssigned))
                oldConfig.IpAddressAssigned = ipAssigned;

            bool setIpRequest;
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoeSetIpRequest(), true, out setIpRequest))
                oldConfig.EoESetIpRequest = setIpRequest;

            string ipAddressString;
            if (EcEniBuilderConfig.ReadValue(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoeIpAddress(), true, out ipAddressString))
            {
                System.Net.IPAddress ipAddress;
                // Each address field is checked with IPAddress.TryParse and stored as the parsed
                // address's ToString text rather than as written. An unparseable value fails the
                // import, and the same holds for the subnet mask, the gateway and the DNS server
                // below.
                if (!System.Net.IPAddress.TryParse(ipAddressString, out ipAddress))
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.ElementEoeIpInvalidMessage());
                    return false;
                }
                oldConfig.IpAddress = ipAddress.ToString();
            }

            string subnetMaskString;
            if (EcEniBuilderConfig.ReadValue(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoeSubnetMask(), true, out subnetMaskString))
            {
                System.Net.IPAddress subnetMask;
                if (!System.Net.IPAddress.TryParse(subnetMaskString, out subnetMask))
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.ElementEoeSubnetMaskInvalidMessage());
                    return false;
                }
                oldConfig.SubnetMask = subnetMask.ToString();
            }

            string defaultGatewayString;
            if (EcEniBuilderConfig.ReadValue(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoeDefaultGateway(), true, out defaultGatewayString))
            {
                System.Net.IPAddress defaultGateway;
                if (!System.Net.IPAddress.TryParse(defaultGatewayString, out defaultGateway))
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.ElementEoeDefaultGatewayInvalidMessage());
                    return false;
                }
                oldConfig.DefaultGateway = defaultGateway.ToString();
            }

            string dnsServerIpAddressString;
            if (EcEniBuilderConfig.ReadValue(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoeDnsServerIpAdress(), true, out dnsServerIpAddressString))
            {
                System.Net.IPAddress dnsServerIpAddress;
                if (!System.Net.IPAddress.TryParse(dnsServerIpAddressString, out dnsServerIpAddress))
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.ElementEoeDnsIpInvalidMessage());
                    return false;
                }
                oldConfig.DnsServerIpAddress = dnsServerIpAddress.ToString();
            }

            string dnsName;
            // The DNS name is stored as text without any check.
            if (EcEniBuilderConfig.ReadValue(ebiSlave, ebiSlave.Eoe, Messages.ElementEoe(), Messages.ElementEoeDnsName(), true, out dnsName))
                oldConfig.DnsName = dnsName;

            // save the current config to the device
            slave.EoeData.Write(oldConfig);
            return true;
        }

        #endregion Eoe

        /// <summary>
        /// Apply importable device settings.
        /// </summary>
        /// <param name="ebiSlave">The Ebi slave configuration.</param>
        /// <param name="slave">The device configuration slave</param>
        /// <returns>True, if the parameterization could be imported.</returns>
        private bool ImportSettings(EcEbiSlave ebiSlave, EcSlave slave)
        {
            // write all data in one rush, to avoid unnecessary data access
            bool hasChanged = false;

            bool useLrdLwr;
            // Every setting in this method is optional: only settings present in the file change,
            // and each one found sets hasChanged.
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsUseLrdLwr(), true, out useLrdLwr))
            {
                // The value is stored only when the slave supports it, but hasChanged is set
                // either way, so an unsupported value still leads to the write at the end.
                if (slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.EVarUseLrdLwrSupported))
                    slave.SettingsData.Settings.UseLrdLwr = useLrdLwr;
                hasChanged = true;
            }

            bool compVendor;
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsCompVendor(), true, out compVendor))
            {
                slave.SettingsData.Settings.CheckVendorId = compVendor;
                hasChanged = true;
            }

            bool compProdCode;
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsCompProdCode(), true, out compProdCode))
            {
                slave.SettingsData.Settings.CheckProductCode = compProdCode;
                hasChanged = true;
            }

            string compRevisionNo;
            if (EcEniBuilderConfig.ReadValue(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsCompRevNo(), true, out compRevisionNo))
            {
                // The revision check arrives as text and is turned into the check setting by
                // ConvertCheckType.
                slave.SettingsData.Settings.CheckRevisionNo = EcEniBuilderConfig.ConvertCheckType(compRevisionNo);
                hasChanged = true;
            }

            bool compSerial;
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsCompSerialNumber(), true, out compSerial))
            {
                slave.SettingsData.Settings.CheckSerialNo = compSerial;
                hasChanged = true;
            }

            uint configStationAlias;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsConfigStationAlias(), true, out configStationAlias))
            {
                // The alias is cast to ushort, which keeps only its low 16 bits.
                slave.SettingsData.Settings.IdentificationAdo = (ushort) configStationAlias;
                hasChanged = true;
            }

            uint wdMultiplier;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsWdDivider(), true, out wdMultiplier))
            {
                slave.SettingsData.Settings.WatchdogMultiplier = wdMultiplier;
                hasChanged = true;
            }

            uint pdiWd;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsPdiWd(), true, out pdiWd))
            {
                slave.SettingsData.Settings.PdiWatchdog = pdiWd;
                hasChanged = true;
            }

            uint smWd;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsSmWd(), true, out smWd))
            {
                slave.SettingsData.Settings.SmWatchdog = smWd;
                hasChanged = true;
            }

            bool distributedClocks;
            if (EcEniBuilderConfig.ReadValueAsBoolean(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsDistributedClock(), true, out distributedClocks))
            {
                slave.SettingsData.Settings.ActivatedAsPotentialRefClock = distributedClocks;
                hasChanged = true;
            }

            uint timeMailbox;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsTimeMb(), true, out timeMailbox))
            {
                slave.SettingsData.Settings.MailboxAccessTimout = timeMailbox;
                hasChanged = true;
            }

            uint timePreOp;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsTimePreOp(), true, out timePreOp))
            {
                slave.SettingsData.Settings.PreopTimeout = timePreOp;
                hasChanged = true;
            }

            uint timeSafeOp;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsTimeSafeOp(), true, out timeSafeOp))
            {
                slave.SettingsData.Settings.SafeopOpTimeout = timeSafeOp;
                hasChanged = true;
            }

            uint timeBackInit;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsTimeBackInit(), true, out timeBackInit))
            {
                slave.SettingsData.Settings.BackToInitTimeout = timeBackInit;
                hasChanged = true;
            }

            uint timeBackSafeOp;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsTimeBackSafeOp(), true, out timeBackSafeOp))
            {
                slave.SettingsData.Settings.BackToSafeopTimeout = timeBackSafeOp;
                hasChanged = true;
            }

            uint mailOutB;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsMailOutBSize(), true, out mailOutB))
            {
                slave.SettingsData.Settings.MailBoxOutputSize = mailOutB;
                hasChanged = true;
            }

            uint mailInB;
            if (EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiSlave.Settings, Messages.ElementSettings(), Messages.ElementSettingsMailInBSize(), true, out mailInB))
            {
                slave.SettingsData.Settings.MailBoxInputSize = mailInB;
                hasChanged = true;
            }

            // A single write with the flag false covers all changed settings; if nothing was
            // found, nothing is written.
            if (hasChanged)
                slave.SettingsData.Write(slave.SettingsData.Settings, false);

            return true;
        }

        /// <summary>
        /// Configure gateway type specific parameters for the given slave.
        /// </summary>
        /// <param name="ebiSlave">The Ebi slave configuration.</param>
        /// <param name="slave">The device configuration slave</param>
        /// <returns>True, if the parameterization could be imported.</returns>
        private bool SetupGateways(EcEbiSlave ebiSlave, EcSlave slave)
        {
            // Gateways are set up in list order, and the first one that fails stops the rest and
            // fails the slave import.
            foreach (EcGateway gateway in slave.Gateways.Gateways)
            {
                if (!SetupGateway(ebiSlave, gateway))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Configure type specific parameters for the given gateway.
        /// </summary>
        /// <param name="ebiSlave">The Ebi slave configuration.</param>
        /// <param name="gateway">The gateway configuration</param>
        /// <returns>True, if the parameterization could be imported.</returns>
        private bool SetupGateway(EcEbiSlave ebiSlave, EcGateway gateway)
        {
            // process CoE gateway settings (if any)
            if (ebiSlave.TypeSpecific.Settings.Count > 0)
            {
                // A gateway without object dictionary configuration support fails here without a
                // logged reason.
                if (!gateway.GatewayIsSupported(EcEniEngine.EcEniGatewayDevice.EGatewayFeature.EOdCfg))
                    return false;

                // For this gateway type, the slot module interface is switched on before its
                // dictionary entries are read.
                if (gateway is EcGatewayEl67310010)
                {
                    ((EcGatewayEl67310010)gateway).SlotModuleInterface = true;
                }

                // All entries are read once, changed in memory by WriteOdSubEntry for each
                // setting, and stored together by WriteOdEntries after the loop.
                List<EcEniEngine.EcEniGatewayDevice.OdEntry> gatewayOdEntries = gateway.ReadOdEntries();
                if (gatewayOdEntries == null)
                    return false;

                foreach (Dictionary<string, string> hashTableEntry in ebiSlave.TypeSpecific.Settings)
                {
                    string entryName, subEntryName;
                    if (!EcEniBuilderConfig.ReadValue(ebiSlave, hashTableEntry, Messages.DestGatewaySettings(), Messages.AttributeName(), false, out entryName))
                        return false;
                    if (!EcEniBuilderConfig.ReadValue(ebiSlave, hashTableEntry, Messages.DestGatewaySettings(), Messages.ElementSettingsSubName(), false, out subEntryName))
                        return false;

                    string valueName;
                    // A setting without a value uses the empty-value text from Messages.
                    if (!EcEniBuilderConfig.ReadValue(ebiSlave, hashTableEntry, Messages.DestGatewaySettings(), Messages.ElementSettingsValue(), true, out valueName))
                        valueName = Messages.ElementSettingsValueEmptyValue();

                    // Entry and sub-entry names are compared exactly, case included; an unknown
                    // entry or sub-entry fails the import.
                    EcEniEngine.EcEniGatewayDevice.OdEntry odEntry = gatewayOdEntries.FirstOrDefault(tmpOdEntry => tmpOdEntry.Name.Equals(entryName));
                    if (odEntry == null)
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageGwParameterSetNotSupported());
                        return false;
                    }

                    EcEniEngine.EcEniGatewayDevice.OdSubEntry odSubEntry = odEntry.SubEntries.FirstOrDefault(tmpOdSubEntry => tmpOdSubEntry.Name.Equals(subEntryName));
                    if (odSubEntry == null)
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageGwParameterSetNotSupportedSub());
                        return false;
                    }

                    if (!gateway.WriteOdSubEntry(gatewayOdEntries, odSubEntry, valueName))
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageGwParameterSetNotSupportedFailed());
                        return false;
                    }
                }

                // write EEPROM
                if (!gateway.WriteOdEntries(gatewayOdEntries, false))
                {
                    EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageGwParameterSetNotSupportedWriteEeprom());
                    return false;
                }
            }

            // process inputs (if any)
            if (ebiSlave.TypeSpecific.Inputs.Count > 0)
            {
                // Slot module inputs need the ESmf feature; without it the import fails without a
                // logged reason.
                if (!gateway.GatewayIsSupported(EcEniEngine.EcEniGatewayDevice.EGatewayFeature.ESmf))
                    return false;

                foreach (Dictionary<string, string> hashTableEntry in ebiSlave.TypeSpecific.Inputs)
                {
                    // The slot module data is read again for each input, so the search for a free
                    // slot sees the modules applied in earlier passes.
                    EcEniEngine.EcEniGatewayDevice.GatewaySlotModuleData config = gateway.ReadSlotModuleData();
                    if (config == null)
                        return false;

                    string slotName;
                    if (!EcEniBuilderConfig.ReadValue(ebiSlave, hashTableEntry, Messages.ElementSlotModuleInput(), Messages.AttributeName(), false, out slotName))
                        return false;

                    string slotModuleIdent;
                    if (!EcEniBuilderConfig.ReadValue(ebiSlave, hashTableEntry, Messages.ElementSlotModuleInput(), Messages.AttributeType(), false, out slotModuleIdent))
                        return false;

                    // take the first slot that has no module assigned yet
                    EcEniEngine.EcEniGatewayDevice.GatewaySlot slot = config.Slots.FirstOrDefault(tmpSlot => config.Pairs.All(pair => pair.Key.Index != tmpSlot.Index));
                    // The slot taken is the first one in config.Slots whose index is not the key
                    // of any pair; when every slot already has a module, the import fails.
                    if (slot == null)
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageSmfGwInputNoSlot());
                        return false;
                    }

                    // The true flag asks FindModuleEntry for an input module; outputs pass false.
                    EcEniEngine.EcEniGatewayDevice.GatewayModuleEntry newModuleEntry = EcEniEngine.EcEniGatewayDevice.FindModuleEntry(config, slotModuleIdent, true);
                    if (newModuleEntry == null)
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageSmfGwInputNoModule());
                        return false;
                    }

                    // ApplySlot puts the module into the chosen slot; a failure is logged and
                    // fails the import.
                    if (!gateway.ApplySlot(slot, newModuleEntry))
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageSmfGwInputApplyFailed());
                        return false;
                    }
                }
            }

            // process outputs (if any)
            if (ebiSlave.TypeSpecific.Outputs.Count > 0)
            {
                // Outputs run after all inputs and in the same way, so they fill the slots the
                // inputs left free.
                if (!gateway.GatewayIsSupported(EcEniEngine.EcEniGatewayDevice.EGatewayFeature.ESmf))
                    return false;

                foreach (Dictionary<string, string> hashTableEntry in ebiSlave.TypeSpecific.Outputs)
                {
                    EcEniEngine.EcEniGatewayDevice.GatewaySlotModuleData config = gateway.ReadSlotModuleData();
                    if (config == null)
                        return false;

                    string slotName;
                    if (!EcEniBuilderConfig.ReadValue(ebiSlave, hashTableEntry, Messages.ElementSlotModuleOutput(), Messages.AttributeName(), false, out slotName))
                        return false;

                    string slotModuleIdent;
                    if (!EcEniBuilderConfig.ReadValue(ebiSlave, hashTableEntry, Messages.ElementSlotModuleOutput(), Messages.AttributeType(), false, out slotModuleIdent))
                        return false;

                    // take the first slot that has no module assigned yet
                    EcEniEngine.EcEniGatewayDevice.GatewaySlot slot = config.Slots.FirstOrDefault(tmpSlot => config.Pairs.All(pair => pair.Key.Index != tmpSlot.Index));
                    if (slot == null)
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageSmfGwOutputNoSlot());
                        return false;
                    }

                    EcEniEngine.EcEniGatewayDevice.GatewayModuleEntry newModuleEntry = EcEniEngine.EcEniGatewayDevice.FindModuleEntry(config, slotModuleIdent, false);
                    if (newModuleEntry == null)
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageSmfGwOutputNoModule());
                        return false;
                    }

                    if (!gateway.ApplySlot(slot, newModuleEntry))
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageSmfGwOutputApplyFailed());
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Import slave groups from a device configuration.
        /// </summary>
        /// <param name="ebiDevice">Device configuration to be imported.</param>
        /// <returns>True, if import was successful, false otherwise.</returns>
        private bool MergeGroups(EcEbiDevice ebiDevice)
        {
            // Groups are added to the device's existing groups; nothing is cleared first.
            if (ebiDevice.Groups.Count > 0)
            {
                foreach (Dictionary<string, string> entry in ebiDevice.Groups)
                {
                    // A group without members is logged and skipped, and the method still returns
                    // true.
                    if (!entry.ContainsKey(Messages.GroupMembers()))
                    {
                        EcEniBuilderConfig.LogError(ebiDevice, string.Format(Messages.GroupMessageNoMembers(), ebiDevice.Groups.IndexOf(entry)));
                    }
                    else
                    {
                        EcDeviceCfgGroups.Group newGroup = new EcDeviceCfgGroups.Group();

                        if (entry.ContainsKey(Messages.AttributeName()))
                            newGroup.Name = entry[Messages.AttributeName()];

                        if (entry.ContainsKey(Messages.AttributeId()))
                        {
                            // A uint.MaxValue result from ParseHexInt is treated as unparseable,
                            // so the group is logged and skipped; a valid id is cast to ushort.
                            uint tempTaskId = EcEniEngine.EcXmlUtility.ParseHexInt(entry[Messages.AttributeId()]);
                            if (tempTaskId == uint.MaxValue)
                            {
                                EcEniBuilderConfig.LogError(ebiDevice, string.Format(Messages.GroupMessageInvalidTaskId(), ebiDevice.Groups.IndexOf(entry)));
                                continue;
                            }
                            newGroup.TaskId = (ushort) tempTaskId;
                        }

                        uint pdiInOffset, pdiOutOffset;
                        // The offsets pin the group only when both are present and parse; with
                        // just one of them, the group stays unpinned.
                        if (entry.ContainsKey(Messages.GroupPdiInOffset()) &&
                            entry.ContainsKey(Messages.GroupPdiOutOffset()))
                        {
                            pdiInOffset = EcEniEngine.EcXmlUtility.ParseHexInt(entry[Messages.GroupPdiInOffset()]);
                            if (pdiInOffset == uint.MaxValue)
                            {
                                EcEniBuilderConfig.LogError(ebiDevice, string.Format(Messages.GroupMessageInvalidInOffset(), ebiDevice.Groups.IndexOf(entry)));
                                continue;
                            }

                            pdiOutOffset = EcEniEngine.EcXmlUtility.ParseHexInt(entry[Messages.GroupPdiOutOffset()]);
                            if (pdiOutOffset == uint.MaxValue)
                            {
                                EcEniBuilderConfig.LogError(ebiDevice, string.Format(Messages.GroupMessageInvalidOutOffset(), ebiDevice.Groups.IndexOf(entry)));
                                continue;
                            }

                            newGroup.PinGroup = true;
                            newGroup.PdiInOffset = pdiInOffset;
                            newGroup.PdiOutOffset = pdiOutOffset;
                        }

                        if (entry.ContainsKey(Messages.GroupConfigStationAlias()))
                        {
                            // The station alias becomes the group's identification value, cut to
                            // 16 bits.
                            uint configStationAlias = EcEniEngine.EcXmlUtility.ParseHexInt(entry[Messages.GroupConfigStationAlias()]);
                            if (configStationAlias == uint.MaxValue)
                            {
                                EcEniBuilderConfig.LogError(ebiDevice, string.Format(Messages.GroupMessageInvalidStationAlias(), ebiDevice.Groups.IndexOf(entry)));
                                continue;
                            }
                            newGroup.HcIdentificationValue = (ushort) configStationAlias;
                        }

                        // Members are station addresses in hex, separated by semicolons; the first
                        // one is also the address CreateTopology uses to mark the group head.
                        string[] members = entry[Messages.GroupMembers()].Split(';');
                        for (int i = 0; i < members.Length; i++)
                        {
                            string memberStationAddress = members[i];
                            // Each member text is parsed for every slave it is compared with.
                            // Every slave with that address is added by UniqueId, and a text that
                            // matches no slave adds nothing.
                            foreach (EcSlave slave in _device.Slaves.Where(tmpSlave => tmpSlave.Address == EcEniEngine.EcXmlUtility.ParseHexInt(memberStationAddress)))
                            {
                                newGroup.Members.Add(slave.UniqueId);
                            }
                        }

                        _device.GroupsData.Add(newGroup);
                    }
                }
            }

            // Always true, because faulty group entries are only logged.
            return true;
        }

        /// <summary>
        /// Import SyncUnit Pairs from a device configuration.
        /// </summary>
        /// <param name="ebiDevice">Device configuration to be imported.</param>
        /// <returns>True, if import was successful, false otherwise.</returns>
        private bool MergeSyncUnitPairs(EcEbiDevice ebiDevice)
        {
            // Nothing is read or written when the file has no sync unit pairs.
            if (ebiDevice.SyncUnitPairs.Count > 0)
            {
                foreach (Dictionary<string, string> entry in ebiDevice.SyncUnitPairs)
                {
                    uint masterSm;
                    uint deviceAddress;

                    // Both the sync unit id and the slave address must read as hex; an entry
                    // lacking either is skipped and the loop goes on.
                    if (EcEniBuilderConfig.ReadValueAsHexInt(ebiDevice, entry, Messages.ElementSyncUnitPair(), Messages.AttributeSyncUnitId(), false, out masterSm) &&
                        EcEniBuilderConfig.ReadValueAsHexInt(ebiDevice, entry, Messages.ElementSyncUnitPair(), Messages.AttributeDeviceAddress(), false, out deviceAddress))
                    {
                        if (entry.ContainsKey(Messages.AttributeSmIndex()))
                        {
                            EcSlave slave = _device.Slaves.FirstOrDefault(tmpSlave => tmpSlave.Address == deviceAddress);
                            // With a sync manager index, the slave must exist and its sync unit
                            // count must not be below that index. Example: a slave with two sync
                            // units passes for indexes up to 2 and fails for 3.
                            if (slave == null ||  slave.PdosData.SyncUnits.Count < EcEniEngine.EcXmlUtility.ParseUint(entry[Messages.AttributeSmIndex()]))
                            {
                                EcEniBuilderConfig.LogError(ebiDevice, Messages.SyncUnitPairMessageMissingPair(), ebiDevice.SyncUnitPairs.IndexOf(entry));
                                continue;
                            }
                        }

                        EcDeviceCfgCyclicTasks.SyncUnitPair suPair = new EcDeviceCfgCyclicTasks.SyncUnitPair
                        {
                            SyncUnit = masterSm,
                            SlaveAddress = deviceAddress
                        };

                        // Without a sync manager index, SlaveSu keeps its default value.
                        if (entry.ContainsKey(Messages.AttributeSmIndex()))
                            suPair.SlaveSu = (int) EcEniEngine.EcXmlUtility.ParseUint(entry[Messages.AttributeSmIndex()]);

                        // cleanup
                        foreach (EcDeviceCfgCyclicTasks.SyncUnitPair tmpPair in _device.CyclicTasksData.SyncUnitPairs.Where(tmpPair => tmpPair.SlaveAddress == suPair.SlaveAddress && tmpPair.SlaveSu == suPair.SlaveSu).ToList())
                        {
                            // Any existing pair for the same slave address and slave sync unit is
                            // removed before the new one is added, so each pair replaces its older
                            // counterpart. ToList takes a snapshot, so the removal does not change
                            // the collection the query is still reading.
                            _device.CyclicTasksData.SyncUnitPairs.Remove(tmpPair);
                        }

                        _device.CyclicTasksData.SyncUnitPairs.Add(suPair);
                    }
                }

                // the cyclic tasks data has to be written, otherwise the data will not be refreshed
                _device.CyclicTasksData.Write(_device.CyclicTasksData.MasterSyncUnits, _device.CyclicTasksData.SyncUnitPairs, false);
            }

            return true;
        }

        /// <summary>
        /// Import device-to-device copy links from a device configuration.
        /// </summary>
        /// <param name="ebiDevice">The device with the copy links to import.</param>
        /// <returns>True, if successfull.</returns>
        private bool MergeCopyLinks(EcEbiDevice ebiDevice)
        {
            // Each device copy link joins a trace variable of the device to a slave; a faulty
            // entry is logged and skipped.
            foreach (Dictionary<string, string> entry in ebiDevice.CopyLinks)
            {
                uint varIndex;
                // The source id is a zero-based position in the trace variable list that
                // MergeDevice built, so it depends on the file order of the trace variables.
                // Example: with three variables, ids 0 to 2 are valid and 3 is rejected.
                if (EcEniBuilderConfig.ReadValueAsHexInt(ebiDevice, entry, Messages.ElementCopyLinkSource(), Messages.DeviceCopyLinkSrcVarId(), false, out varIndex))
                {
                    if (varIndex >= _device.TraceData.Variables.Count)
                    {
                        EcEniBuilderConfig.LogError(ebiDevice, Messages.CopyLinkMessageUnknownVarId(), ebiDevice.CopyLinks.IndexOf(entry));
                        continue;
                    }

                    EcDeviceCfgTraceData.Variable variable = _device.TraceData.Variables[(int) varIndex];
                    uint dstAddress;
                    if (EcEniBuilderConfig.ReadValueAsHexInt(ebiDevice, entry, Messages.ElementCopyLinkSource(), Messages.DeviceCopyLinkDstAddress(), false, out dstAddress))
                    {
                        EcSlave slave = _device.Slaves.FirstOrDefault(tmpSlave => tmpSlave.Address == dstAddress);
                        if (slave == null)
                        {
                            EcEniBuilderConfig.LogError(ebiDevice, Messages.CopyLinkMessageUnknownSlave(), ebiDevice.CopyLinks.IndexOf(entry));
                            continue;
                        }

                        // The source PdoInfo carries the variable's position as its PDO index.
                        EcDeviceCfgSlaveToSlave.PdoInfo srcPdoInfo = new EcDeviceCfgSlaveToSlave.PdoInfo
                        {
                            PdoIndex = varIndex
                        };

                        // The destination data uses the same prefixed keys as slave copy links,
                        // and here it is required.
                        EcDeviceCfgSlaveToSlave.PdoInfo dstPdoInfo = ImportHelperCreatePdoInfoFromEbi(ebiDevice, entry, Messages.CopyLinkDestination());
                        if (dstPdoInfo == null)
                        {
                            EcEniBuilderConfig.LogError(ebiDevice, Messages.CopyLinkMessageNoDestination(), ebiDevice.CopyLinks.IndexOf(entry));
                            continue;
                        }

                        // No source slave is passed; the bit size comes from the trace variable,
                        // and the link is created visible.
                        _device.SlaveToSlaveData.ApplyLinkWithPdoInfo(null, slave, srcPdoInfo, dstPdoInfo, variable.BitSize, true);
                    }
                }
            }

            return true;
        }

        #region SlaveHelper

        /// <summary>
        /// Helper method handling all fixed and slave to slave related pdo and pdo entry index conversions.
        /// The indices are relocated using the slot and module data of the modular gateway. If no relocation
        /// is required, the indices stay unchanged.
        /// </summary>
        /// <returns>True, if the index calculation was successful.</returns>
        private bool SlaveGetToSlaveExtPdoIndex(Dictionary<string, string> ebiConfig, string elementPdoRoot, EcSlave slave, EcEbiSlave ebiSlave, ref uint pdoIndex, ref uint pdoEntryIndex, bool bAcceptInvalid = false)
        {
            // Relocation applies only to slaves with CoE PDO configuration support and an MDP
            // gateway; otherwise both indexes stay as read and the call succeeds.
            if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoePdoConfig))
                return true;

            EcGatewayMdp gw = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (gw == null)
                return true;

            uint slotModulePairIndex;
            // The slot-module pair attribute is optional; without it, the indexes already refer to
            // the slave itself.
            if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiConfig, elementPdoRoot, Messages.AttributePdoSlotModulePairIdx(), true, out slotModulePairIndex))
                return true;        // no slot module belonging to the entry, so no relocation is required

            // The attribute value is matched against the slot numbers of the gateway's slot-module
            // pairs.
            EcGatewayMdp.SlotModule targetSlotModule = gw.SlotModulePairs.FirstOrDefault(tmp => tmp.Slot.Nr == slotModulePairIndex);
            if (targetSlotModule == null)
            {
                EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageModuleRelative2GW());
                return false;
            }

            // Failures of FindSlot or FindModuleEntry return false without a logged reason.
            EcGatewayMdp.Slot slot = gw.FindSlot(targetSlotModule.Slot.Nr);
            if (slot == null)
                return false;

            EcGatewayMdp.ModuleEntry module = gw.FindModuleEntry(targetSlotModule.ModuleEntry.ModuleIdent);
            if (module == null)
                return false;

            // The engine relocates the PDO index using the slot and its module entry; a result of
            // 0 is treated as invalid and fails the request.
            uint resultPdoIndex = EcEniEngine.EcEniGatewayMdp.RelocatePdoIndex(slot.GetEniSlot(), module.GetEniModuleEntry(), pdoIndex);
            if (resultPdoIndex == 0)
            {
                EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoIndexInvalid());
                return false;
            }

            uint resultPdoEntryIndex = 0;
            // An entry index of 0 skips entry relocation and stays 0, which is why callers that
            // only have a PDO index pass a zero entry index.
            if (pdoEntryIndex > 0)      // only calc the pdo entry index if the initially set index is not 0
            {
                // Entry relocation uses the PDO index as read, not the relocated one.
                resultPdoEntryIndex = EcEniEngine.EcEniGatewayMdp.RelocatePdoEntryIndex(slot.GetEniSlot(), module.GetEniModuleEntry(), pdoIndex, pdoEntryIndex);
                if (resultPdoEntryIndex == 0)
                {
                    if (!bAcceptInvalid)
                    {
                        EcEniBuilderConfig.LogError(ebiSlave, Messages.MessagePdoEntryIndexInvalid());
                        return false;
                    }

                    // keep the initially set pdo entry index
                    resultPdoEntryIndex = pdoEntryIndex;
                }
            }

            // Both ref values are written only at the end, so after any failure the caller's
            // indexes are unchanged.
            pdoIndex = resultPdoIndex;
            pdoEntryIndex = resultPdoEntryIndex;

            return true;
        }

        /// <summary>
        /// Helper method handling the init command index conversion.
        /// The index is relocated using the slot and module data of the modular gateway. If no relocation
        /// is required, the index stays unchanged.
        /// </summary>
        /// <returns>True, if the index calculation was successful.</returns>
        private bool SlaveGetToSlaveExtInitCmdIndex(Dictionary<string, string> ebiConfig, string elementPdoRoot, EcSlave slave, EcEbiSlave ebiSlave, ref uint cmdIndex)
        {
            // Same conditions as the PDO helper: without CoE PDO configuration support, an MDP
            // gateway or the pair attribute, the index stays unchanged and the call succeeds.
            if (!slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoePdoConfig))
                return true;

            EcGatewayMdp gw = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (gw == null)
                return true;

            uint slotModulePairIndex;
            if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, ebiConfig, elementPdoRoot, Messages.AttributePdoSlotModulePairIdx(), true, out slotModulePairIndex))
                return true;        // no slot module belonging to the entry, so no relocation is required

            EcGatewayMdp.SlotModule targetSlotModule = gw.SlotModulePairs.FirstOrDefault(tmp => tmp.Slot.Nr == slotModulePairIndex);
            if (targetSlotModule == null)
            {
                EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageInitCmdModuleRelative2GW());
                return false;
            }

            EcGatewayMdp.Slot slot = gw.FindSlot(targetSlotModule.Slot.Nr);
            if (slot == null)
                return false;

            EcGatewayMdp.ModuleEntry module = gw.FindModuleEntry(targetSlotModule.ModuleEntry.ModuleIdent);
            if (module == null)
                return false;

            // A relocated value of 0 fails the request; otherwise the caller's index is replaced
            // with the relocated one.
            uint resultCmdIndex = EcEniEngine.EcEniGatewayMdp.RelocateInitCmdIndex(slot.GetEniSlot(), module.GetEniModuleEntry(), cmdIndex);
            if (resultCmdIndex == 0)
            {
                EcEniBuilderConfig.LogError(ebiSlave, Messages.MessageInitCmdIndexInvalid());
                return false;
            }

            cmdIndex = resultCmdIndex;

            return true;
        }

        #endregion SlaveHelper

        /// <summary>
        /// Maps the three known mode texts by exact comparison. Any other text, including null,
        /// gives bus shift, the same result as the bus shift text itself.
        /// </summary>
        public static EcDeviceCfgSettings.SettingsDcMode ParseDcMode(string sMode)
        {
            if (sMode == Messages.ValueDcTypeMasterShift())
                return EcDeviceCfgSettings.SettingsDcMode.EDcModeMasterShift;
            if (sMode == Messages.ValueDcTypeBusShift())
                return EcDeviceCfgSettings.SettingsDcMode.EDcModeBusShift;
            if (sMode == Messages.ValueDcTypeExternalSync())
                return EcDeviceCfgSettings.SettingsDcMode.EDcModeExternalSync;
            return EcDeviceCfgSettings.SettingsDcMode.EDcModeBusShift;
        }

        /// <summary>
        /// Rewrites the slave's PDO list as all input PDOs followed by all output PDOs, each group
        /// in ascending index order. Example: inputs 0x1A01 and 0x1A00 with output 0x1600 become
        /// 0x1A00, 0x1A01, 0x1600.
        /// </summary>
        public void SortPdos(EcSlave slave)
        {
            // Since no specification for the sorting of the Sm channels is given, we do sorting first
            List<EcSlaveCfgPdo.Pdo> pdoInList = slave.PdosData.InputPdos.ToList();
            List<EcSlaveCfgPdo.Pdo> pdoOutList = slave.PdosData.OutputPdos.ToList();

            // List.Sort is not stable, so PDOs that share an index may change their relative
            // order.
            pdoInList.Sort(SortPdo);
            pdoOutList.Sort(SortPdo);

            List<EcSlaveCfgPdo.Pdo> newPdoList = new List<EcSlaveCfgPdo.Pdo>();
            newPdoList.AddRange(pdoInList);
            newPdoList.AddRange(pdoOutList);

            // WritePdos receives the complete reordered list in a single call.
            slave.PdosData.WritePdos(newPdoList);
        }

        /// <summary>
        /// Orders PDOs by ascending index. Comparing instead of subtracting keeps large unsigned
        /// indexes from wrapping into a wrong sign.
        /// </summary>
        private static int SortPdo(EcSlaveCfgPdo.Pdo x, EcSlaveCfgPdo.Pdo y)
        {
            if (x.Index > y.Index)
                return 1;
            else if (x.Index < y.Index)
                return -1;

            return 0;
        }
    }
}
