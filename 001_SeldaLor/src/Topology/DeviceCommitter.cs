/*
 * Converts device configurations and rewrites their change logs. ImportDevices reads an expanded
 * XML file; while the file is read, the nested ConfigXmlLoader collects per-device and per-slave
 * data into a dictionary keyed by ConfigHandle, which is then applied to freshly created EcDevice
 * objects. Several static passes rewrite each device's ChangeLog: Code13 records become
 * store-backed Code27 records, absolute variable offsets become offsets relative to a slave's
 * process image, and PDO entry records are replaced. UpgradeConfiguration, ReindexDeviceGroups and
 * SaveAndVerify serialize the configuration to a byte array, apply changes, check through
 * VerifyEniRoundTrip that each device still generates the same ENI bytes, and reload the saved
 * bytes on failure. ImportFromStream moves a loaded project into V30 devices and can compare the
 * old and new ENI line by line through EniSnapshot.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Text;
using System.Linq;
using System.IO.Compression;
using System.Xml;

using App.Outline;
using SeldaLor.UpgradeV30.SeldaLor.UpgradeV15;
using EcEniEngine;
using V30 = SeldaLor.UpgradeV30.SeldaLor;
using EcSlaveCfgSettings = SeldaLor.EcSlaveCfgSettings;
using static Topology.ChangeLog;

namespace Topology
{
    /// <summary>
    /// Holds no fields of its own; all state lives in the EcConfiguration, EcDevice, DeviceSource
    /// and ConfigXmlLoader objects that the static methods receive or create, so callers control
    /// order and sharing.
    /// </summary>
    internal class DeviceCommitter
    {
        /// <summary>
        /// Loads the devices without any validation.
        /// </summary>
        public static List<EcDevice> ImportDevices(DeviceSource source, Stream stream, string defaultVersion, bool skipConfigExpansions)
        {
            // The expanded XML reader gets its own CoreSession built from two null arguments, and
            // defaultVersion is handed straight to it.
            var expXmlFile = new App.Diagnostics.EcExpandedXmlFile(new App.Engine.CoreSession(null, null), defaultVersion);
            // The filter must be attached before Read. The dictionary lookup further down expects
            // devicesByConfig to hold an entry for every device that GetDevices returns after
            // reading.
            var filter = new ConfigXmlLoader();
            expXmlFile.AddFilter(filter);

            // A failed read returns null rather than an empty list, so callers have to treat null
            // as failure.
            if (!expXmlFile.Read(stream, skipConfigExpansions))
            {
                return null;
            }

            // Devices are built into a new configuration bound to the given source; only devices
            // that pass every step are added to it.
            var ecCfg = EcConfiguration.Create(source);
            foreach (ConfigHandle iDev in expXmlFile.GetDevices())
            {
                // When profiling is active the import stops with null, and every device built so
                // far is discarded with it.
                if (ProfileScope.IsProfiling())
                {
                    return null;
                }

                // The Dictionary indexer throws KeyNotFoundException if the filter never stored
                // data for this handle.
                ConfigXmlLoader.DeviceXmlData extraDevData = filter.devicesByConfig[iDev];

                // Create the device
                EcDevice ecDev = ecCfg.CreateDevice(extraDevData.Emi);
                // The EMI check only raises a warning through the source callback; the device is
                // still imported with the EMI it already has.
                ecDev.Name = iDev.GetName();
                if (!source.EmiManager.VerifyEmi(extraDevData.Emi))
                {
                    source.OnCallback(SeldaLorCode.EWrnDeviceUsesOldEmiFile, new object[] { iDev.GetName() });
                }

                // Slave preparation has to be done in two steps because the copy link can contain a pointer to a slave that has not been created yet
                // Step one - add all slaves to the config with an artificial address
                uint helperAddress = 0x0001;
                // Helper addresses count up from 1 in the order GetSlaves returns, so three XML
                // slaves get 1, 2 and 3. Each slave is copied before its copy state is reset and
                // its address changed, so the objects from GetSlaves keep their own values.
                foreach (EcEniSlave xmlSlave in iDev.GetSlaves())
                {
                    var cfgSlave = xmlSlave.Copy();
                    cfgSlave.ResetCopySlave();
                    cfgSlave.Address = helperAddress++;

                    // A slave is added to the cache only when FindEsiSlaveByContent finds no entry
                    // with equal content, so duplicate content yields a single cache entry.
                    if (ecDev.GetEniEngine().EsiSlaveCache.FindEsiSlaveByContent(cfgSlave) == null)
                    {
                        ecDev.GetEniEngine().EsiSlaveCache.Add(cfgSlave);
                    }
                }
                // The config handle stays locked during slave preparation and the following edits.
                // The failure branch unlocks it before returning null, and the normal path unlocks
                // it only after UpdateDependencies.
                ecDev.GetEniEngine().GetConfigHandle().SetLocked(true);
                // This is the second of the two preparation steps; it runs only after every slave
                // has its helper address in the cache.
                if (!ecDev.GetEniDocument().SetupEniCfgSlavePreparation(iDev, true))
                {
                    ecDev.GetEniEngine().GetConfigHandle().SetLocked(false);
                    return null;
                }

                // XML ENI related changes
                foreach (EcEniSlave slave in ecDev.GetEniEngine().EsiSlaveCache.Get())
                {
                    // Variable data is read before the PDO rewrite so the slave's variables are
                    // loaded when PDOs are written back below.
                    slave.VariablesData.Read();

                    foreach (EcEniSlavePdo.Pdo pdo in slave.PdosData.Pdos)
                    {
                        // The entries are copied into a list, every custom process variable name
                        // is cleared, and the list is written back with the PDO. Imported slaves
                        // therefore start without custom names, which the Code123 records below
                        // may supply again.
                        List<EcEniSlavePdo.PdoEntry> pdoEntries = pdo.PdoEntries.ToList();
                        foreach (var entry in pdoEntries)
                        {
                            entry.CustomProcessVariableName = null;
                        }
                        slave.PdosData.Write(pdo, null, pdoEntries, true);
                    }
                }

                // Settings
                if (extraDevData.Settings.Count > 0)
                {
                    // Both numeric settings are parsed with uint.Parse; the loader stores them as
                    // decimal text from ReadUInt32, so parsing round-trips. Any non-numeric text
                    // would throw here.
                    if (extraDevData.Settings.ContainsKey(Localization.Messages.CycleTimeKey()))
                        ecDev.SettingsData.Settings.CycleTimeUs = uint.Parse(extraDevData.Settings[Localization.Messages.CycleTimeKey()]);
                    if (extraDevData.Settings.ContainsKey(Localization.Messages.InitCmdRetriesKey()))
                        ecDev.SettingsData.Settings.InitCmdsRetries = uint.Parse(extraDevData.Settings[Localization.Messages.InitCmdRetriesKey()]);

                    if (extraDevData.Settings.ContainsKey(Localization.Messages.DcModeKey()))
                    {
                        // The DC mode text is compared against three localized values. Any other
                        // value, including the empty string ReadAdvancedSettings stores when the
                        // attribute is absent, leaves DcMode unchanged.
                        string codeStr = extraDevData.Settings[Localization.Messages.DcModeKey()];
                        if (codeStr.Equals(Localization.Messages.DcModeMasterShift()))
                        {
                            ecDev.SettingsData.Settings.DcMode = EcDeviceCfgSettings.SettingsDcMode.EDcModeMasterShift;
                        }
                        else if (codeStr.Equals(Localization.Messages.DcModeBusShift()))
                        {
                            ecDev.SettingsData.Settings.DcMode = EcDeviceCfgSettings.SettingsDcMode.EDcModeBusShift;
                        }
                        else if (codeStr.Equals(Localization.Messages.DcModeExternalSync()))
                        {
                            ecDev.SettingsData.Settings.DcMode = EcDeviceCfgSettings.SettingsDcMode.EDcModeExternalSync;
                        }
                    }

                    // The three boolean flags are stored as text by ReadAdvancedSettings and
                    // converted with EniFileWriter.ToBool; the empty string appears whenever the
                    // XML attribute was missing.
                    if (extraDevData.Settings.ContainsKey(Localization.Messages.ContinuousRunTimeMeasuringKey()))
                        ecDev.SettingsData.Settings.ContinuousRunTimeMeasuring = EniFileWriter.ToBool(extraDevData.Settings[Localization.Messages.ContinuousRunTimeMeasuringKey()]);
                    if (extraDevData.Settings.ContainsKey(Localization.Messages.SyncWindowMonitoringKey()))
                        ecDev.SettingsData.Settings.SyncWindowMonitoring = EniFileWriter.ToBool(extraDevData.Settings[Localization.Messages.SyncWindowMonitoringKey()]);
                    if (extraDevData.Settings.ContainsKey(Localization.Messages.SystemTime64BitKey()))
                        ecDev.SettingsData.Settings.SystemTime64Bit = EniFileWriter.ToBool(extraDevData.Settings[Localization.Messages.SystemTime64BitKey()]);

                    // Mode, LocalEniFile and the EoE values are applied only inside this block, so
                    // they take effect only when at least one settings key was read. Unset and
                    // Unknown leave the mode unchanged.
                    if (extraDevData.Mode == ConfigXmlLoader.XmlMasterMode.Local)
                    {
                        ecDev.SettingsData.Settings.Mode = EcDeviceCfgSettings.MasterMode.ELocal;
                    }
                    else
                        if (extraDevData.Mode == ConfigXmlLoader.XmlMasterMode.Remote)
                        {
                            ecDev.SettingsData.Settings.Mode = EcDeviceCfgSettings.MasterMode.ERemote;
                        }

                    if(!string.IsNullOrEmpty(extraDevData.LocalEniFile))
                    {
                        ecDev.SettingsData.Settings.LocalEniFile = extraDevData.LocalEniFile;
                    }

                    // Only a true flag is copied, and only then is the connection name taken over;
                    // a false flag keeps the device's existing EoE settings.
                    if (extraDevData.IsEoeUseEndPointDriverSet)
                    {
                        ecDev.SettingsData.Settings.EoeUseEndPointDriver = extraDevData.IsEoeUseEndPointDriverSet;
                        ecDev.SettingsData.Settings.EoeConnectionName = extraDevData.EoeConnectionName;
                    }

                    // Changes made to the Settings object are stored by writing it back through
                    // SettingsData.
                    ecDev.SettingsData.Write(ecDev.SettingsData.Settings, false);
                }

                // Custom properties
                if (extraDevData.CustomProperties.Count > 0)
                {
                    // Device-level custom properties from the XML are loaded only when there are
                    // any, so an empty list does not touch the device's defaults.
                    ecDev.CustomProperties.DeserializeXml(extraDevData.CustomProperties);
                }

                // Custom slaves
                foreach (ConfigXmlLoader.SlaveXmlData extraParam in extraDevData.Slaves)
                {
                    // The same profiling abort as above, checked once per slave entry.
                    if (ProfileScope.IsProfiling())
                    {
                        return null;
                    }

                    // Slave data is matched to a device slave by address, using the PhysAddress
                    // that ReadSlave copied from the ENI slave. Entries with no matching address
                    // are skipped without notice.
                    EcSlave cfgSlave = ecDev.Slaves.FirstOrDefault(device => device.Address == extraParam.PhysAddress);
                    if (cfgSlave != null)
                    {
                        if (extraParam.Properties.Count > 0)
                        {
                            cfgSlave.CustomProperties.DeserializeXml(extraParam.Properties);
                        }

                        foreach (var myVar in extraParam.CustomVariablePropertyName)
                        {
                            // Every occurrence of the prefix is removed from the key, and the rest
                            // must split on ':' into exactly two hex numbers. For example, a rest
                            // of "1A00:3" gives pdoIndex 0x1A00 = 6656 and pdoEntryIndex 3. Keys
                            // in any other shape are ignored.
                            var items = myVar.Key.Replace(Localization.Messages.CustomVariablePrefix(), Localization.Messages.Empty()).Split(':');
                            uint pdoIndex;
                            uint pdoEntryIndex;
                            // TryParse uses HexNumber with the current culture. A failure of
                            // either part drops only this variable, not the slave.
                            if (items.Length == 2 &&
                                UInt32.TryParse(items[0], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out pdoIndex) &&
                                UInt32.TryParse(items[1], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out pdoEntryIndex))
                            {
                                // The custom name becomes a Code123 change log record of slave id,
                                // PDO index, entry index (as int) and name, so it is stored
                                // through the change log rather than on the PDO entry.
                                ecDev.GetChangeLog().AddValues(ChangeKind.Code123, new object[] { cfgSlave.UniqueSlaveId, pdoIndex, (int)pdoEntryIndex, myVar.Value });
                            }
                        }
                    }
                }

                // Dependencies are updated while the handle is still locked and before the device
                // joins the configuration.
                ecDev.UpdateDependencies(false);

                ecDev.GetEniEngine().GetConfigHandle().SetLocked(false);
                ecCfg.AddDevice(ecDev);
            }

            // The returned list holds only devices that reached AddDevice.
            return ecCfg.Devices;
        }

        /// <summary>
        /// Rewrites the custom name keys stored in the custom properties of the devices and their slaves,
        /// and drops the keys that do not have the expected layout.
        /// </summary>
        /// <param name="devices"></param>
        public static void SerializeCustomProperties(IEnumerable<EcDevice> devices)
        {
            // Each device is handled on its own, with one list that holds the device's own
            // properties under key 0 and each slave's properties under its UniqueSlaveId.
            foreach (EcDevice dev in devices)
            {
                List<EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>>> nonInternalData = new List<EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>>>();
                dev.CustomProperties.SerializeToXml(0U, nonInternalData);
                foreach (EcSlave cfgSlave in dev.Slaves)
                {
                    cfgSlave.CustomProperties.SerializeToXml(cfgSlave.UniqueSlaveId,
                                                             nonInternalData);
                }

                foreach (EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>> data in nonInternalData)
                {
                    var remove = new List<EcConfiguration.KeyValue<string, string>>();

                    foreach (var contents in data.Value)
                    {
                        // Only keys starting with the custom name prefix are inspected; all other
                        // properties pass through unchanged.
                        if (contents.Key.StartsWith(Localization.Messages.CustomNamePrefix()))
                        {
                            // A key is kept only if splitting on '@' gives at least three parts
                            // and the second part has at least five ':'-separated fields. For
                            // example, prefix + "n@1:2:3:4:5@z" passes.
                            var items = contents.Key.Split('@');

                            if (items.Length < 3)
                            {
                                remove.Add(contents);
                            }
                            else if (items[1].Split(':').Length < 5)
                            {
                                remove.Add(contents);
                            }
                            else
                            {
                                // A kept key loses its prefix and everything up to and including
                                // the first ':', then gets the prefix again. Tracing prefix +
                                // "n@1:2:3:4:5@z": "n@1:2:3:4:5@z" becomes "2:3:4:5@z", and the
                                // new key is prefix + "2:3:4:5@z".
                                string stripStr = contents.Key.Replace(Localization.Messages.CustomNamePrefix(), Localization.Messages.Empty());
                                string str = stripStr.Substring(stripStr.IndexOf(':') + 1);
                                contents.Key = Localization.Messages.CustomNamePrefix() + str;
                            }
                        }
                    }

                    // Removal happens after the scan because removing from data.Value while
                    // enumerating it would make the foreach throw InvalidOperationException.
                    foreach (var kvpVal in remove)
                    {
                        data.Value.Remove(kvpVal);
                    }
                }

                // The edited lists are loaded back with the same ids used for serialization, 0 for
                // the device and UniqueSlaveId for each slave.
                dev.CustomProperties.DeserializeXml(0U, nonInternalData);
                foreach (EcSlave cfgSlave in dev.Slaves)
                {
                    cfgSlave.CustomProperties.DeserializeXml(cfgSlave.UniqueSlaveId,
                                                             nonInternalData);
                }
            }
        }

        /// <summary>
        /// Moves the embedded configuration data of the stored slave records into the configuration store of the device.
        /// </summary>
        public static void ConvertCopyLinkEntries(IEnumerable<EcDevice> devices)
        {
            foreach (EcDevice device in devices)
            {
                // A new log is built in the same record order. Records of every other kind are
                // copied as they are. A Code13 record with at least six values is replaced by a
                // Code27 record, and a Code13 record with fewer values is dropped.
                var log = new ChangeLog();
                foreach (ChangeRecord record in device.GetChangeLog().Commands)
                {
                    if (record.Operation != ChangeKind.Code13)
                    {
                        log.Commands.Add(record);
                    }
                    else
                    {
                        object[] values = device.GetChangeLog().GetValues(record);
                        if (values.Length >= 6)
                        {
                            // The casts assume the Code13 value layout: address, slave id, group
                            // id, flag, device index, data bytes. A value of another type throws
                            // InvalidCastException.
                            uint address = (uint)values[0];
                            uint slaveId = (uint)values[1];
                            uint groupId = (uint)values[2];
                            bool flag = (bool)values[3];
                            int deviceIndex = (int)values[4];
                            byte[] data = (byte[])values[5];
                            // Null or empty data keeps store id 0; other data is registered with
                            // the configuration store, and the new record carries the id that
                            // AddOrGetId returns in place of the bytes.
                            uint storeId = 0u;
                            if (data != null && data.Length != 0)
                            {
                                storeId = device.GetConfigurationStore().AddOrGetId(data);
                            }
                            log.AddValues(ChangeKind.Code27, new object[] { address, slaveId, groupId, flag, deviceIndex, storeId });
                        }
                    }
                }
                // The rebuilt log replaces the device's log as a whole.
                device.SetChangeLog(log);
            }
        }

        /// <summary>
        /// Converts the absolute variable offsets of the logged changes into offsets relative to the process image of the slave.
        /// </summary>
        /// <param name="devices">List of devices to apply to</param>
        /// <returns>True if any change log was modified</returns>
        public static bool ApplyVariableOffsetFixes(IList<EcDevice> devices)
        {
            // hasChanges becomes true whenever records of a handled kind exist, even if none of
            // them could be converted because a slave or variable was missing.
            bool hasChanges = false;

            foreach (EcDevice device in devices)
            {
                // Code15 records describe a source and a destination variable by slave id, PDO
                // index, entry index and subindex. For each pair that resolves, a Code34 record
                // with offsets relative to each slave's base is appended; the Code15 records
                // themselves stay in the log.
                List<ChangeRecord> records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code15).ToList();
                if (records.Count > 0)
                {
                    // Commands is a copy of the whole log, so new records go to the end and the
                    // original records keep their positions.
                    List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
                    foreach (ChangeRecord record in records)
                    {
                        object[] values = device.GetChangeLog().GetValues(record);
                        // Records with fewer than nine values are skipped, and the casts below
                        // assume this exact layout.
                        if (values.Length >= 9)
                        {
                            uint srcId = (uint)values[0];
                            uint srcPdoIndex = (uint)values[1];
                            uint srcEntryIndex = (uint)values[2];
                            uint srcSubIndex = (uint)values[3];
                            uint dstId = (uint)values[4];
                            uint dstPdoIndex = (uint)values[5];
                            uint dstEntryIndex = (uint)values[6];
                            uint dstSubIndex = (uint)values[7];
                            bool readOnly = (bool)values[8];
                            EcSlave srcSlave = device.Slaves.FirstOrDefault(slave => slave.UniqueSlaveId == srcId);
                            EcSlave dstSlave = device.Slaves.FirstOrDefault(slave => slave.UniqueSlaveId == dstId);
                            if (srcSlave != null && dstSlave != null)
                            {
                                EcSlaveCfgVariables.Variable srcVariable = srcSlave.VariablesData.Variables.FirstOrDefault(variable => variable.PdoIndex == srcPdoIndex && variable.PdoEntryIndex == srcEntryIndex && variable.PdoEntrySubIndex == srcSubIndex);
                                EcSlaveCfgVariables.Variable dstVariable = dstSlave.VariablesData.Variables.FirstOrDefault(variable => variable.PdoIndex == dstPdoIndex && variable.PdoEntryIndex == dstEntryIndex && variable.PdoEntrySubIndex == dstSubIndex);
                                if (srcVariable != null && dstVariable != null)
                                {
                                    // The source base is the smallest offset among the source
                                    // slave's input variables, and the destination base is the
                                    // smallest offset among the destination slave's outputs.
                                    // FirstOrDefault gives 0 when there are none. For example,
                                    // inputs at offsets 128, 136 and 144 with the source variable
                                    // at 144 give srcOffset 16.
                                    uint srcBase = srcSlave.VariablesData.Variables.OrderBy(variable => variable.Offset).Where(variable => variable.IsInput).Select(variable => variable.Offset).FirstOrDefault();
                                    uint dstBase = dstSlave.VariablesData.Variables.OrderBy(variable => variable.Offset).Where(variable => !variable.IsInput).Select(variable => variable.Offset).FirstOrDefault();
                                    uint srcOffset = srcVariable.Offset - srcBase;
                                    uint dstOffset = dstVariable.Offset - dstBase;
                                    // Code34 carries the two slave ids, both relative offsets, the
                                    // source variable's Size and the read-only flag.
                                    commands.Add(ChangeLog.CreateEntry(ChangeKind.Code34, new object[] { srcId, dstId, srcOffset, dstOffset, srcVariable.Size, readOnly }));
                                }
                            }
                        }
                    }
                    // The log is replaced after the loop, so the next query already sees the
                    // Code34 records added here.
                    device.GetChangeLog().Commands = commands;
                    hasChanges = true;
                }

                // A Code16 record names a single variable; it gains a Code35 record whose offset
                // is relative to the smallest input offset of its slave.
                records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code16).ToList();
                if (records.Count > 0)
                {
                    List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
                    foreach (ChangeRecord record in records)
                    {
                        object[] values = device.GetChangeLog().GetValues(record);
                        if (values.Length >= 4)
                        {
                            uint slaveId = (uint)values[0];
                            uint pdoIndex = (uint)values[1];
                            uint pdoEntryIndex = (uint)values[2];
                            uint pdoEntrySubIndex = (uint)values[3];
                            EcSlave slave = device.Slaves.FirstOrDefault(item => item.UniqueSlaveId == slaveId);
                            if (slave != null)
                            {
                                EcSlaveCfgVariables.Variable variable = slave.VariablesData.Variables.FirstOrDefault(item => item.PdoIndex == pdoIndex && item.PdoEntryIndex == pdoEntryIndex && item.PdoEntrySubIndex == pdoEntrySubIndex);
                                if (variable != null)
                                {
                                    uint baseOffset = slave.VariablesData.Variables.OrderBy(item => item.Offset).Where(item => item.IsInput).Select(item => item.Offset).FirstOrDefault();
                                    uint offset = variable.Offset - baseOffset;
                                    commands.Add(ChangeLog.CreateEntry(ChangeKind.Code35, new object[] { slaveId, offset }));
                                }
                            }
                        }
                    }
                    device.GetChangeLog().Commands = commands;
                    hasChanges = true;
                }

                // A Code28 record already holds raw source and destination offsets and a bit size.
                // Only the two offsets are rebased, using the same input and output bases as for
                // Code15, and the result is appended as Code34.
                records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code28).ToList();
                if (records.Count > 0)
                {
                    List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
                    foreach (ChangeRecord record in records)
                    {
                        object[] values = device.GetChangeLog().GetValues(record);
                        if (values.Length >= 6)
                        {
                            uint fromId = (uint)values[0];
                            uint toId = (uint)values[1];
                            uint srcOffset = (uint)values[2];
                            uint dstOffset = (uint)values[3];
                            uint bitSize = (uint)values[4];
                            bool readOnly = (bool)values[5];
                            EcSlave fromSlave = device.Slaves.FirstOrDefault(slave => slave.UniqueSlaveId == fromId);
                            EcSlave toSlave = device.Slaves.FirstOrDefault(slave => slave.UniqueSlaveId == toId);
                            if (fromSlave != null && toSlave != null)
                            {
                                // When a slave has no input (or no output) variables, the base is
                                // 0 and the offset passes through unchanged.
                                uint srcBase = fromSlave.VariablesData.Variables.OrderBy(variable => variable.Offset).Where(variable => variable.IsInput).Select(variable => variable.Offset).FirstOrDefault();
                                uint dstBase = toSlave.VariablesData.Variables.OrderBy(variable => variable.Offset).Where(variable => !variable.IsInput).Select(variable => variable.Offset).FirstOrDefault();
                                srcOffset -= srcBase;
                                dstOffset -= dstBase;
                                commands.Add(ChangeLog.CreateEntry(ChangeKind.Code34, new object[] { fromId, toId, srcOffset, dstOffset, bitSize, readOnly }));
                            }
                        }
                    }
                    device.GetChangeLog().Commands = commands;
                    hasChanges = true;
                }

                // A Code29 record holds a slave id and a raw offset. The offset is rebased on the
                // slave's smallest input offset and appended as Code35.
                records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code29).ToList();
                if (records.Count > 0)
                {
                    List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
                    foreach (ChangeRecord record in records)
                    {
                        object[] values = device.GetChangeLog().GetValues(record);
                        if (values.Length >= 2)
                        {
                            uint slaveId = (uint)values[0];
                            uint offset = (uint)values[1];
                            EcSlave slave = device.Slaves.FirstOrDefault(item => item.UniqueSlaveId == slaveId);
                            if (slave != null)
                            {
                                uint baseOffset = slave.VariablesData.Variables.OrderBy(item => item.Offset).Where(item => item.IsInput).Select(item => item.Offset).FirstOrDefault();
                                offset -= baseOffset;
                                commands.Add(ChangeLog.CreateEntry(ChangeKind.Code35, new object[] { slaveId, offset }));
                            }
                        }
                    }
                    device.GetChangeLog().Commands = commands;
                    hasChanges = true;
                }
            }

            // The second pass runs only after all devices have had their offsets rebased, and it
            // changes records in place instead of appending.
            foreach (EcDevice device in devices)
            {
                // For Code106 and Code107 records, a PDO whose Mandatory or Virtual flag is
                // explicitly false has that flag set to null, so only true values stay set.
                List<ChangeRecord> records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code106 || record.Operation == ChangeKind.Code107).ToList();
                if (records.Count > 0)
                {
                    List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
                    foreach (ChangeRecord record in records)
                    {
                        // IndexOf searches the copied list for the record so the replacement keeps
                        // its position; a record that is not found is skipped.
                        int index = commands.IndexOf(record);
                        if (index != -1)
                        {
                            object[] values = device.GetChangeLog().GetValues(record);
                            if (values.Length >= 2)
                            {
                                uint slaveId = (uint)values[0];
                                if (device.Slaves.FirstOrDefault(slave => slave.UniqueSlaveId == slaveId) != null)
                                {
                                    // The value is taken with 'as', so a value of another type
                                    // becomes null and the record is left alone.
                                    EcSlaveCfgPdo.Pdo pdo = values[1] as EcSlaveCfgPdo.Pdo;
                                    if (pdo != null)
                                    {
                                        bool changed = false;
                                        if (pdo.Mandatory.HasValue && !pdo.Mandatory.Value)
                                        {
                                            pdo.Mandatory = null;
                                            changed = true;
                                        }
                                        if (pdo.Virtual.HasValue && !pdo.Virtual.Value)
                                        {
                                            pdo.Virtual = null;
                                            changed = true;
                                        }
                                        if (changed)
                                        {
                                            // The new entry has the same kind as the record it
                                            // replaces and carries the edited PDO.
                                            commands[index] = ChangeLog.CreateEntry(record.Operation == ChangeKind.Code106 ? ChangeKind.Code106 : ChangeKind.Code107, new object[] { slaveId, pdo });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    device.GetChangeLog().Commands = commands;
                    hasChanges = true;
                }

                // For Code113 records, slave settings with no PotentialRefClock value get an
                // explicit false, and the record is rewritten in place.
                records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code113).ToList();
                if (records.Count > 0)
                {
                    List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
                    foreach (ChangeRecord record in records)
                    {
                        int index = commands.IndexOf(record);
                        if (index != -1)
                        {
                            object[] values = device.GetChangeLog().GetValues(record);
                            if (values.Length >= 2)
                            {
                                uint slaveId = (uint)values[0];
                                if (device.Slaves.FirstOrDefault(slave => slave.UniqueSlaveId == slaveId) != null)
                                {
                                    EcSlaveCfgSettings.SlaveSettings settings = values[1] as EcSlaveCfgSettings.SlaveSettings;
                                    if (settings != null)
                                    {
                                        bool changed = false;
                                        if (!settings.PotentialRefClock.HasValue)
                                        {
                                            settings.PotentialRefClock = false;
                                            changed = true;
                                        }
                                        if (changed)
                                        {
                                            commands[index] = ChangeLog.CreateEntry(ChangeKind.Code113, new object[] { slaveId, settings });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    device.GetChangeLog().Commands = commands;
                    hasChanges = true;
                }
            }

            return hasChanges;
        }

        /// <summary>
        /// Upgrades the configuration step by step until the regenerated ENI matches the original one.
        /// </summary>
        public static void UpgradeConfiguration(EcConfiguration cfg)
        {
            // Nothing happens unless some device has store entries and a Code13 or Code27 record
            // that resolves to a nonzero store id. Scan generations are ignored for this check.
            if (!HasAssignedVariableOffsets(cfg, false))
            {
                return;
            }
            // Three attempts run in order of growing scope, and the first one that verifies ends
            // the method. None only runs the round trip check, MarkOnly first rebuilds devices
            // from their slaves, and Full marks every device source as upgrading. Each failed
            // attempt reloads the saved state before returning.
            if (TryUpgrade(cfg, UpgradeFlags.None))
            {
                return;
            }
            if (TryUpgrade(cfg, UpgradeFlags.MarkOnly))
            {
                return;
            }
            // The result of the last attempt is ignored; if it fails, the configuration is left as
            // restored by TryUpgrade.
            TryUpgrade(cfg, UpgradeFlags.Full);
        }

        /// <summary>
        /// Replaces the pdo entry records of the change logs by records relative to the variable offsets.
        /// </summary>
        public static bool RepairPdoEntries(IList<EcDevice> devices)
        {
            bool hasChanges = false;
            foreach (EcDevice device in devices)
            {
                var infos = new List<PdoVariableInfo>();
                // Infos collects data from this device's Code141 records only; the Code143 and
                // Code142 passes below look entries up in it, so this pass must run first.
                List<ChangeRecord> records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code141).ToList();
                if (records.Count > 0)
                {
                    List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
                    foreach (ChangeRecord record in records)
                    {
                        object[] values = device.GetChangeLog().GetValues(record);
                        // A Code141 record needs nine values, and one whose text value is not a
                        // string is skipped.
                        if (values.Length >= 9)
                        {
                            uint slaveId = (uint)values[0];
                            uint pdoIndex = (uint)values[1];
                            uint pdoEntryIndex = (uint)values[2];
                            uint pdoEntrySubIndex = (uint)values[3];
                            string name = values[4] as string;
                            string text = values[5] as string;
                            if (text != null)
                            {
                                uint extra = (uint)values[6];
                                uint newOffset = (uint)values[7];
                                bool isOutput = (bool)values[8];
                                EcSlave slave = device.Slaves.FirstOrDefault(item => item.UniqueSlaveId == slaveId);
                                if (slave != null)
                                {
                                    // The variable must match PDO index, entry index, subindex and
                                    // direction, where an output record matches a variable whose
                                    // IsInput is false.
                                    EcSlaveCfgVariables.Variable variable = slave.VariablesData.Variables.FirstOrDefault(item => item.PdoIndex == pdoIndex && item.PdoEntryIndex == pdoEntryIndex && item.PdoEntrySubIndex == pdoEntrySubIndex && item.IsInput == !isOutput);
                                    if (variable != null)
                                    {
                                        // The delta is the new offset minus the variable's current
                                        // offset, so a variable at 64 with new offset 80 gives 16.
                                        uint delta = newOffset - variable.Offset;
                                        // The info keeps the new offset in Size and the delta in
                                        // Position; the later passes match on Size and Name and
                                        // copy Index, SubIndex, BitOffset, IsInput and Position
                                        // into their new records.
                                        var info = new PdoVariableInfo();
                                        info.Index = pdoIndex;
                                        info.SubIndex = pdoEntryIndex;
                                        info.BitOffset = pdoEntrySubIndex;
                                        info.IsInput = isOutput;
                                        info.Size = newOffset;
                                        info.Position = delta;
                                        info.Offset = variable.Offset;
                                        info.Name = name;
                                        infos.Add(info);
                                        // The record is looked up in the copied list and replaced
                                        // at its position by a Code144 record, which carries the
                                        // delta where Code141 carried the new offset.
                                        int index = commands.IndexOf(record);
                                        commands[index] = ChangeLog.CreateEntry(ChangeKind.Code144, new object[] { slaveId, pdoIndex, pdoEntryIndex, pdoEntrySubIndex, isOutput, delta, name, text, extra });
                                    }
                                }
                            }
                        }
                    }
                    device.GetChangeLog().Commands = commands;
                    hasChanges = true;
                }

                // A Code143 record is replaced by Code146 when an info with the same size value
                // and name exists. Unmatched records stay as they are.
                records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code143).ToList();
                if (records.Count > 0)
                {
                    List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
                    foreach (ChangeRecord record in records)
                    {
                        object[] values = device.GetChangeLog().GetValues(record);
                        if (values.Length >= 4)
                        {
                            uint slaveId = (uint)values[0];
                            string name = values[1] as string;
                            uint size = (uint)values[2];
                            string text = values[3] as string;
                            if (device.Slaves.FirstOrDefault(item => item.UniqueSlaveId == slaveId) != null)
                            {
                                PdoVariableInfo info = infos.FirstOrDefault(item => item.Size == size && item.Name.Equals(name));
                                if (info != null)
                                {
                                    int index = commands.IndexOf(record);
                                    commands[index] = ChangeLog.CreateEntry(ChangeKind.Code146, new object[] { slaveId, info.Index, info.SubIndex, info.BitOffset, info.IsInput, info.Position, text });
                                }
                            }
                        }
                    }
                    device.GetChangeLog().Commands = commands;
                    hasChanges = true;
                }

                // A Code142 record gets the same treatment as Code143 but has no text, and becomes
                // Code145.
                records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code142).ToList();
                if (records.Count > 0)
                {
                    List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
                    foreach (ChangeRecord record in records)
                    {
                        object[] values = device.GetChangeLog().GetValues(record);
                        if (values.Length >= 3)
                        {
                            uint slaveId = (uint)values[0];
                            string name = values[1] as string;
                            uint size = (uint)values[2];
                            if (device.Slaves.FirstOrDefault(item => item.UniqueSlaveId == slaveId) != null)
                            {
                                PdoVariableInfo info = infos.FirstOrDefault(item => item.Size == size && item.Name.Equals(name));
                                if (info != null)
                                {
                                    int index = commands.IndexOf(record);
                                    commands[index] = ChangeLog.CreateEntry(ChangeKind.Code145, new object[] { slaveId, info.Index, info.SubIndex, info.BitOffset, info.IsInput, info.Position });
                                }
                            }
                        }
                    }
                    device.GetChangeLog().Commands = commands;
                    hasChanges = true;
                }
            }
            return hasChanges;
        }

        /// <summary>
        /// Tests one bit. None is 0 and never matches, and Full (2) does not contain MarkOnly (1),
        /// because 2 &amp; 1 is 0.
        /// </summary>
        private static bool HasFlag(UpgradeFlags value, UpgradeFlags flag)
        {
            return (value & flag) != 0;
        }

        private static bool TryUpgrade(EcConfiguration cfg, UpgradeFlags flags)
        {
            // The configuration is first serialized into a byte array. If that write fails, the
            // attempt returns false before anything is changed.
            byte[] backup;
            bool verified;
            using (var stream = new MemoryStream())
            {
                if (!cfg.WriteToStream(stream, true, true))
                {
                    return false;
                }
                backup = stream.ToArray();
            }
            // With Full, every device source is set to upgrading only for the duration of the
            // check, and the flag is cleared again before any restore.
            if (HasFlag(flags, UpgradeFlags.Full))
            {
                foreach (EcDevice device in cfg.Devices)
                {
                    device.GetDeviceSource().SetUpgrading(true);
                }
            }
            // With MarkOnly, devices are rebuilt only if some slave has the rebuild type. Each
            // rebuilt device then gets a Code21 entry, and dependencies are recomputed before
            // verification.
            if (HasFlag(flags, UpgradeFlags.MarkOnly) && RebuildDevicesFromSlaves(cfg))
            {
                foreach (EcDevice device in cfg.Devices)
                {
                    device.GetChangeLog().AddEntry(ChangeKind.Code21);
                }
                cfg.UpdateDeviceDependencies(cfg.Devices, false);
            }
            // Verification can change devices as it runs, which is why a failed check restores the
            // whole configuration from the bytes saved at the start.
            verified = VerifyEniRoundTrip(cfg, (string)null);
            if (HasFlag(flags, UpgradeFlags.Full))
            {
                foreach (EcDevice device in cfg.Devices)
                {
                    device.GetDeviceSource().SetUpgrading(false);
                }
            }
            if (!verified)
            {
                using (var stream = new MemoryStream(backup))
                {
                    bool ignored;
                    // Reloading from the backup undoes all changes of this attempt; the out value
                    // is not used.
                    cfg.Load(stream, Localization.Messages.Empty(), out ignored, true, true);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recreates the devices from their slaves in bus order.
        /// </summary>
        public static bool RebuildDevicesFromSlaves(EcConfiguration cfg)
        {
            // The rebuild applies only when at least one slave in any device has Type equal to
            // RebuildSlaveType; otherwise false is returned and nothing is touched.
            if (cfg.Devices.Count(device => device.Slaves.Any(slave => slave.Type.Equals(Localization.Messages.RebuildSlaveType()))) == 0)
            {
                return false;
            }
            byte[] saved;
            byte[] copy;
            List<EcDevice> rebuilt;
            using (var stream = new MemoryStream())
            {
                // The configuration is saved with Save2. One array is kept to restore on failure,
                // and a separate copy is handed to CopySlavesInternal.
                if (!cfg.Save2(stream, true, true))
                {
                    return false;
                }
                saved = stream.ToArray();
            }
            copy = saved.ToArray();
            rebuilt = new List<EcDevice>();
            foreach (EcDevice device in cfg.Devices)
            {
                // IndexOf gives the device's position in the configuration, which is passed on as
                // the device index for the copy.
                int index = cfg.Devices.IndexOf(device);
                List<EcSlave> slaves = cfg.Devices[index].SlavesInBusOrder.ToList();
                // A device without slaves gets no replacement, so it is absent from the list
                // assigned at the end.
                if (slaves.Count != 0)
                {
                    // The new device shares the old one's source and EMI, and the source context
                    // is copied over.
                    EcDevice newDevice = EcDevice.CreateDevice(device.GetDeviceSource(), device.Emi);
                    newDevice.GetDeviceSource().SetContext(device.GetDeviceSource().GetContext());
                    rebuilt.Add(newDevice);
                    newDevice.GetEniEngine().GetConfigHandle().SetLocked(true);
                    // Slaves are copied in bus order under a locked handle. If any copy fails, the
                    // configuration is reloaded from the saved bytes, the new device's handle is
                    // unlocked, and false is returned.
                    if (!EcSlave.CopySlavesInternal(newDevice.RootSlave, slaves[0].Device, slaves, index, false, copy, false, EcSlave.SlavePort.PortName.EPortUndef))
                    {
                        using (var stream = new MemoryStream(saved))
                        {
                            bool ignored;
                            cfg.Load(stream, Localization.Messages.Empty(), out ignored, false, true);
                            newDevice.GetEniEngine().GetConfigHandle().SetLocked(false);
                            return false;
                        }
                    }
                    newDevice.GetEniEngine().GetConfigHandle().SetLocked(false);
                }
            }
            // The device list is replaced only after every device has been copied.
            cfg.Devices = rebuilt;
            return true;
        }

        public static void ReindexDeviceGroups(EcConfiguration cfg, bool force = false)
        {
            // The same precondition as UpgradeConfiguration: without a store-backed copy record
            // nothing is reindexed.
            if (!HasAssignedVariableOffsets(cfg, false))
            {
                return;
            }
            // A device is counted as up to date when its scan generation is nonzero, differs from
            // the log length, and equals the index of its last Code122, Code13 or Code27 record
            // (or it has none of these). For example, ten commands with generation 7 and the last
            // such record at index 7 count.
            int upToDate = 0;
            foreach (EcDevice device in cfg.Devices)
            {
                int generation = device.GetScanGeneration();
                if (generation != 0 && generation != device.GetChangeLog().Commands.Count)
                {
                    List<ChangeRecord> records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code122 || record.Operation == ChangeKind.Code13 || record.Operation == ChangeKind.Code27).ToList();
                    if (records.Count > 0)
                    {
                        int last = device.GetChangeLog().Commands.IndexOf(records[records.Count - 1]);
                        if (generation != last)
                        {
                            continue;
                        }
                    }
                    upToDate++;
                }
            }
            // The work is skipped when every device is up to date, unless force is set.
            if (!force && upToDate == cfg.Devices.Count)
            {
                return;
            }
            // Generations are set before the save so they are part of the verified state, and set
            // again afterwards because verification may change the logs.
            UpdateScanGenerations(cfg);
            if (!SaveAndVerify(cfg, (string)null))
            {
                return;
            }
            UpdateScanGenerations(cfg);
        }

        /// <summary>
        /// Each device's generation becomes the index of its last Code122, Code13 or Code27 record,
        /// or 0 when there is none. A last record at position 0 therefore gives the same value as
        /// no record at all.
        /// </summary>
        private static void UpdateScanGenerations(EcConfiguration cfg)
        {
            foreach (EcDevice device in cfg.Devices)
            {
                int index = 0;
                List<ChangeRecord> records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code122 || record.Operation == ChangeKind.Code13 || record.Operation == ChangeKind.Code27).ToList();
                if (records.Count > 0)
                {
                    index = device.GetChangeLog().Commands.IndexOf(records[records.Count - 1]);
                }
                device.SetScanGeneration(index);
            }
        }

        /// <summary>
        /// Dependencies are updated first so the backup and the check start from the same state. On
        /// a failed check, the configuration is reloaded from that backup and false is returned.
        /// </summary>
        public static bool SaveAndVerify(EcConfiguration cfg, string dumpPath = null)
        {
            cfg.UpdateDeviceDependencies(cfg.Devices, false);
            byte[] backup;
            using (var stream = new MemoryStream())
            {
                // If the configuration cannot be serialized, no check is run and false is
                // returned.
                if (!cfg.WriteToStream(stream, true, true))
                {
                    return false;
                }
                backup = stream.ToArray();
            }
            if (VerifyEniRoundTrip(cfg, dumpPath))
            {
                return true;
            }
            using (var stream = new MemoryStream(backup))
            {
                bool ignored;
                cfg.Load(stream, Localization.Messages.Empty(), out ignored, false, true);
                return false;
            }
        }

        /// <summary>
        /// Replays the stored configurations and checks that the generated ENI of every device stays the same.
        /// </summary>
        public static bool VerifyEniRoundTrip(EcConfiguration cfg, string dumpPath = null)
        {
            // The first failing device stops the loop, and any devices after it are not checked.
            bool failed = false;
            foreach (EcDevice device in cfg.Devices)
            {
                // Dependencies are refreshed under a locked handle so the ENI generated next
                // reflects the current state.
                device.GetEniEngine().GetConfigHandle().SetLocked(true);
                device.UpdateDependencies(false);
                device.GetEniEngine().GetConfigHandle().SetLocked(false);
                byte[] eniBefore;
                EcDevice.DeviceTree treeBefore;
                List<SlaveSnapshot> after;
                EcDevice.DeviceTree treeAfter;
                byte[] eniAfter;
                // The ENI generated here is what the ENI after replay is compared against; a
                // generation failure counts as a failed check.
                using (var stream = new MemoryStream())
                {
                    if (!device.GenerateEni(stream))
                    {
                        failed = true;
                        break;
                    }
                    eniBefore = stream.ToArray();
                }
                // Slave snapshots and the topology tree are taken before replay so attributes the
                // replay changes can be restored.
                List<SlaveSnapshot> snapshots = device.Slaves.Select(slave => SlaveSnapshot.FromSlave(slave)).ToList();
                treeBefore = EcDevice.DeviceTree.FromEcDevice(device);
                // When replay reports no change, the device passes without any ENI comparison.
                if (ReplayStoredConfigurations(device))
                {
                    // After replay, a Code21 entry is logged, the slave locator is fully
                    // refreshed, dependencies are updated, and the locator is refreshed again
                    // before the new snapshots are taken.
                    device.GetChangeLog().AddEntry(ChangeKind.Code21);
                    device.GetEniSlaveLocator().Refresh(ConfigHandle.RefreshMode.Full);
                    device.UpdateDependencies(false);
                    device.GetEniSlaveLocator().Refresh(ConfigHandle.RefreshMode.Full);
                    after = device.Slaves.Select(slave => SlaveSnapshot.FromSlave(slave)).ToList();
                    // Attributes are restored only when both lists have the same count and, after
                    // sorting by id, every position holds the same UniqueSlaveId.
                    if (snapshots.Count == after.Count)
                    {
                        snapshots.Sort(SlaveSnapshot.CompareById);
                        after.Sort(SlaveSnapshot.CompareById);
                        // Where with an index counts the positions whose ids match; this equals
                        // the count only when the sorted lists line up one to one.
                        if (after.Where((snapshot, index) => snapshots[index].MatchesId(snapshot)).Count() == after.Count)
                        {
                            for (int i = 0; i < after.Count; i++)
                            {
                                if (snapshots[i].UniqueSlaveId == after[i].UniqueSlaveId)
                                {
                                    if (snapshots[i].Address != after[i].Address)
                                    {
                                        after[i].Slave.Address = snapshots[i].Address;
                                    }
                                    if (!snapshots[i].Name.Equals(after[i].Name))
                                    {
                                        after[i].Slave.Name = snapshots[i].Name;
                                    }
                                    // PDOs are compared position by position, and the walk stops
                                    // at the first PDO whose index differs. A changed sync manager
                                    // is restored and the PDO rewritten without entries.
                                    if (snapshots[i].Pdos.Count == after[i].Pdos.Count)
                                    {
                                        for (int j = 0; j < after[i].Pdos.Count; j++)
                                        {
                                            if (after[i].Pdos[j].Index != snapshots[i].Pdos[j].Index)
                                            {
                                                break;
                                            }
                                            if (after[i].Pdos[j].Sm != snapshots[i].Pdos[j].Sm)
                                            {
                                                after[i].Pdos[j].Sm = snapshots[i].Pdos[j].Sm;
                                                after[i].Slave.PdosData.Write(after[i].Pdos[j], null, null, false);
                                            }
                                            if (snapshots[i].Pdos[j].PdoEntries.Count == after[i].Pdos[j].PdoEntries.Count)
                                            {
                                                bool entriesChanged = false;
                                                for (int k = 0; k < after[i].Pdos[j].PdoEntries.Count; k++)
                                                {
                                                    if (after[i].Pdos[j].PdoEntries[k].Index != snapshots[i].Pdos[j].PdoEntries[k].Index)
                                                    {
                                                        break;
                                                    }
                                                    // An entry comment is restored only where both
                                                    // subindexes are equal (both null counts as equal).
                                                    // The entry walk stops at the first index mismatch,
                                                    // and the entries are written once per PDO if any
                                                    // comment changed.
                                                    if (SlaveSnapshot.EqualNullable(after[i].Pdos[j].PdoEntries[k].Subindex, snapshots[i].Pdos[j].PdoEntries[k].Subindex) &&
                                                        !SlaveSnapshot.EqualStrings(after[i].Pdos[j].PdoEntries[k].Comment, snapshots[i].Pdos[j].PdoEntries[k].Comment))
                                                    {
                                                        after[i].Pdos[j].PdoEntries[k].Comment = snapshots[i].Pdos[j].PdoEntries[k].Comment;
                                                        entriesChanged = true;
                                                    }
                                                }
                                                if (entriesChanged)
                                                {
                                                    after[i].Slave.PdosData.Write(after[i].Pdos[j], null, after[i].Pdos[j].PdoEntries, false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The trees are compared only when they have the same entry count. Sorted
                    // entries are compared by their string form, and at the first difference the
                    // device is rebuilt from the earlier tree.
                    treeAfter = EcDevice.DeviceTree.FromEcDevice(device);
                    if (treeBefore.Entries.Count == treeAfter.Entries.Count)
                    {
                        List<EcDevice.DeviceTree.Entry> sortedBefore = treeBefore.SortedEntries;
                        List<EcDevice.DeviceTree.Entry> sortedAfter = treeAfter.SortedEntries;
                        for (int i = 0; i < sortedAfter.Count; i++)
                        {
                            if (!sortedBefore[i].ToString().Equals(sortedAfter[i].ToString()))
                            {
                                device.RebuildTree(treeBefore);
                                break;
                            }
                        }
                    }
                    // A second ENI is generated after all restorations and must match the first
                    // byte for byte.
                    using (var stream = new MemoryStream())
                    {
                        if (!device.GenerateEni(stream))
                        {
                            failed = true;
                            break;
                        }
                        eniAfter = stream.ToArray();
                    }
                    if (eniBefore.Length != eniAfter.Length || !eniBefore.SequenceEqual(eniAfter))
                    {
                        // With a dump path, both ENI files are written next to it with their
                        // suffixes, and the project is written too when Save2 succeeds.
                        if (!string.IsNullOrEmpty(dumpPath))
                        {
                            File.WriteAllBytes(dumpPath + Localization.Messages.OriginalEniSuffix(), eniBefore);
                            File.WriteAllBytes(dumpPath + Localization.Messages.UpgradedEniSuffix(), eniAfter);
                            using (var stream = new MemoryStream())
                            {
                                if (cfg.Save2(stream, true, true))
                                {
                                    File.WriteAllBytes(dumpPath + Localization.Messages.ProjectSuffix(), stream.ToArray());
                                }
                            }
                        }
                        failed = true;
                        break;
                    }
                }
            }
            if (failed)
            {
                return false;
            }
            // Only a fully successful check updates the dependencies of all devices.
            cfg.UpdateDeviceDependencies(cfg.Devices, false);
            return true;
        }

        private static bool ReplayStoredConfigurations(EcDevice device)
        {
            // Records in marked snapshot groups are dropped from the working list when their kind
            // is above Code101 in ChangeKind order, except Code120, Code121 and Code122. Matching
            // is by reference.
            ChangeSnapshot snapshot = device.GetSnapshotCache().GetSnapshot();
            List<ChangeRecord> commands = device.GetChangeLog().Commands.ToList();
            bool changed = false;
            var marked = new List<ChangeRecord>();
            List<CopyLinkTarget> targets;
            foreach (CommandGroup group in snapshot.Groups)
            {
                if (group.IsMarked)
                {
                    foreach (ChangeRecord record in group.Commands)
                    {
                        if (record.Operation > ChangeKind.Code101 && record.Operation != ChangeKind.Code120 && record.Operation != ChangeKind.Code121 && record.Operation != ChangeKind.Code122)
                        {
                            marked.Add(record);
                        }
                    }
                }
            }
            if (marked.Count > 0)
            {
                var remaining = new List<ChangeRecord>();
                foreach (ChangeRecord record in commands)
                {
                    if (!marked.Any(item => ReferenceEquals(item, record)))
                    {
                        remaining.Add(record);
                    }
                }
                commands = remaining;
                changed = true;
            }
            // With nothing dropped and an empty configuration store, there is nothing to replay
            // and false is returned.
            if (!changed && device.GetConfigurationStore().GetEntries().Count == 0)
            {
                return false;
            }
            targets = new List<CopyLinkTarget>();
            // Each Code13 or Code27 record is taken as the anchor of one group. Its group id is
            // then searched for in the current log, not in the working list.
            foreach (ChangeRecord stored in device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code13 || record.Operation == ChangeKind.Code27).ToList())
            {
                uint groupId = device.GetChangeLog().GetGroupId(stored);
                ChangeRecord source = null;
                EcSlave sourceSlave = null;
                EcEniSlave.SlavePort.PortName port = EcEniSlave.SlavePort.PortName.EPortUndef;
                var links = new List<EcDeviceCfgSlaveToSlave.CopyLink>();
                foreach (ChangeRecord record in device.GetChangeLog().Commands)
                {
                    if (record.Operation == ChangeKind.Code13 || record.Operation == ChangeKind.Code27)
                    {
                        object[] values = device.GetChangeLog().GetValues(record);
                        if (values.Length >= 6)
                        {
                            uint slaveId = (uint)values[1];
                            uint recordGroupId = (uint)values[2];
                            int deviceIndex = (int)values[4];
                            uint storeId = 0u;
                            // The port comes from a seventh value when present; six-value records
                            // get uint.MaxValue. Port is reassigned on every record examined, so
                            // after the break it holds the source record's port.
                            port = (EcEniSlave.SlavePort.PortName)(int)(values.Length < 7 ? uint.MaxValue : (uint)values[6]);
                            if (groupId == recordGroupId)
                            {
                                EcConfiguration storedCfg;
                                if (record.Operation == ChangeKind.Code13)
                                {
                                    byte[] data = (byte[])values[5];
                                    if (data != null && data.Length != 0)
                                    {
                                        // A Code13 record's bytes are registered in the store
                                        // here, so replay can add store entries.
                                        storeId = device.GetConfigurationStore().AddOrGetId(data);
                                    }
                                }
                                else
                                {
                                    storeId = (uint)values[5];
                                }
                                if (storeId != 0u)
                                {
                                    // A store id that fails to load, or a slave id missing from
                                    // the stored device, ends the replay with false. The device
                                    // log has not been assigned yet at this point.
                                    storedCfg = device.GetConfigurationStore().LoadConfiguration(storeId);
                                    if (storedCfg == null)
                                    {
                                        return false;
                                    }
                                    sourceSlave = storedCfg.Devices[deviceIndex].Slaves.FirstOrDefault(slave => slave.UniqueSlaveId == slaveId);
                                    if (sourceSlave == null)
                                    {
                                        return false;
                                    }
                                    // Only copy links whose source address equals the stored
                                    // slave's address are kept for this group.
                                    foreach (EcDeviceCfgSlaveToSlave.CopyLink link in storedCfg.Devices[deviceIndex].SlaveToSlaveData.CopyLinks)
                                    {
                                        if (link.Src.PhysAddress == sourceSlave.Address)
                                        {
                                            links.Add(link);
                                        }
                                    }
                                    source = record;
                                    break;
                                }
                            }
                        }
                    }
                }
                // The source record is replaced in the working list by Code33 when the resolved
                // ENI slave has a unique id, and otherwise by Code30. Both carry address, group
                // id, flag, vendor, product, revision and port.
                if (source != null)
                {
                    var rebuilt = new List<ChangeRecord>();
                    foreach (ChangeRecord record in commands)
                    {
                        if (!ReferenceEquals(source, record))
                        {
                            rebuilt.Add(record);
                        }
                        else
                        {
                            object[] values = device.GetChangeLog().GetValues(record);
                            if (values.Length >= 6)
                            {
                                uint address = (uint)values[0];
                                uint recordGroupId = (uint)values[2];
                                bool flag = (bool)values[3];
                                EcEniSlave eniSlave = EcDevice.ResolveEniSlave(device.GetEniEngine(), sourceSlave);
                                if (eniSlave.UniqueId > 0u)
                                {
                                    rebuilt.Add(ChangeLog.CreateEntry(ChangeKind.Code33, new object[] { address, recordGroupId, flag, eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo, eniSlave.UniqueId, (uint)port }));
                                }
                                else
                                {
                                    rebuilt.Add(ChangeLog.CreateEntry(ChangeKind.Code30, new object[] { address, recordGroupId, flag, eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo, (uint)port }));
                                }
                                uint storedAddress;
                                uint storedGroupId;
                                bool storedFlag;
                                EcSlave groupSlave;
                                List<ChangeRecord> groupCommands;
                                // The group is read for the anchor record. Its commands are copied
                                // in when the stored slave is not a group member or heads a single
                                // group.
                                if (TryGetStoredGroup(device, stored, out storedAddress, out storedGroupId, out storedFlag, out groupSlave, out groupCommands))
                                {
                                    if (!groupSlave.GetEniSlave().IsMemberOfGroup() || groupSlave.GetEniSlave().IsHeadOfSingleGroup())
                                    {
                                        foreach (EcDeviceCfgSlaveToSlave.CopyLink link in links)
                                        {
                                            // Each collected link becomes a target that carries
                                            // the stored group id; the targets are paired into
                                            // Code34 records after all groups are handled.
                                            var target = new CopyLinkTarget();
                                            target.UniqueId = storedGroupId;
                                            target.Slave = groupSlave;
                                            target.Link = link;
                                            targets.Add(target);
                                        }
                                        uint headId = storedGroupId;
                                        foreach (ChangeRecord groupRecord in groupCommands)
                                        {
                                            object[] groupValues = device.GetChangeLog().GetValues(groupRecord);
                                            // Each group command is copied into a new record of
                                            // the same kind, with its first value replaced by the
                                            // head id.
                                            groupValues[0] = headId;
                                            var copy = new ChangeRecord();
                                            copy.Operation = groupRecord.Operation;
                                            device.GetChangeLog().SetValues(copy, groupValues);
                                            rebuilt.Add(copy);
                                        }
                                        if (groupSlave.GetEniSlave().IsHeadOfSingleGroup())
                                        {
                                            ConfigHandle.EniGroup eniGroup = groupSlave.GetEniSlave().GetOwnGroup();
                                            if (eniGroup != null)
                                            {
                                                // For a single-group head, the ENI group is rebuilt
                                                // as a configuration group whose first member is set
                                                // to the head id, and logged as Code3.
                                                EcDeviceCfgGroups.Group group = EcDeviceCfgGroups.BuildGroup(groupSlave.Device, eniGroup);
                                                group.Members[0] = headId;
                                                rebuilt.Add(ChangeLog.CreateEntry(ChangeKind.Code3, (object)group));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The working list is replaced, so the next anchor works on the edited list.
                    commands = rebuilt;
                    changed = true;
                }
            }
            if (!changed)
            {
                return false;
            }
            if (targets.Count > 0)
            {
                foreach (CopyLinkTarget target in targets)
                {
                    // A destination is the first target in the same device whose slave address
                    // equals the link's destination address. Links without one are dropped.
                    CopyLinkTarget destination = targets.FirstOrDefault(item => ReferenceEquals(item.Slave.Device, target.Slave.Device) && item.Slave.Address == target.Link.Dst.PhysAddress);
                    if (destination != null)
                    {
                        uint srcId = target.UniqueId;
                        uint dstId = destination.UniqueId;
                        uint srcBitOffset = target.Link.Src.BitOffset;
                        uint dstBitOffset = target.Link.Dst.BitOffset;
                        uint bitSize = target.Link.BitSize;
                        bool readOnly = target.Link.IsReadOnly;
                        // Code34 records built here use the link's bit offsets as they are, not
                        // rebased offsets.
                        commands.Add(ChangeLog.CreateEntry(ChangeKind.Code34, new object[] { srcId, dstId, srcBitOffset, dstBitOffset, bitSize, readOnly }));
                    }
                }
            }
            device.GetChangeLog().Commands = commands;
            // Once the log is stored, store entries that no Code27 record references any more are
            // removed.
            RemoveUnreferencedPdoPairs(device);
            return true;
        }

        private static bool TryGetStoredGroup(EcDevice device, ChangeRecord record, out uint address, out uint groupId, out bool flag, out EcSlave slave, out List<ChangeRecord> commands)
        {
            // The outs get defaults first. Address, group id and flag are set from the record
            // before the store checks, so they hold record values even when false is returned;
            // slave and commands are set only on success.
            address = 0u;
            groupId = 0u;
            flag = false;
            slave = null;
            commands = null;
            object[] values = device.GetChangeLog().GetValues(record);
            if (values.Length < 6)
            {
                return false;
            }
            uint recordAddress = (uint)values[0];
            uint slaveId = (uint)values[1];
            uint recordGroupId = (uint)values[2];
            bool recordFlag = (bool)values[3];
            int deviceIndex = (int)values[4];
            uint storeId = 0u;
            address = recordAddress;
            groupId = recordGroupId;
            flag = recordFlag;
            EcConfiguration storedCfg;
            EcSlave storedSlave;
            if (record.Operation == ChangeKind.Code13)
            {
                byte[] data = (byte[])values[5];
                if (data != null && data.Length != 0)
                {
                    storeId = device.GetConfigurationStore().AddOrGetId(data);
                }
            }
            else
            {
                storeId = (uint)values[5];
            }
            // A zero store id (from empty data) means no stored configuration, so false is
            // returned.
            if (storeId == 0u)
            {
                return false;
            }
            storedCfg = device.GetConfigurationStore().LoadConfiguration(storeId);
            if (storedCfg == null)
            {
                return false;
            }
            storedSlave = storedCfg.Devices[deviceIndex].Slaves.FirstOrDefault(item => item.UniqueSlaveId == slaveId);
            if (storedSlave == null)
            {
                return false;
            }
            // The group used is the first unmarked one whose GroupId equals the stored slave's
            // UniqueSlaveId. Its records above Code101 are kept except Code121; Code120 and
            // Code122 stay, unlike in the replay filter.
            foreach (CommandGroup group in storedCfg.Devices[deviceIndex].GetSnapshotCache().GetSnapshot().Groups)
            {
                if (!group.IsMarked && group.GroupId == storedSlave.UniqueSlaveId)
                {
                    slave = storedSlave;
                    commands = new List<ChangeRecord>();
                    foreach (ChangeRecord groupRecord in group.Commands)
                    {
                        if (groupRecord.Operation > ChangeKind.Code101 && groupRecord.Operation != ChangeKind.Code121)
                        {
                            commands.Add(groupRecord);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True at the first device that has store entries, passes the generation test (skipped
        /// when checkGeneration is false), and has a Code13 or Code27 record with six values
        /// resolving to a nonzero store id. Code13 data is registered with the store along the way.
        /// </summary>
        public static bool HasAssignedVariableOffsets(EcConfiguration cfg, bool checkGeneration = true)
        {
            foreach (EcDevice device in cfg.Devices)
            {
                if (device.GetConfigurationStore().GetEntries().Count != 0)
                {
                    if (!checkGeneration || device.GetScanGeneration() != 0)
                    {
                        List<ChangeRecord> records = device.GetChangeLog().Commands.Where(record => record.Operation == ChangeKind.Code13 || record.Operation == ChangeKind.Code27).ToList();
                        if (records.Count != 0)
                        {
                            foreach (ChangeRecord record in records)
                            {
                                object[] values = device.GetChangeLog().GetValues(record);
                                if (values.Length >= 6)
                                {
                                    uint storeId = 0u;
                                    if (record.Operation == ChangeKind.Code13)
                                    {
                                        byte[] data = (byte[])values[5];
                                        if (data != null && data.Length != 0)
                                        {
                                            storeId = device.GetConfigurationStore().AddOrGetId(data);
                                        }
                                    }
                                    else
                                    {
                                        storeId = (uint)values[5];
                                    }
                                    if (storeId != 0u)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every device is pruned; the loop does not stop at the first true result.
        /// </summary>
        public static bool AnyDeviceNeedsUpdate(EcConfiguration cfg)
        {
            bool result = false;
            foreach (EcDevice device in cfg.Devices)
            {
                if (RemoveUnreferencedPdoPairs(device))
                {
                    result = true;
                }
            }
            return result;
        }

        internal static bool RemoveUnreferencedPdoPairs(EcDevice device)
        {
            // An empty store returns false at once.
            if (device.GetConfigurationStore().GetEntries().Count == 0)
            {
                return false;
            }
            var referenced = new List<uint>();
            bool removed;
            // Only Code27 records count as references. Ids are collected once each, and 0 is
            // skipped.
            foreach (ChangeRecord record in device.GetChangeLog().Commands.Where(item => item.Operation == ChangeKind.Code27).ToList())
            {
                object[] values = device.GetChangeLog().GetValues(record);
                if (values.Length >= 6)
                {
                    uint storeId = (uint)values[5];
                    if (storeId != 0u && referenced.All(id => id != storeId))
                    {
                        referenced.Add(storeId);
                    }
                }
            }
            removed = false;
            // Entries are enumerated over a copy because RemoveEntry changes the store. For
            // example, entries 1, 2 and 3 with Code27 references to 2 and 2 remove 1 and 3 and
            // return true.
            foreach (EcDevice.ConfigurationStore.StoreEntry entry in device.GetConfigurationStore().GetEntries().ToList())
            {
                if (referenced.All(id => id != entry.GetId()))
                {
                    device.GetConfigurationStore().RemoveEntry(entry.GetId());
                    removed = true;
                }
            }
            return removed;
        }

        public static void CompressEmiCache(EcConfiguration.Device device)
        {
            // A device without an EMI cache is left unchanged.
            if (device.EmiCache == null)
            {
                return;
            }
            var emi = new EcEmi();
            MemoryStream compressed;
            // The cached XML node is read at the EMI path into an EcEmi before the cache is
            // cleared.
            using (var reader = new XmlNodeReader((XmlNode)device.EmiCache))
            {
                reader.MoveToContent();
                XPathNavigator navigator = new XPathDocument(reader).CreateNavigator().SelectSingleNode(Localization.Messages.EmiPath());
                emi.ReadXml(navigator);
            }
            device.EmiCache = null;
            compressed = new MemoryStream();
            // The GZipStream is disposed before ToArray so the compressed data is complete.
            // MemoryStream.ToArray still works after the stream has been closed by that dispose.
            using (var zip = new GZipStream(compressed, CompressionMode.Compress))
            {
                emi.WriteToStream(zip);
            }
            device.EmiCache2 = compressed.ToArray();
        }

        /// <summary>
        /// Works like the restore step in VerifyEniRoundTrip but for V30 slaves. It also restores
        /// custom process variable names, writes entries with the true flag, and reports whether
        /// anything changed.
        /// </summary>
        public static bool SyncSlaveAttributes(List<SlaveSnapshot> originals, List<SlaveSnapshotV2> current)
        {
            bool changed = false;
            if (originals.Count == current.Count)
            {
                // Both lists are sorted in place by unique id, so callers see their lists
                // reordered.
                originals.Sort(SlaveSnapshot.CompareById);
                current.Sort(SlaveSnapshotV2.CompareById);
                // Restoring starts only when every sorted position pairs the same id.
                if (originals.Where((snapshot, index) => current[index].MatchesId(snapshot)).Count() == current.Count)
                {
                    for (int i = 0; i < current.Count; i++)
                    {
                        if (originals[i].UniqueSlaveId == current[i].UniqueSlaveId)
                        {
                            if (originals[i].Address != current[i].Address)
                            {
                                current[i].Slave.Address = originals[i].Address;
                                changed = true;
                            }
                            if (!originals[i].Name.Equals(current[i].Name))
                            {
                                current[i].Slave.Name = originals[i].Name;
                                changed = true;
                            }
                            if (originals[i].Pdos.Count == current[i].Pdos.Count)
                            {
                                for (int j = 0; j < current[i].Pdos.Count; j++)
                                {
                                    // The PDO walk stops at the first index mismatch, and the
                                    // entry walk does the same for entries.
                                    if (current[i].Pdos[j].Index != originals[i].Pdos[j].Index)
                                    {
                                        break;
                                    }
                                    if (current[i].Pdos[j].Sm != originals[i].Pdos[j].Sm)
                                    {
                                        current[i].Pdos[j].Sm = originals[i].Pdos[j].Sm;
                                        current[i].Slave.PdosData.Write(current[i].Pdos[j], null, null, false);
                                        changed = true;
                                    }
                                    if (originals[i].Pdos[j].PdoEntries.Count == current[i].Pdos[j].PdoEntries.Count)
                                    {
                                        bool entriesChanged = false;
                                        for (int k = 0; k < current[i].Pdos[j].PdoEntries.Count; k++)
                                        {
                                            if (current[i].Pdos[j].PdoEntries[k].Index != originals[i].Pdos[j].PdoEntries[k].Index)
                                            {
                                                break;
                                            }
                                            // Comment and custom name are restored only where the
                                            // subindexes match, with null equal to null.
                                            if (SlaveSnapshot.EqualNullable(current[i].Pdos[j].PdoEntries[k].Subindex, originals[i].Pdos[j].PdoEntries[k].Subindex))
                                            {
                                                if (!SlaveSnapshot.EqualStrings(current[i].Pdos[j].PdoEntries[k].Comment, originals[i].Pdos[j].PdoEntries[k].Comment))
                                                {
                                                    current[i].Pdos[j].PdoEntries[k].Comment = originals[i].Pdos[j].PdoEntries[k].Comment;
                                                    entriesChanged = true;
                                                }
                                                if (!SlaveSnapshot.EqualStrings(current[i].Pdos[j].PdoEntries[k].CustomProcessVariableName, originals[i].Pdos[j].PdoEntries[k].CustomProcessVariableName))
                                                {
                                                    current[i].Pdos[j].PdoEntries[k].CustomProcessVariableName = originals[i].Pdos[j].PdoEntries[k].CustomProcessVariableName;
                                                    entriesChanged = true;
                                                }
                                            }
                                        }
                                        if (entriesChanged)
                                        {
                                            current[i].Slave.PdosData.Write(current[i].Pdos[j], null, current[i].Pdos[j].PdoEntries, true);
                                            changed = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Converts a project of the previous format into devices of the current format.
        /// </summary>
        public static List<V30.EcDevice> ImportFromStream(App.Ethercat.Configuration.EngineSession session, Stream stream, bool silent, string path)
        {
            // The temporary source is disposed when the method ends. A failed load returns null
            // before the session is touched.
            using (DeviceSource source = new DeviceSource(null, null))
            {
                if (!source.Configuration.Load(stream, path, false))
                {
                    return null;
                }
                // The profile scope spans all devices; if the first Next call fails, null is
                // returned.
                using (ProfileScope scope = ProfileScope.Begin(source.Configuration.Devices.Count))
                {
                    if (!scope.Next())
                    {
                        return null;
                    }
                    bool tasksMerged = false;
                    // The session's device list is cleared before migration, and each converted
                    // device is added to it in turn.
                    session.GetConfiguration().Devices.Clear();
                    foreach (EcDevice oldDevice in source.Configuration.Devices)
                    {
                        // When invisible slaves share addresses, all invisible slaves are
                        // renumbered from 65536 in list order. For example, 1001, 1001 and 1002
                        // become 65536, 65537 and 65538.
                        List<EcSlave> invisibleSlaves = oldDevice.Slaves.Where(slave => slave.SettingsData.Settings.Invisible).ToList();
                        List<uint> addresses = invisibleSlaves.Select(slave => slave.Address).ToList();
                        List<uint> distinctAddresses = addresses.Distinct().ToList();
                        if (addresses.Count != distinctAddresses.Count)
                        {
                            uint nextAddress = 65536u;
                            foreach (EcSlave slave in invisibleSlaves)
                            {
                                slave.Address = nextAddress++;
                            }
                            oldDevice.UpdateDependencies(false);
                        }
                        if (EcEniEngineDefaults.EnableXmlSlaveSupport)
                        {
                            bool xmlChanged = false;
                            foreach (EcSlave slave in oldDevice.Slaves)
                            {
                                // With XML slave support, a slave whose XML source has settings
                                // but no value for entry (1, 0) gets the localized default value,
                                // and dependencies are updated once afterwards.
                                if (slave.GetEniSlave() != null && slave.GetEniSlave().GetXmlSlaveSource() != null &&
                                    slave.GetEniSlave().GetXmlSlaveSource().Settings.Count != 0 &&
                                    !slave.GetEniSlave().GetXmlSlaveSource().HasEntryValue(1u, 0u))
                                {
                                    slave.GetEniSlave().GetXmlSlaveSource().SetEntryValueByIndex(1u, 0u, Localization.Messages.XmlSlaveDefaultValue(), false);
                                    xmlChanged = true;
                                }
                            }
                            if (xmlChanged)
                            {
                                oldDevice.UpdateDependencies(false);
                            }
                        }
                        // Every PDO's sync manager is enabled, then the slave's ENI document is
                        // marked not dirty.
                        foreach (EcSlave slave in oldDevice.Slaves)
                        {
                            foreach (EcEniSlavePdo.Pdo pdo in slave.GetEniSlave().PdosData.Pdos)
                            {
                                slave.GetEniSlave().PdosData.EnableUsedSyncManager(pdo);
                            }
                            slave.GetEniSlave().GetEniDocument().SetDirty(false);
                        }
                        // Groups get ids 10, 11, … in list order. A group without an HC name is
                        // named from the format with its list index. GetGroups is indexed by the
                        // same position as GroupsData.Groups.
                        if (oldDevice.GroupsData.Groups.Count > 0)
                        {
                            ushort nextGroupId = 10;
                            foreach (EcDeviceCfgGroups.Group group in oldDevice.GroupsData.Groups)
                            {
                                ConfigHandle.EniGroup eniGroup = oldDevice.GetEniSlaveLocator().GetGroups()[oldDevice.GroupsData.Groups.IndexOf(group)];
                                eniGroup.SetId(nextGroupId++);
                                if (string.IsNullOrEmpty(group.HcGroupName))
                                {
                                    eniGroup.SetName(string.Format(Localization.Messages.GroupNameFormat(), oldDevice.GroupsData.Groups.IndexOf(group)));
                                }
                                else
                                {
                                    eniGroup.SetName(group.HcGroupName);
                                }
                                oldDevice.GetEniSlaveLocator().UpdateGroup(eniGroup, false);
                            }
                        }
                        // Duplicate task ids only set tasksMerged, which turns off the ENI
                        // comparison. The flag is not reset per device, so it stays set for every
                        // later device.
                        if (oldDevice.SettingsData.Settings.CyclicTasks.Count > 1)
                        {
                            var uniqueTasks = new List<EcDeviceCfgSettings.CyclicTask>();
                            foreach (EcDeviceCfgSettings.CyclicTask task in oldDevice.SettingsData.Settings.CyclicTasks)
                            {
                                if (!uniqueTasks.Any(item => item.TaskId.Equals(task.TaskId)))
                                {
                                    uniqueTasks.Add(task);
                                }
                            }
                            if (uniqueTasks.Count != oldDevice.SettingsData.Settings.CyclicTasks.Count)
                            {
                                tasksMerged = true;
                            }
                        }
                        byte[] oldEni = null;
                        // The old ENI is generated in export mode, which is switched off again
                        // right away; a generation failure returns null.
                        if (V30.EcDefaultSettings.CompareEniOnProjectUpgrade)
                        {
                            using (var eniStream = new MemoryStream())
                            {
                                oldDevice.GetEniSlaveLocator().SetExportMode(true);
                                bool generated = oldDevice.GenerateEni(eniStream);
                                oldDevice.GetEniSlaveLocator().SetExportMode(false);
                                if (!generated)
                                {
                                    return null;
                                }
                                oldEni = eniStream.ToArray();
                            }
                        }
                        // The EMI is moved to V30 by writing it to a stream, rewinding, and
                        // loading it.
                        var emi = new V30.EcEmi();
                        using (var emiStream = new MemoryStream())
                        {
                            oldDevice.Emi.WriteToStream(emiStream);
                            emiStream.Position = 0L;
                            emi.Load(emiStream);
                        }
                        V30.EcDevice newDevice = session.GetConfiguration().CreateDevice(emi);
                        session.GetConfiguration().Devices.Add(newDevice);
                        CopyCustomProperties(oldDevice.CustomProperties, newDevice.GetCustomProperties());
                        // Members of disabled slave groups get new slaves too, so the disabled
                        // groups below can refer to them.
                        var allSlaves = new List<EcSlave>();
                        allSlaves.AddRange(oldDevice.Slaves);
                        foreach (EcDevice.DisabledSlave disabled in oldDevice.DisabledSlaves)
                        {
                            allSlaves.AddRange(disabled.Members);
                        }
                        var slaveMap = new Dictionary<EcSlave, V30.EcSlave>();
                        foreach (EcSlave oldSlave in allSlaves)
                        {
                            // Each new slave is set up under a locked cache handle: it gets a copy
                            // of the resolved ENI slave, then name, address, properties and
                            // settings, then its dependencies. Only after that is it unlocked and
                            // added.
                            V30.EcSlave newSlave = newDevice.CreateSlave(oldSlave.VendorId, oldSlave.ProductCode, oldSlave.RevisionNo);
                            newSlave.GetSlaveCache().GetConfigHandle().SetLocked(true);
                            EcEniSlave eniSlave = ResolveEniSlave(newSlave.GetSlaveCache(), oldSlave.GetEniSlave());
                            newSlave.ReplaceEniSlave(eniSlave.Copy());
                            CopySlave(oldSlave, newSlave);
                            slaveMap.Add(oldSlave, newSlave);
                            newSlave.UpdateSlaveDependencies(false);
                            newSlave.GetSlaveCache().GetConfigHandle().SetLocked(false);
                            newDevice.Children.Add(newSlave);
                        }
                        var disabledGroups = new List<V30.EcDevice.DisabledSlaveGroup>();
                        if (oldDevice.DisabledSlaves.Count > 0)
                        {
                            foreach (EcDevice.DisabledSlave disabled in oldDevice.DisabledSlaves)
                            {
                                var members = new List<V30.EcSlave>();
                                foreach (EcSlave member in disabled.Members)
                                {
                                    // The map is searched by reference; a member with no entry
                                    // adds null to the group.
                                    members.Add(slaveMap.FirstOrDefault(pair => ReferenceEquals(pair.Key, member)).Value);
                                }
                                var disabledGroup = new V30.EcDevice.DisabledSlaveGroup();
                                disabledGroup.SetSlaves(members);
                                foreach (EcEniSlave removed in disabled.Head.GetEniSlave().GetSlaveToRemove().ToList())
                                {
                                    var entry = new V30.EcTree.Entry();
                                    // A removed slave without a parent, or under the root, becomes
                                    // a master entry on the new device. Otherwise it becomes a
                                    // slave entry under its mapped parent, using the port on which
                                    // the parent connects to it.
                                    if (removed.Parent == null || removed.Parent.IsRootSlave)
                                    {
                                        entry.Type = V30.EcTree.EntryType.EMaster;
                                        entry.Dst = newDevice;
                                    }
                                    else
                                    {
                                        entry.Type = V30.EcTree.EntryType.ESlave;
                                        entry.Dst = slaveMap.FirstOrDefault(pair => pair.Key.Address == removed.Parent.Address).Value;
                                        EcEniSlave.SlavePort parentPort = removed.Parent.Ports.FirstOrDefault(item => ReferenceEquals(item.ConnectedSlave, removed));
                                        if (parentPort != null)
                                        {
                                            entry.TypeDataAsUint = V30.EcTree.PortNameToPort(EcEniSlave.SlavePort.GetPortShortName(parentPort.Name));
                                        }
                                    }
                                    entry.Src = slaveMap.FirstOrDefault(pair => pair.Key.Address == removed.Address).Value;
                                    disabledGroup.GetTree().Entries.Add(entry);
                                }
                                disabledGroups.Add(disabledGroup);
                            }
                        }
                        // The project file is suspended while settings and tree are built and
                        // resumed after the new ENI is generated.
                        newDevice.GetProjectFile().SetSuspended(true);
                        CopyDeviceSettings(oldDevice, slaveMap, newDevice);
                        EcDevice.DeviceTree oldTree = EcDevice.DeviceTree.FromEcDevice(oldDevice);
                        var tree = new V30.EcTree();
                        foreach (EcDevice.DeviceTree.Entry treeEntry in oldTree.Entries)
                        {
                            V30.EcTreeDevice destination;
                            EcSlave slave;
                            V30.EcTree.Entry newEntry;
                            if (treeEntry.Type == EcDevice.DeviceTree.EntryType.EMaster)
                            {
                                destination = newDevice;
                            }
                            else if (treeEntry.Type == EcDevice.DeviceTree.EntryType.EHcSlave)
                            {
                                destination = newDevice;
                            }
                            else
                            {
                                // A slave entry whose parent address has no slave is skipped, as
                                // is any entry whose own slave address is not found.
                                EcSlave parent = oldDevice.Slaves.FirstOrDefault(item => item.Address == treeEntry.ParentSlave);
                                if (parent == null)
                                {
                                    continue;
                                }
                                destination = slaveMap[parent];
                            }
                            slave = oldDevice.Slaves.FirstOrDefault(item => item.Address == treeEntry.Slave);
                            if (slave != null)
                            {
                                newEntry = new V30.EcTree.Entry { Dst = destination, Src = slaveMap[slave] };
                                if (treeEntry.Type == EcDevice.DeviceTree.EntryType.EMaster)
                                {
                                    newEntry.Type = V30.EcTree.EntryType.EMaster;
                                    newEntry.TypeDataAsUint = V30.EcTree.PortNameToPort(treeEntry.ParentPort);
                                }
                                else if (treeEntry.Type == EcDevice.DeviceTree.EntryType.EHcSlave)
                                {
                                    newEntry.Type = V30.EcTree.EntryType.EHcSlave;
                                    // An HC slave entry carries its HC group. When a previous port
                                    // is known and the previous slave exists, it carries an array
                                    // of group, previous slave's unique id and port instead.
                                    newEntry.TypeDataAsUint = treeEntry.HcGroup;
                                    uint previousAddress;
                                    EcEniSlave.SlavePort.PortName previousPort;
                                    if (slave.GetEniSlave().GetPreviousPortFromConfigSettings(out previousAddress, out previousPort))
                                    {
                                        V30.EcSlave previous = newDevice.Slaves.FirstOrDefault(item => item.Address == previousAddress);
                                        if (previous != null)
                                        {
                                            newEntry.TypeDataAsUintArray = new uint[] { newEntry.TypeDataAsUint, previous.UniqueId, (uint)previousPort };
                                        }
                                    }
                                }
                                else
                                {
                                    newEntry.Type = V30.EcTree.EntryType.ESlave;
                                    newEntry.TypeDataAsUint = V30.EcTree.PortNameToPort(treeEntry.ParentPort);
                                }
                                tree.Add(newEntry);
                            }
                        }
                        foreach (V30.EcSlave newSlave in newDevice.Slaves)
                        {
                            // Unique ids are cleared on every cached ENI slave, and each cache is
                            // then set from its own contents.
                            foreach (EcEniSlave eniSlave in newSlave.GetSlaveCache().EsiSlaveCache.Get())
                            {
                                if (eniSlave.UniqueId != 0u)
                                {
                                    eniSlave.UniqueId = 0u;
                                }
                            }
                        }
                        foreach (V30.EcSlave newSlave in newDevice.Slaves)
                        {
                            newSlave.GetSlaveCache().EsiSlaveCache.Set(newSlave.GetSlaveCache().EsiSlaveCache.Get());
                        }
                        // Tree, disabled groups and dependencies are applied in this order before
                        // the new ENI is generated.
                        newDevice.Tree = tree;
                        newDevice.RestoreDisabledSlaves(disabledGroups);
                        newDevice.UpdateDependencies(true);
                        byte[] newEni = null;
                        using (var eniStream = new MemoryStream())
                        {
                            if (newDevice.GenerateEni(eniStream))
                            {
                                newEni = eniStream.ToArray();
                            }
                        }
                        newDevice.GetProjectFile().SetSuspended(false);
                        // ENIs are compared only when both exist, no tasks were merged, and the
                        // setting is on. Lines starting with any of the five localized prefixes
                        // are ignored.
                        if (oldEni != null && newEni != null && !tasksMerged && V30.EcDefaultSettings.CompareEniOnProjectUpgrade)
                        {
                            string[] ignoredLines = new string[]
                            {
                                Localization.Messages.IgnoredEniLine1(),
                                Localization.Messages.IgnoredEniLine2(),
                                Localization.Messages.IgnoredEniLine3(),
                                Localization.Messages.IgnoredEniLine4(),
                                Localization.Messages.IgnoredEniLine5()
                            };
                            var oldSnapshot = new EniSnapshot(oldEni, ignoredLines);
                            var newSnapshot = new EniSnapshot(newEni, ignoredLines);
                            // A mismatch clears every migrated device from the session and returns
                            // null.
                            if (!newSnapshot.Equals2(oldSnapshot))
                            {
                                session.GetConfiguration().Devices.Clear();
                                return null;
                            }
                        }
                    }
                }
                return session.GetConfiguration().Devices;
            }
        }

        internal static EcEniSlave ResolveEniSlave(App.Engine.CoreSession session, EcEniSlave source)
        {
            EcEniSlave target;
            // The lookup uses the source session's cache by unique id when one is set, and by
            // vendor, product and revision otherwise.
            if (source.UniqueId > 0u)
            {
                target = source.GetEniDocument().GetSession().EsiSlaveCache.FindEsiSlaveById(source.UniqueId, true);
            }
            else
            {
                target = source.GetEniDocument().GetSession().EsiSlaveCache.FindEsiSlave(source.VendorId, source.ProductCode, source.RevisionNo, true);
            }
            if (target != null)
            {
                // A found slave whose identity differs triggers an assertion and is replaced by a
                // copy of the source with group settings and copy links reset.
                if (source.VendorId != target.VendorId || source.ProductCode != target.ProductCode || source.RevisionNo != target.RevisionNo)
                {
                    EcResources.Logger.InternalError.ShowAssertion(Localization.Messages.SlaveMismatchAssert() + source.Name);
                    target = source.Copy();
                    target.ResetGroupSettings();
                    target.ResetCopyLinks();
                }
            }
            // When nothing was found, the target session is searched by identity, and as a last
            // step a reset copy of the source is used.
            if (target == null)
            {
                target = session.FindEsiSlave(source.VendorId, source.ProductCode, source.RevisionNo, true);
                if (target == null)
                {
                    target = source.Copy();
                    target.ResetGroupSettings();
                    target.ResetCopyLinks();
                }
            }
            if (target.UniqueId == 0u)
            {
                session.EsiSlaveCache.FindEsiSlave(source.VendorId, source.ProductCode, source.RevisionNo, true);
            }
            // The modules cache of the source's session is copied into the target session before
            // the content lookup.
            session.CopyModulesCache(source.GetEniDocument().GetSession());
            EcEniSlave result = session.EsiSlaveCache.FindEsiSlaveByContent(target);
            if (result == null)
            {
                // When no cached slave matches by content, the target cache is emptied completely,
                // so only the slave added here remains in it.
                while (session.EsiSlaveCache.Count > 0)
                {
                    session.EsiSlaveCache.Remove(session.EsiSlaveCache.Get(0));
                }
                uint uniqueId = session.EsiSlaveCache.NextUniqueId;
                ConfigHandle previousHandle = target.GetEniDocument();
                // The target is attached to the session's handle only while it is copied, and then
                // reattached to its former document, so the copy belongs to the target session.
                ConfigHandle.Attach(target, session.GetConfigHandle());
                EcEniSlave copy = target.Copy();
                ConfigHandle.Attach(target, previousHandle);
                copy.ResetCopyLinks();
                // The copy is added under the cache's next unique id, with copy links reset.
                result = session.EsiSlaveCache.Add(uniqueId, copy);
            }
            return result;
        }

        private static void CopyDeviceSettings(EcDevice oldDevice, Dictionary<EcSlave, V30.EcSlave> slaveMap, V30.EcDevice newDevice)
        {
            newDevice.Name = oldDevice.Name;
            EcDeviceCfgSettings.DeviceSettings oldSettings = oldDevice.SettingsData.Settings;
            V30.EcDeviceCfgSettings.DeviceSettings newSettings = newDevice.SettingsData.Settings;
            newSettings.SelectedNetworkAdapter = oldSettings.SelectedNetworkAdapter;
            newSettings.EoeUseEndPointDriver = oldSettings.EoeUseEndPointDriver;
            newSettings.EoeConnectionName = oldSettings.EoeConnectionName;
            newSettings.CycleTimeUs = oldSettings.CycleTimeUs;
            // Cycle frequency is cleared rather than copied.
            newSettings.CycleFrequency = null;
            // Mode and DC mode are converted by numeric enum value, so both sides must keep the
            // same numbering.
            newSettings.ModeUntilV28 = (V30.EcDeviceCfgSettings.MasterModeUntilV28)oldSettings.Mode;
            newSettings.Mode = (V30.EcDeviceCfgSettings.MasterMode)oldSettings.Mode;
            newSettings.InitCmdsRetries = oldSettings.InitCmdsRetries;
            newSettings.LocalEniFile = oldSettings.LocalEniFile;
            newSettings.DcMode = (V30.EcDeviceCfgSettings.SettingsDcMode)oldSettings.DcMode;
            newSettings.ContinuousRunTimeMeasuring = oldSettings.ContinuousRunTimeMeasuring;
            newSettings.SyncWindowMonitoring = oldSettings.SyncWindowMonitoring;
            newSettings.SystemTime64Bit = oldSettings.SystemTime64Bit;
            newSettings.ExternalSyncSlaveAddress = oldSettings.ExternalSyncSlaveAddress;
            newSettings.SourceMacAddress = oldSettings.SourceMacAddress;
            // Master properties and cyclic tasks are cleared first and then copied item by item,
            // including duplicate task ids.
            newSettings.MasterProperties.Clear();
            foreach (EcDeviceCfgSettings.MasterProperty property in oldSettings.MasterProperties)
            {
                newSettings.MasterProperties.Add(new V30.EcDeviceCfgSettings.MasterProperty { Name = property.Name, Value = property.Value });
            }
            newSettings.CyclicTasks.Clear();
            foreach (EcDeviceCfgSettings.CyclicTask task in oldSettings.CyclicTasks)
            {
                newSettings.CyclicTasks.Add(new V30.EcDeviceCfgSettings.CyclicTask { Comment = task.Comment, CycleTime = task.CycleTime, TaskId = task.TaskId });
            }
            newDevice.SettingsData.Write(newSettings, false);
            // Each trace variable's BitOffset is set to its position in the old list (the first
            // one found by IndexOf), and IsInput is set to false.
            if (oldDevice.TraceData.Variables.Count > 0)
            {
                foreach (EcDeviceCfgTraceData.Variable variable in oldDevice.TraceData.Variables)
                {
                    var newVariable = new V30.EcDeviceCfgTraceData.Variable
                    {
                        Name = variable.Name,
                        BitOffset = (uint)oldDevice.TraceData.Variables.IndexOf(variable),
                        BitSize = variable.BitSize,
                        DataType = variable.DataType,
                        IsInput = false
                    };
                    newDevice.TraceData.Variables.Add(newVariable);
                }
            }
            foreach (EcDeviceCfgGroups.Group group in oldDevice.GroupsData.Groups)
            {
                var newGroup = new V30.EcDeviceCfgGroups.Group
                {
                    Members = group.Members.Select(id => slaveMap.FirstOrDefault(pair => pair.Key.UniqueSlaveId == id)).Select(pair => pair.Value.UniqueId).ToList(),
                    PinGroup = group.PinGroup,
                    PdiInOffset = group.PdiInOffset,
                    PdiOutOffset = group.PdiOutOffset,
                    HcIdentificationValue = group.HcIdentificationValue,
                    HcGroupName = group.HcGroupName
                };
                // Name and MSU id come from the ENI group at the same list position as the
                // configuration group.
                ConfigHandle.EniGroup eniGroup = oldDevice.GetEniSlaveLocator().GetGroups()[oldDevice.GroupsData.Groups.IndexOf(group)];
                newGroup.Name = eniGroup.GetName();
                newGroup.MsuId = eniGroup.GetMsuId();
                newDevice.GroupsData.Add(newGroup, true);
            }
            // Both link ends are mapped by physical address to new unique ids, so both addresses
            // must belong to mapped slaves.
            foreach (EcDeviceCfgSlaveToSlave.CopyLink link in oldDevice.SlaveToSlaveData.CopyLinks)
            {
                var newLink = new V30.EcDeviceCfgSlaveToSlave.CopyLink
                {
                    Src = new V30.EcDeviceCfgSlaveToSlave.CopyLinkEntry
                    {
                        UniqueId = slaveMap.FirstOrDefault(pair => pair.Key.Address == link.Src.PhysAddress).Value.UniqueId,
                        BitOffset = link.Src.BitOffset,
                        PdoIndex = link.Src.PdoIndex
                    },
                    Dst = new V30.EcDeviceCfgSlaveToSlave.CopyLinkEntry
                    {
                        UniqueId = slaveMap.FirstOrDefault(pair => pair.Key.Address == link.Dst.PhysAddress).Value.UniqueId,
                        BitOffset = link.Dst.BitOffset,
                        PdoIndex = link.Dst.PdoIndex
                    },
                    BitSize = link.BitSize,
                    IsReadOnly = link.IsReadOnly
                };
                newDevice.SlaveToSlaveData.CopyLinks.Add(newLink);
            }
        }

        private static void CopySlave(EcSlave oldSlave, V30.EcSlave newSlave)
        {
            newSlave.Name = oldSlave.Name;
            newSlave.Address = oldSlave.Address;
            CopyCustomProperties(oldSlave.CustomProperties, newSlave.GetCustomProperties());
            // Slave settings are copied from the old slave's ENI slave.
            DeviceConfigurator.CopySlaveSettings(oldSlave.GetEniSlave(), newSlave);
        }

        private static void CopyCustomProperties(EcCustomPropertyList properties, App.SlaveConfiguration.ConfigStore store)
        {
            var oldValues = new List<EcConfiguration.KeyValue<string, string>>();
            // Old properties are serialized to key-value pairs, converted to the V30 pair type one
            // by one, and loaded into the new store.
            properties.SerializeToXml(oldValues);
            var newValues = new List<V30.EcConfiguration.KeyValue<string, string>>();
            foreach (EcConfiguration.KeyValue<string, string> value in oldValues)
            {
                newValues.Add(new V30.EcConfiguration.KeyValue<string, string>(value.Key, value.Value));
            }
            store.LoadFromKeyValues(newValues);
        }

        /// <summary>
        /// Line based image of a generated ENI, used to compare two ENI files while ignoring selected lines.
        /// </summary>
        public class EniSnapshot
        {
            /// <summary>
            /// Holds the kept lines in file order; Equals2 compares them.
            /// </summary>
            private readonly string[] lines;

            public EniSnapshot(byte[] data, string[] ignoredPrefixes = null)
            {
                lines = SplitLines(data, ignoredPrefixes);
            }

            private static string[] SplitLines(byte[] data, string[] ignoredPrefixes)
            {
                var result = new List<string>();
                if (data != null && data.Length != 0)
                {
                    // The bytes are decoded as UTF-8 and split on '\n'. A line is dropped when its
                    // trimmed text starts with an ignored prefix, and a trailing '\r' is removed,
                    // so "\r\n" and "\n" endings compare equal. Null or empty data gives no lines.
                    string[] allLines = Encoding.UTF8.GetString(data, 0, data.Length).Split('\n');
                    for (int i = 0; i < allLines.Length; i++)
                    {
                        string line = allLines[i];
                        if (ignoredPrefixes == null || !ignoredPrefixes.Any(prefix => line.Trim().StartsWith(prefix)))
                        {
                            result.Add(line.TrimEnd('\r'));
                        }
                    }
                }
                return result.ToArray();
            }

            /// <summary>
            /// Equal only with the same line count and ordinal string equality at every position.
            /// </summary>
            public bool Equals2(EniSnapshot other)
            {
                string[] own = lines;
                string[] others = other.lines;
                if (own.Length != others.Length)
                {
                    return false;
                }
                for (int i = 0; i < own.Length; i++)
                {
                    if (!own[i].Equals(others[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Writes the kept lines, so ignored lines do not appear in the file.
            /// </summary>
            public void SaveToFile(string path)
            {
                File.WriteAllLines(path, lines);
            }
        }

        private class ConfigXmlLoader : App.Diagnostics.EcExpandedXmlFile.IXmlFilter
        {
            /// <summary>
            /// Keyed by the device's config handle. ReadDeviceSettings creates each entry;
            /// ReadSlaveSettings and ReadSlave expect it to exist, so device settings must be read
            /// first.
            /// </summary>
            public readonly Dictionary<ConfigHandle, DeviceXmlData> devicesByConfig;

            public ConfigXmlLoader()
            {
                devicesByConfig = new Dictionary<ConfigHandle, DeviceXmlData>();
            }

            public void ReadSlaveSettings(EsiContext context, XPathNavigator navigator, ConfigHandle device)
            {
                // The indexer throws if device settings were not read for this handle.
                DeviceXmlData data = devicesByConfig[device];
                XPathNavigator node = navigator.SelectSingleNode(Localization.Messages.EmiPath());
                if (node != null)
                {
                    data.Emi.ReadXml(node);
                }
                node = navigator.SelectSingleNode(Localization.Messages.CustomPropertiesPath());
                if (node != null)
                {
                    XPathNodeIterator iterator = node.Select(Localization.Messages.CustomPropertyNode());
                    var properties = new EcCustomPropertyList();
                    ReadCustomProperties(properties, context, iterator);
                    properties.SerializeToXml(data.CustomProperties);
                }
                node = navigator.SelectSingleNode(Localization.Messages.EoePath());
                if (node != null)
                {
                    // An empty attribute value means absent; only a present value overwrites the
                    // EoE flag or the connection name.
                    string useEndPointDriver = node.GetAttribute(Localization.Messages.EoeUseEndPointDriverAttribute(), Localization.Messages.Empty());
                    if (useEndPointDriver != string.Empty)
                    {
                        data.IsEoeUseEndPointDriverSet = EniFileWriter.ReadBool(context, useEndPointDriver);
                    }
                    string connectionName = node.GetAttribute(Localization.Messages.EoeConnectionNameAttribute(), Localization.Messages.Empty());
                    if (connectionName != string.Empty)
                    {
                        data.EoeConnectionName = connectionName;
                    }
                }
            }

            public void ReadDeviceSettings(EsiContext context, XPathNavigator navigator, ConfigHandle device)
            {
                // Each device gets fresh data, and Dictionary.Add throws if the same handle is
                // read twice.
                var data = new DeviceXmlData();
                data.Emi = new EcEmi();
                // The cycle time key is used directly as the XPath. A missing node is only logged;
                // the value is stored as decimal text for uint.Parse in ImportDevices.
                XPathNavigator node = navigator.SelectSingleNode(Localization.Messages.CycleTimeKey());
                if (node != null)
                {
                    data.Settings.Add(Localization.Messages.CycleTimeKey(), EniFileWriter.ReadUInt32(context, node).ToString());
                }
                else
                {
                    EniFileWriter.LogMissing(context, navigator, Localization.Messages.MissingCycleTime());
                }
                node = navigator.SelectSingleNode(Localization.Messages.InitCmdRetriesKey());
                if (node != null)
                {
                    data.Settings.Add(Localization.Messages.InitCmdRetriesKey(), EniFileWriter.ReadUInt32(context, node).ToString());
                }
                node = navigator.SelectSingleNode(Localization.Messages.LocalEniFilePath());
                if (node != null)
                {
                    data.LocalEniFile = node.Value;
                }
                // The mode is cast from uint. Values outside the four named members keep their
                // number, and ImportDevices then leaves the mode unchanged.
                node = navigator.SelectSingleNode(Localization.Messages.ModePath());
                if (node != null)
                {
                    data.Mode = (XmlMasterMode)EniFileWriter.ReadUInt32(context, node);
                }
                else
                {
                    EniFileWriter.LogMissing(context, navigator, Localization.Messages.MissingMode());
                }
                node = navigator.SelectSingleNode(Localization.Messages.AdvancedSettingsPath());
                if (node != null)
                {
                    ReadAdvancedSettings(data, node);
                }
                devicesByConfig.Add(device, data);
            }

            /// <summary>
            /// Both null guards return when AssertArgument returns true. Otherwise the list is
            /// cleared and filled from the nodes; nodes without a name are logged and skipped, and
            /// a missing value attribute gives the empty string.
            /// </summary>
            private static void ReadCustomProperties(EcCustomPropertyList properties, EsiContext context, XPathNodeIterator iterator)
            {
                if (EcResources.Logger.InternalError.AssertArgument(context != null, Localization.Messages.NullContext()))
                {
                    return;
                }
                if (EcResources.Logger.InternalError.AssertArgument(iterator != null, Localization.Messages.NullIterator()))
                {
                    return;
                }
                properties.Clear();
                while (iterator.MoveNext())
                {
                    if (iterator.Current != null)
                    {
                        string name = iterator.Current.GetAttribute(Localization.Messages.NameAttribute(), Localization.Messages.Empty());
                        if (name == string.Empty)
                        {
                            EniFileWriter.LogMissing(context, iterator.Current, Localization.Messages.MissingPropertyName());
                        }
                        else
                        {
                            string value = iterator.Current.GetAttribute(Localization.Messages.ValueAttribute(), Localization.Messages.Empty());
                            properties.Add(name, value);
                        }
                    }
                }
            }

            /// <summary>
            /// Works like ReadCustomProperties but fills a dictionary, so a repeated variable name
            /// makes Add throw.
            /// </summary>
            private static void ReadVariableNames(Dictionary<string, string> names, EsiContext context, XPathNodeIterator iterator)
            {
                if (EcResources.Logger.InternalError.AssertArgument(context != null, Localization.Messages.NullContext()))
                {
                    return;
                }
                if (EcResources.Logger.InternalError.AssertArgument(iterator != null, Localization.Messages.NullIterator()))
                {
                    return;
                }
                names.Clear();
                while (iterator.MoveNext())
                {
                    if (iterator.Current != null)
                    {
                        string name = iterator.Current.GetAttribute(Localization.Messages.NameAttribute(), Localization.Messages.Empty());
                        if (name == string.Empty)
                        {
                            EniFileWriter.LogMissing(context, iterator.Current, Localization.Messages.MissingVariableName());
                        }
                        else
                        {
                            string value = iterator.Current.GetAttribute(Localization.Messages.ValueAttribute(), Localization.Messages.Empty());
                            names.Add(name, value);
                        }
                    }
                }
            }

            /// <summary>
            /// All five keys are always added, with an empty string for each missing attribute;
            /// ImportDevices then sees the keys as present.
            /// </summary>
            private void ReadAdvancedSettings(DeviceXmlData data, XPathNavigator navigator)
            {
                string value = navigator.GetAttribute(Localization.Messages.DcModeAttribute(), Localization.Messages.Empty());
                data.Settings.Add(Localization.Messages.DcModeKey(), value);
                value = navigator.GetAttribute(Localization.Messages.ContinuousRunTimeMeasuringAttribute(), Localization.Messages.Empty());
                data.Settings.Add(Localization.Messages.ContinuousRunTimeMeasuringKey(), value);
                value = navigator.GetAttribute(Localization.Messages.SyncWindowMonitoringAttribute(), Localization.Messages.Empty());
                data.Settings.Add(Localization.Messages.SyncWindowMonitoringKey(), value);
                value = navigator.GetAttribute(Localization.Messages.SystemTime64BitAttribute(), Localization.Messages.Empty());
                data.Settings.Add(Localization.Messages.SystemTime64BitKey(), value);
                value = navigator.GetAttribute(Localization.Messages.ExtraAdvancedAttribute(), Localization.Messages.Empty());
                data.Settings.Add(Localization.Messages.ExtraAdvancedKey(), value);
            }

            /// <summary>
            /// A slave's custom properties and, with XML slave support, its variable names are
            /// appended to the owning device's entry, found through the slave's ENI document.
            /// </summary>
            public void ReadSlave(EsiContext context, XPathNavigator navigator, EcEniSlave slave)
            {
                if (EcResources.Logger.InternalError.AssertArgument(navigator != null, (string)null))
                {
                    return;
                }
                var slaveData = new SlaveXmlData();
                // The address recorded here is what ImportDevices matches against device slave
                // addresses.
                slaveData.PhysAddress = slave.Address;
                XPathNavigator node = navigator.SelectSingleNode(Localization.Messages.CustomPropertiesPath());
                if (node != null)
                {
                    XPathNodeIterator iterator = node.Select(Localization.Messages.CustomPropertyNode());
                    var properties = new EcCustomPropertyList();
                    ReadCustomProperties(properties, context, iterator);
                    properties.SerializeToXml(slaveData.Properties);
                }
                if (EcEniEngineDefaults.EnableXmlSlaveSupport)
                {
                    node = navigator.SelectSingleNode(Localization.Messages.CustomVariablesPath());
                    if (node != null)
                    {
                        XPathNodeIterator iterator = node.Select(Localization.Messages.VariableNode());
                        ReadVariableNames(slaveData.CustomVariablePropertyName, context, iterator);
                    }
                }
                devicesByConfig[slave.GetEniDocument()].Slaves.Add(slaveData);
            }

            public class SlaveXmlData
            {
                public SlaveXmlData()
                {
                    Properties = new List<KeyValuePair<string, string>>();
                    CustomVariablePropertyName = new Dictionary<string, string>();
                }

                /// <summary>
                /// The ENI slave's address at read time, used as the lookup key in ImportDevices.
                /// </summary>
                public uint PhysAddress { get; set; }

                public List<KeyValuePair<string, string>> Properties { get; private set; }

                /// <summary>
                /// Maps keys of prefix plus "pdoIndex:entryIndex" in hex to the custom names turned
                /// into Code123 records.
                /// </summary>
                public Dictionary<string, string> CustomVariablePropertyName { get; private set; }
            }

            public class DeviceXmlData
            {
                public DeviceXmlData()
                {
                    Emi = new EcEmi();
                    CustomProperties = new List<KeyValuePair<string, string>>();
                    Settings = new Dictionary<string, string>();
                    Slaves = new List<SlaveXmlData>();
                }

                /// <summary>
                /// Filled from the EMI node by ReadSlaveSettings and used to create the device.
                /// </summary>
                public EcEmi Emi { get; set; }

                public List<KeyValuePair<string, string>> CustomProperties { get; private set; }

                /// <summary>
                /// Setting values as text keyed by the localized setting keys; ImportDevices
                /// applies them only when this is not empty.
                /// </summary>
                public Dictionary<string, string> Settings { get; private set; }

                /// <summary>
                /// Set from the EoE attribute; only a true value is carried into the device
                /// settings.
                /// </summary>
                public bool IsEoeUseEndPointDriverSet { get; set; }

                public string EoeConnectionName { get; set; }

                public string LocalEniFile { get; set; }

                /// <summary>
                /// Only Remote and Local change the device mode in ImportDevices.
                /// </summary>
                public XmlMasterMode Mode { get; set; }

                public List<SlaveXmlData> Slaves { get; private set; }
            }

            public enum XmlMasterMode
            {
                Unset = 0,
                Remote = 1,
                Local = 2,
                Unknown = 3
            }
        }

        /// <summary>
        /// Pairs a copy link with the stored slave it came from and the group id used as its unique
        /// id when Code34 records are built.
        /// </summary>
        private class CopyLinkTarget
        {
            public uint UniqueId { get; set; }

            public EcSlave Slave { get; set; }

            public EcDeviceCfgSlaveToSlave.CopyLink Link { get; set; }
        }

        /// <summary>
        /// Records a slave's identity, address, name and PDO list so that VerifyEniRoundTrip and
        /// SyncSlaveAttributes can restore them after changes.
        /// </summary>
        public class SlaveSnapshot
        {
            public EcSlave Slave { get; set; }

            public uint Address { get; set; }

            public string Name { get; set; }

            public uint VendorId { get; set; }

            public uint ProductCode { get; set; }

            public uint RevisionNo { get; set; }

            public uint UniqueSlaveId { get; set; }

            public List<EcSlaveCfgPdo.Pdo> Pdos { get; set; }

            public static SlaveSnapshot FromSlave(EcSlave slave)
            {
                var snapshot = new SlaveSnapshot();
                snapshot.Slave = slave;
                snapshot.Address = slave.Address;
                snapshot.Name = slave.Name;
                snapshot.VendorId = slave.VendorId;
                snapshot.ProductCode = slave.ProductCode;
                snapshot.RevisionNo = slave.RevisionNo;
                snapshot.UniqueSlaveId = slave.UniqueSlaveId;
                // ToList copies the list but not the PDO objects it refers to.
                snapshot.Pdos = slave.PdosData.Pdos.ToList();
                return snapshot;
            }

            public bool MatchesId(SlaveSnapshot other)
            {
                return UniqueSlaveId == other.UniqueSlaveId;
            }

            /// <summary>
            /// Orders by UniqueSlaveId for List.Sort.
            /// </summary>
            public static int CompareById(SlaveSnapshot first, SlaveSnapshot second)
            {
                if (first.UniqueSlaveId > second.UniqueSlaveId)
                {
                    return 1;
                }
                if (first.UniqueSlaveId < second.UniqueSlaveId)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Null-aware ordinal comparison: two nulls are equal, and one null is not equal to any
            /// string.
            /// </summary>
            public static bool EqualStrings(string first, string second)
            {
                if (first == null && second == null)
                {
                    return true;
                }
                if (first == null || second == null)
                {
                    return false;
                }
                return first.Equals(second);
            }

            /// <summary>
            /// Two empty values are equal, one empty value is not, and otherwise the numbers are
            /// compared.
            /// </summary>
            public static bool EqualNullable(uint? first, uint? second)
            {
                if (!first.HasValue && !second.HasValue)
                {
                    return true;
                }
                if (!first.HasValue || !second.HasValue)
                {
                    return false;
                }
                return first.Value == second.Value;
            }

            public override string ToString()
            {
                return string.Concat(new object[] { Address, Localization.Messages.AddressSeparator(), UniqueSlaveId, Localization.Messages.AddressSuffix() });
            }
        }

        /// <summary>
        /// The V30 counterpart of SlaveSnapshot, with the unique id given by the caller instead of
        /// read from the slave.
        /// </summary>
        public class SlaveSnapshotV2
        {
            public V30.EcSlave Slave { get; set; }

            public uint Address { get; set; }

            public string Name { get; set; }

            public uint VendorId { get; set; }

            public uint ProductCode { get; set; }

            public uint RevisionNo { get; set; }

            public uint UniqueSlaveId { get; set; }

            public List<V30.EcSlaveCfgPdo.Pdo> Pdos { get; set; }

            public static SlaveSnapshotV2 FromEcSlave(V30.EcSlave slave, uint uniqueSlaveId)
            {
                var snapshot = new SlaveSnapshotV2();
                snapshot.Slave = slave;
                snapshot.Address = slave.Address;
                snapshot.Name = slave.Name;
                snapshot.VendorId = slave.VendorId;
                snapshot.ProductCode = slave.ProductCode;
                snapshot.RevisionNo = slave.RevisionNo;
                snapshot.UniqueSlaveId = uniqueSlaveId;
                snapshot.Pdos = slave.PdosData.Pdos.ToList();
                return snapshot;
            }

            /// <summary>
            /// Lets a V30 snapshot be matched against an older SlaveSnapshot by id, as
            /// SyncSlaveAttributes does.
            /// </summary>
            public bool MatchesId(SlaveSnapshot other)
            {
                return UniqueSlaveId == other.UniqueSlaveId;
            }

            public bool MatchesId(SlaveSnapshotV2 other)
            {
                return UniqueSlaveId == other.UniqueSlaveId;
            }

            public static int CompareById(SlaveSnapshotV2 first, SlaveSnapshotV2 second)
            {
                if (first.UniqueSlaveId > second.UniqueSlaveId)
                {
                    return 1;
                }
                if (first.UniqueSlaveId < second.UniqueSlaveId)
                {
                    return -1;
                }
                return 0;
            }

            public static bool EqualStrings(string first, string second)
            {
                if (first == null && second == null)
                {
                    return true;
                }
                if (first == null || second == null)
                {
                    return false;
                }
                return first.Equals(second);
            }

            public static bool EqualNullable(uint? first, uint? second)
            {
                if (!first.HasValue && !second.HasValue)
                {
                    return true;
                }
                if (!first.HasValue || !second.HasValue)
                {
                    return false;
                }
                return first.Value == second.Value;
            }

            public override string ToString()
            {
                return string.Concat(new object[] { Address, Localization.Messages.AddressSeparator(), UniqueSlaveId, Localization.Messages.AddressSuffix() });
            }
        }

        /// <summary>
        /// RepairPdoEntries fills these with the PDO index, entry index, entry subindex, output
        /// flag, new offset (Size), delta (Position), current offset and name. Later passes match
        /// on Size and Name.
        /// </summary>
        private class PdoVariableInfo
        {
            public uint Index { get; set; }

            public uint SubIndex { get; set; }

            public uint BitOffset { get; set; }

            public bool IsInput { get; set; }

            public uint Size { get; set; }

            public uint Position { get; set; }

            public uint Offset { get; set; }

            public string Name { get; set; }

            public override string ToString()
            {
                return string.Format(Localization.Messages.VariableInfoFormat(), new object[] { Name, Size, Position, Offset });
            }
        }

        /// <summary>
        /// Bit values tested with HasFlag; Full does not include MarkOnly, so a Full attempt skips
        /// the rebuild.
        /// </summary>
        [Flags]
        private enum UpgradeFlags
        {
            None = 0,
            MarkOnly = 1,
            Full = 2
        }
    }
}
