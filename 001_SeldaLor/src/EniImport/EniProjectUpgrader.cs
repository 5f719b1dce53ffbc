/*
 * Converts a project held in the older V30 object model into the current configuration model, one
 * device at a time. UpgradeProject loads the old core record and configuration through an
 * EngineSession that reads files through DataIoAdapter. It then clears the target configuration's
 * devices and, for each old device, rebuilds the device from its saved EMI and recreates each
 * slave from its cached ESI bytes. Settings, the device tree, groups, cyclic tasks and
 * slave-to-slave links are copied through the static Copy helpers, with slaveDict mapping each old
 * slave to its new one. When ENI comparison is active, an ENI generated from the old device before
 * conversion is checked against one generated from the new device, and a mismatch abandons the
 * whole upgrade.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SeldaLor;
using Topology;
using App.SlaveConfiguration;
using App.Ethercat.Configuration;
using V30 = SeldaLor.UpgradeV30;

namespace EniImport
{
    /// <summary>
    /// Holds only static conversion members and three nested adapter classes, so it keeps no state
    /// of its own between calls.
    /// </summary>
    internal class EniProjectUpgrader
    {
        #region convert project to v30

        /// <summary>
        /// Returns the configuration's own Devices list on success and null when any load,
        /// generation, progress update or comparison step fails. The core record is loaded with the
        /// app's ENI file language tag, while the configuration stream uses the languageTag
        /// argument. Devices added before a failing step stay in appInst.Configuration.Devices,
        /// except on the ENI-mismatch path, which clears them.
        /// </summary>
        public static List<EcDevice> UpgradeProject(EcAppInstance appInst, Stream inputStream, bool hasCompleteData, string languageTag)
        {
            // The session's file access is routed through DataIoAdapter over the application's
            // global IO manager, so the old model reads ESI, EMI and schema streams from the same
            // place as the current one. The session is disposed on every return path.
            using (var session = new EngineSession(null, new DataIoAdapter(EcAppInstance.GlobalIoManager)))
            {
                EcEniEngine.EcEniEngineDefaults.IndentXmlFiles = EcEniEngine.EcEniEngineDefaults.IndentXmlFiles;
                EcEniEngine.EcEniEngineDefaults.EnableXmlSlaveSupport = EcEniEngine.EcEniEngineDefaults.EnableGatewaySlavesSupport;
                EcEniEngine.EcEniEngineDefaults.EnableGatewayMasters = EcEniEngine.EcEniEngineDefaults.EnableGatewayMasters;
                EcEniEngine.EcEniEngineDefaults.EnableAutoRenamingDuplicateVariables = EcEniEngine.EcEniEngineDefaults.EnableAutoRenamingDuplicateVariables;
                EcEniEngine.EcEniEngineDefaults.WriteVersionStringToEni = EcEniEngine.EcEniEngineDefaults.WriteVersionStringToEni;
                EcEniEngine.EcEniEngineDefaults.ProcessSlavesWithValidEsiInfo = EcEniEngine.EcEniEngineDefaults.ProcessSlavesWithValidEsiInfo;
                EcEniEngine.EcEniEngineDefaults.EnableNiSlotSlavePatch = EcEniEngine.EcEniEngineDefaults.EnableNiSlotSlavePatch;
                EcEniEngine.EcEniEngineDefaults.EnableOmronSlavesPatch = EcEniEngine.EcEniEngineDefaults.EnableOmronSlavesPatch;
                EcEniEngine.EcEniEngineDefaults.EnableBeckhoffSlavesPatch = EcEniEngine.EcEniEngineDefaults.EnableBeckhoffSlavesPatch;
                EcEniEngine.EcEniEngineDefaults.AddDcCommandsBeforeProcessDataCommands = EcEniEngine.EcEniEngineDefaults.AddDcCommandsBeforeProcessDataCommands;
                EcEniEngine.EcEniEngineDefaults.EnableSmartNumberToStringConversion = EcEniEngine.EcEniEngineDefaults.EnableSmartNumberToStringConversion;
                EcEniEngine.EcEniEngineDefaults.ReportNotSupportedProtocolsAsError = EcEniEngine.EcEniEngineDefaults.ReportNotSupportedProtocolsAsError;
                EcEniEngine.EcEniEngineDefaults.DisableMergeMdpProfileOnRequest = EcEniEngine.EcEniEngineDefaults.DisableMergeMdpProfileOnRequest;
                EcEniEngine.EcEniEngineDefaults.EnhancedUtf8Support = EcEniEngine.EcEniEngineDefaults.EnhancedUtf8Support;

                // The old engine is the current engine's EcEniEngine (one copy), so hash values
                // inside both generated descriptions are produced the same way without an adapter
                // (EniHashAlgorithm set here would call itself through EcHash.Compute).

                V30.SeldaLor.EcDefaultSettings.CompareEniOnProjectUpgrade = SeldaLor.EcDefaultSettings.CompareEniOnProjectUpgrade;
                // Carries the current engine's serializer choice over to the V30 settings, so both
                // object models serialize with the same option during the upgrade.
                V30.SeldaLor.EcDefaultSettings.UseSgenXmlSerializers = EcEniEngine.EcEniEngineDefaults.UseSgenXmlSerializers;

                // The core record must load before the configuration stream. A failure here
                // returns null before appInst is modified.
                if (!session.GetCoreRecord().Load(appInst.EniFile.LanguageTag, false))
                    return null;

                // The outer bar has two steps: one after the configuration has loaded and one
                // after every device has been converted. Update returning false ends the upgrade
                // with null.
                using (var progress = EcEniEngine.EcProgressBar.Create(2))
                {
                    // Profiler reports from the old model's loading code are forwarded to the
                    // engine's current progress only for the configuration load. Profiler.Current
                    // is set back to null once the load has finished.
                    Profiler.Current = new ProgressAdapter(EcEniEngine.EcProgress.Current);

                    // Wraps the configuration load in a one-step profile scope. Next returning
                    // false is treated like a failed load.
                    using (var operation = ProfileScope.Begin(1))
                    {
                        if (!session.GetConfiguration().Load(inputStream, languageTag))
                            return null;

                        if (!operation.Next())
                            return null;
                    }

                    Profiler.Current = null;

                    if (!progress.Update())
                        return null;

                    // check if the eni of the upgraded project may be compared with the old one
                    bool skipEniCompare = false;
                    if (SeldaLor.EcDefaultSettings.CompareEniOnProjectUpgrade)
                    {
                        object restrictionInfo;
                        // Passes a null device count to CheckRestrictions. Only the status
                        // ENumberOfDevicesTooHighForEniFiles disables the comparison, and the out
                        // value is not read afterwards.
                        if (EcEniEngine.EcEniEngineApp.CheckRestrictions(default(uint?), out restrictionInfo) == EcEniEngine.EcEniEngineApp.Restriction.EStatus.ENumberOfDevicesTooHighForEniFiles)
                            skipEniCompare = true;
                    }

                    // write new data
                    appInst.Configuration.Devices.Clear();

                    // The bar is sized to the number of old devices, and each device advances it
                    // once before any of its work is done.
                    using (var deviceProgress = EcEniEngine.EcProgressBar.Create(session.GetConfiguration().Devices.Count))
                    {
                        foreach (V30.SeldaLor.EcDevice srcDevice in session.GetConfiguration().Devices)
                        {
                            if (!deviceProgress.Update())
                                return null;

                            // generate old eni data to compare with new eni later.
                            // done before converting to make sure eni was complete
                            // i.e. no cleared enis can occur.
                            byte[] eniDataOld = null;
                            // The old ENI is generated whenever skipEniCompare is false, even if
                            // CompareEniOnProjectUpgrade is off. In that case the bytes are
                            // produced but never compared, because the check further down also
                            // tests the setting.
                            if (!skipEniCompare)
                            {
                                using (var ms = new MemoryStream())
                                {
                                    // Errors are hidden only around GenerateEni and are shown
                                    // again before the result is checked, so the flag is not left
                                    // set when the method returns null.
                                    srcDevice.GetSlaveTopology().SetHideErrors(true);
                                    bool result = srcDevice.GenerateEni(ms);
                                    srcDevice.GetSlaveTopology().SetHideErrors(false);

                                    if (!result)
                                        return null;

                                    eniDataOld = ms.ToArray();
                                }
                            }

                            // create a temporary emi and load it from stream, so the serialiser
                            // can be reused
                            var emi = new EcEmi();
                            // The EMI is moved through a memory stream: Save writes into ms and
                            // Position is reset to 0 so Load reads from the start. Without the
                            // rewind, Load would begin at the end of the written data.
                            using (var ms = new MemoryStream())
                            {
                                srcDevice.Emi.Save(ms);
                                ms.Position = 0;
                                emi.Load(ms);
                            }

                            // The new device joins the configuration before its slaves are built,
                            // so it stays in the list even if a later step of this device returns
                            // null.
                            var device = appInst.Configuration.CreateDevice(emi);
                            appInst.Configuration.Devices.Add(device);

                            CopyProperties(srcDevice.GetCustomProperties(), device.CustomProperties);

                            // Maps each old slave to the slave created for it. The tree rebuild,
                            // CopyDevice's group mapping and its copy-link mapping all depend on
                            // this map. Dictionary.Add throws if the same old slave object appears
                            // twice in srcDevice.Slaves.
                            var slaveDict = new Dictionary<V30.SeldaLor.EcSlave, EcSlave>();
                            foreach (V30.SeldaLor.EcSlave srcSlave in srcDevice.Slaves)
                            {
                                // Each slave is rebuilt from the old slave's cached ESI bytes. The
                                // bytes are first upgraded with UpgradeToV31 for the new device's
                                // ENI device, then turned into an ENI slave, which the new slave
                                // takes over.
                                var slave = EcSlave.CreateSlave(device, null);
                                var customData = srcSlave.GetSlaveCache().EsiSlaveCache.GetAsBytes();
                                customData = EcEniEngine.EcEniSlave.UpgradeToV31(device.EniDevice, customData);
                                var eniSlave = EcEniEngine.EcEniSlave.CreateSlaveFromEsiDataAsBytes(slave.EniSlave.Device, customData, true);
                                slave.CreateEniSlave(eniSlave);

                                // only update cycle time
                                if (slave.GetEniFile().Device.CycleTimeUs != slave.Device.SettingsData.CycleTimeUs)
                                {
                                    // Only cycle time and frequency are synchronized, and only
                                    // when the ENI file's device cycle time differs from the
                                    // device settings. For example, ENI 1000 µs against settings
                                    // 500 µs makes SettingsData2 500 µs with the settings'
                                    // frequency; it is then written and its dependencies are
                                    // verified again.
                                    slave.GetEniFile().Device.SettingsData2.Settings.CycleTimeUs = slave.Device.SettingsData.Settings.CycleTimeUs;
                                    slave.GetEniFile().Device.SettingsData2.Settings.CycleFrequency = slave.Device.SettingsData.Settings.CycleFrequency;
                                    slave.GetEniFile().Device.SettingsData2.Write(slave.GetEniFile().Device.SettingsData2.Settings, false);
                                    slave.GetEniFile().Device.VerifyUpdateDependencies(false);
                                }

                                // Name and Address must be set before CopySlave, because
                                // CopyEoeSettings passes dst.Address to GenerateDefaultMacAddress
                                // when the MAC is not user defined.
                                slave.Name = srcSlave.Name;
                                slave.Address = srcSlave.Address;
                                CopySlave(srcSlave, slave);
                                // The slave is added to the device only after its settings have
                                // been copied, and its mapping is recorded right after.
                                device.Children.Add(slave);

                                slaveDict.Add(srcSlave, slave);

                                // suppress error popups when updating automatic verification dependencies
                                device.AppInstance.HideErrors = true;
                                // Dependencies are updated after every single slave, with error
                                // popups suppressed only for the duration of this call.
                                device.UpdateDependencies(false);
                                device.AppInstance.HideErrors = false;
                            }

                            // HideErrors stays true from here through CopyDevice, the tree
                            // rebuild, the dependency update and the new ENI generation, and is
                            // reset only after that generation.
                            device.AppInstance.HideErrors = true;
                            // Must run after all slaves exist, because group members and copy-link
                            // endpoints are resolved through slaveDict.
                            CopyDevice(srcDevice, slaveDict, device);

                            // must be after settings and slave tree
                            var tree = new EcTree();
                            // Only two entry shapes are rebuilt: old slave to old slave, and old
                            // slave to old device. Any other entry is dropped. The slaveDict
                            // indexer throws KeyNotFoundException if an entry names a slave that
                            // was not in srcDevice.Slaves.
                            foreach (var entry in srcDevice.Tree.Entries)
                            {
                                if ((entry.Src is V30.SeldaLor.EcSlave srcSrc) &&
                                    (entry.Dst is V30.SeldaLor.EcSlave srcDst))
                                {
                                    // The entry type is cast by its numeric value, so each old
                                    // type value has to carry the same number in EcTree.EntryType.
                                    // TypeData is assigned unchanged.
                                    var treeEntry = new EcTree.Entry
                                    {
                                        Src = slaveDict[srcSrc],
                                        Dst = slaveDict[srcDst],
                                        Type = (EcTree.EntryType)entry.Type,
                                        TypeData = entry.TypeData
                                    };
                                    tree.Add(treeEntry);
                                }

                                if ((entry.Src is V30.SeldaLor.EcSlave srcSrc1) &&
                                    (entry.Dst is V30.SeldaLor.EcDevice))
                                {
                                    // Entries that point at the old device are redirected to the
                                    // newly created device object.
                                    var treeEntry = new EcTree.Entry
                                    {
                                        Src = slaveDict[srcSrc1],
                                        Dst = device,
                                        Type = (EcTree.EntryType)entry.Type,
                                        TypeData = entry.TypeData
                                    };
                                    tree.Add(treeEntry);
                                }
                            }
                            // The rebuilt tree replaces the device's tree as a whole instead of
                            // being merged into it.
                            device.Tree = tree;

                            // Runs after the tree has been assigned, so the update sees slaves,
                            // settings and tree together.
                            device.UpdateDependencies(true);

                            byte[] eniDataNew = null;
                            using (var ms = new MemoryStream())
                            {
                                // A failed generation leaves eniDataNew null. That skips the
                                // comparison instead of failing the upgrade, unlike a failed old
                                // ENI, which returns null.
                                if (device.GenerateEni(ms))
                                {
                                    eniDataNew = ms.ToArray();
                                }
                            }
                            device.AppInstance.HideErrors = false;

                            // The comparison needs both byte arrays, no device-count restriction
                            // and the setting switched on.
                            if ((eniDataOld != null) &&
                                (eniDataNew != null) &&
                                !skipEniCompare &&
                                SeldaLor.EcDefaultSettings.CompareEniOnProjectUpgrade)
                            {
                                // If either validator cannot be created or the new ENI is not
                                // similar to the old one, all devices of the configuration are
                                // cleared, including those converted earlier in this loop, and
                                // null is returned.
                                var validatorOld = EcEniEngine.Xml.Eni.EcEniValidator.Create(eniDataOld);
                                var validatorNew = EcEniEngine.Xml.Eni.EcEniValidator.Create(eniDataNew);

                                if ((validatorOld == null) ||
                                    (validatorNew == null) ||
                                    (!validatorNew.IsSimilar(validatorOld)))
                                {
                                    appInst.Configuration.Devices.Clear();
                                    return null;
                                }
                            }
                        }
                    }

                    // Second step of the outer bar. Cancelling here still returns null even though
                    // every device has been converted.
                    if (!progress.Update())
                        return null;
                }

                // Returns the configuration's own list rather than a copy, so later changes to the
                // configuration are visible through it.
                return appInst.Configuration.Devices;
            }
        }

        /// <summary>
        /// Copies device-level data: name, master settings, trace variables, groups, cyclic-task
        /// data and slave-to-slave copy links. slaveDict must already hold every slave of this
        /// device, because slave references are translated through each slave's UniqueId.
        /// </summary>
        static void CopyDevice(V30.SeldaLor.EcDevice src, Dictionary<V30.SeldaLor.EcSlave, EcSlave> slaveDict, EcDevice dev)
        {
            dev.Name = src.Name;

            var settingsOld = src.SettingsData.Settings;
            var settingsNew = dev.SettingsData.Settings;

#pragma warning disable 0618
            // Warning 0618 (use of obsolete members) is disabled only for these three assignments.
            settingsNew.SelectedNetworkAdapter                  = settingsOld.SelectedNetworkAdapter;
            settingsNew.EoeUseEndPointDriver                    = settingsOld.EoeUseEndPointDriver;
            settingsNew.EoeConnectionName                       = settingsOld.EoeConnectionName;
#pragma warning restore 0618

            settingsNew.CycleTimeUs                             = settingsOld.CycleTimeUs;
            settingsNew.CycleFrequency                          = settingsOld.CycleFrequency;
            // Enum values are converted by casting, so each old value must have the same
            // underlying number in the new enum; this applies to DcMode below as well.
            settingsNew.Mode                                    = (EcDeviceCfgSettings.MasterMode)settingsOld.Mode;
            settingsNew.InitCmdsRetries                         = settingsOld.InitCmdsRetries;
            settingsNew.LocalEniFile                            = settingsOld.LocalEniFile;
            settingsNew.DcMode                                  = (EcDeviceCfgSettings.SettingsDcMode)settingsOld.DcMode;

            settingsNew.ContinuousRunTimeMeasuring              = settingsOld.ContinuousRunTimeMeasuring;
            settingsNew.SyncWindowMonitoring                    = settingsOld.SyncWindowMonitoring;
            settingsNew.SystemTime64Bit                         = settingsOld.SystemTime64Bit;
            settingsNew.ExternalSyncSlaveAddress                = settingsOld.ExternalSyncSlaveAddress;
            settingsNew.SourceMacAddress                        = settingsOld.SourceMacAddress;
            // The existing master properties are cleared first, so afterwards the list holds
            // exactly the old entries in their old order.
            settingsNew.MasterProperties.Clear();
            foreach (var propertyOld in settingsOld.MasterProperties)
            {
                settingsNew.MasterProperties.Add(new EcDeviceCfgSettings.MasterProperty
                {
                    Name = propertyOld.Name,
                    Value = propertyOld.Value
                });
            }
            // Cyclic tasks are rebuilt from scratch in the same way, one new entry for each old
            // task.
            settingsNew.CyclicTasks.Clear();
            foreach (var taskOld in settingsOld.CyclicTasks)
            {
                settingsNew.CyclicTasks.Add(new EcDeviceCfgSettings.CyclicTask
                {
                    Comment = taskOld.Comment,
                    CycleTime = taskOld.CycleTime,
                    CycleFrequency = taskOld.CycleFrequency,
                    TaskId = taskOld.TaskId
                });
            }
            // The settings are written back once, after every field has been assigned.
            dev.SettingsData.Write(settingsNew, false);


            // Trace variables are appended to whatever the new device already holds; this list is
            // not cleared first.
            if (src.TraceData.Variables.Count > 0)
            {
                // Each bit offset is taken from the old variable. IsInput is always false for
                // copied variables.
                foreach (var variableOld in src.TraceData.Variables)
                {
                    var variableNew = new EcDeviceCfgTraceData.Variable
                    {
                        Name = variableOld.Name,
                        BitOffset = variableOld.BitOffset,
                        BitSize = variableOld.BitSize,
                        DataType = variableOld.DataType,
                        IsInput = false
                    };

                    dev.TraceData.Variables.Add(variableNew);
                }
            }


            // Each group member id is looked up among the old slaves and replaced by the new
            // slave's UniqueId, and unmatched ids are dropped. For example, members {5, 9} where
            // only 5 matches give a group with one member, and a group with no matches is not
            // added at all.
            foreach (var groupOld in src.GroupsData.Groups)
            {
                var groupNew = new EcDeviceCfgGroups.Group
                {
                    PinGroup = groupOld.PinGroup,
                    PdiInOffset = groupOld.PdiInOffset,
                    PdiOutOffset = groupOld.PdiOutOffset,
                    HcIdentificationValue = groupOld.HcIdentificationValue,
                    MsuId = groupOld.MsuId,
                    TaskId = groupOld.TaskId,
                    Name = groupOld.Name
                };
                foreach (var slaveId in groupOld.Members)
                {
                    // When nothing matches, FirstOrDefault returns a default KeyValuePair whose
                    // Value is null; the null check on the next line relies on that.
                    var item = (from kvp in slaveDict where (kvp.Key.UniqueId == slaveId) select kvp).FirstOrDefault();
                    if (item.Value != null) groupNew.Members.Add(item.Value.UniqueId);
                }
                if (groupNew.Members.Count > 0)
                    dev.GroupsData.Add(groupNew, true, false);
            }

            // The new cyclic-task data is written only when the old device has master sync units
            // or sync-unit pairs. Otherwise whatever the new device already holds is left in
            // place.
            if ((src.CyclicTasksData.MasterSyncUnits.Count > 0) ||
                (src.CyclicTasksData.SyncUnitPairs.Count > 0))
            {
                var mSuNew = new List<EcDeviceCfgCyclicTasks.MasterSyncUnit>();
                foreach (var mSuOld in src.CyclicTasksData.MasterSyncUnits)
                {
                    var mSuNewEntry = new EcDeviceCfgCyclicTasks.MasterSyncUnit
                    {
                        Name = mSuOld.Name,
                        SyncUnitId = mSuOld.SyncUnitId,
                        TaskId = mSuOld.TaskId,
                        UseFixedOffsets = mSuOld.UseFixedOffsets,
                        InputOffset = mSuOld.InputOffset,
                        OutputOffset = mSuOld.OutputOffset
                    };
                    mSuNew.Add(mSuNewEntry);
                }

                var sUpsNew = new List<EcDeviceCfgCyclicTasks.SyncUnitPair>();
                foreach (var sUpOld in src.CyclicTasksData.SyncUnitPairs)
                {
                    var sUpNewEntry = new EcDeviceCfgCyclicTasks.SyncUnitPair
                    {
                        SlaveAddress = sUpOld.SlaveAddress,
                        SlaveSu = sUpOld.SlaveSu,
                        SyncUnit = sUpOld.SyncUnit
                    };
                    sUpsNew.Add(sUpNewEntry);
                }
                // Both lists are handed over in a single Write call.
                dev.CyclicTasksData.Write(mSuNew, sUpsNew, false);
            }

            // Unlike group members, copy-link endpoints are not checked. Every Src and Dst id must
            // belong to a slave in slaveDict, because an unmatched id gives a null Value, and
            // reading its UniqueId throws NullReferenceException.
            foreach (var s2sOld in src.SlaveToSlaveData.CopyLinks)
            {
                var newCl = new EcDeviceCfgSlaveToSlave.CopyLink
                {
                    Src = new EcDeviceCfgSlaveToSlave.CopyLinkEntry
                    {
                        UniqueId = slaveDict.FirstOrDefault(kvp => kvp.Key.UniqueId == s2sOld.Src.UniqueId).Value.UniqueId,
                        BitOffset = s2sOld.Src.BitOffset,
                        PdoIndex = s2sOld.Src.PdoIndex
                    },
                    Dst = new EcDeviceCfgSlaveToSlave.CopyLinkEntry
                    {
                        UniqueId = slaveDict.FirstOrDefault(kvp => kvp.Key.UniqueId == s2sOld.Dst.UniqueId).Value.UniqueId,
                        BitOffset = s2sOld.Dst.BitOffset,
                        PdoIndex = s2sOld.Dst.PdoIndex
                    },
                    BitSize = s2sOld.BitSize,
                    IsReadOnly = s2sOld.IsReadOnly
                };
                dev.SlaveToSlaveData.CopyLinks.Add(newCl);
            }
        }

        /// <summary>
        /// Exports every old key/value pair, rewraps each one in the current KeyValue type in the
        /// same order, and hands the whole list to DeserializeXml.
        /// </summary>
        static void CopyProperties(ConfigStore aSrc, EcCustomPropertyList aDst)
        {
            var list = new List<V30.SeldaLor.EcConfiguration.KeyValue<string, string>>();
            aSrc.ExportKeyValues(list);
            var newList = new List<EcConfiguration.KeyValue<string, string>>();
            foreach (var kvp in list)
            {
                newList.Add(new EcConfiguration.KeyValue<string, string>(kvp.Key, kvp.Value));
            }

            aDst.DeserializeXml(newList);
        }

        /// <summary>
        /// Copies one slave in a fixed order: custom properties, general settings, gateway
        /// configuration, DC, MDP, PDOs, CoE, SoE, AoE, EoE, and finally variables and aliases. The
        /// DC, MDP and mailbox sections run only when the old slave reports the matching feature;
        /// PDOs, variables and aliases are copied for every slave.
        /// </summary>
        static void CopySlave(V30.SeldaLor.EcSlave src, EcSlave dst)
        {
            CopyProperties(src.GetCustomProperties(), dst.CustomProperties);

            var settingsOld = src.SettingsData.Settings;
            // A new settings object replaces the slave's settings, so any field not listed here
            // keeps the SlaveSettings constructor default. The two current-type enums and
            // CheckRevisionNo are converted by numeric cast.
            var settingsNew = new EcSlaveCfgSettings.SlaveSettings
            {
                CheckVendorId           = settingsOld.CheckVendorId,
                CheckProductCode        = settingsOld.CheckProductCode,
                CheckRevisionNo         = (EcSlaveCfgSettings.CheckType)settingsOld.CheckRevisionNo,
                CheckSerialNo           = settingsOld.CheckSerialNo,
                UseLrdLwr               = settingsOld.UseLrdLwr,
                WatchdogMultiplier      = settingsOld.WatchdogMultiplier,
                PdiWatchdog             = settingsOld.PdiWatchdog,
                SmWatchdog              = settingsOld.SmWatchdog,
                MailboxPollingMode      = settingsOld.MailboxPollingMode,
                MailboxPollingPeriod    = settingsOld.MailboxPollingPeriod,
                MailBoxInputSize        = settingsOld.MailBoxInputSize,
                MailBoxOutputSize       = settingsOld.MailBoxOutputSize,
                MailboxAccessTimout     = settingsOld.MailboxAccessTimout,
                PreopTimeout            = settingsOld.PreopTimeout,
                SafeopOpTimeout         = settingsOld.SafeopOpTimeout,
                BackToInitTimeout       = settingsOld.BackToInitTimeout,
                BackToSafeopTimeout     = settingsOld.BackToSafeopTimeout,
                EepromSize              = settingsOld.EepromSize,
                AssignToPdi             = settingsOld.AssignToPdi,
                IdentificationAdo       = settingsOld.IdentificationAdo,
                IdentificationActive    = settingsOld.IdentificationActive,
                Invisible               = settingsOld.Invisible,
                PotentialRefClock       = settingsOld.PotentialRefClock,
                ActivatedAsPotentialRefClock = settingsOld.ActivatedAsPotentialRefClock,
                EtherCatpSupported      = settingsOld.EtherCatpSupported,

                UserVoltageUs           = settingsOld.UserVoltageUs,
                UserVoltageUp           = settingsOld.UserVoltageUp,
                WireGauge               = settingsOld.WireGauge,
                WireLength              = settingsOld.WireLength,

                PowerSupplyUs           = settingsOld.PowerSupplyUs,
                MinVoltageUs            = settingsOld.MinVoltageUs,
                CurrentTypeUs           = (EcSlaveCfgSettings.CurrentTypes)settingsOld.CurrentTypeUs,
                CurrentUs               = settingsOld.CurrentUs,
                MaxCurrentUs            = settingsOld.MaxCurrentUs,

                PowerSupplyUp           = settingsOld.PowerSupplyUp,
                MinVoltageUp            = settingsOld.MinVoltageUp,
                CurrentTypeUp           = (EcSlaveCfgSettings.CurrentTypes)settingsOld.CurrentTypeUp,
                CurrentUp               = settingsOld.CurrentUp,
                MaxCurrentUp            = settingsOld.MaxCurrentUp,

                LoadUs                  = settingsOld.LoadUs,
                LoadUp                  = settingsOld.LoadUp,

                UsLoadEnable            = settingsOld.UsLoadEnable,
                UpLoadEnable            = settingsOld.UpLoadEnable
            };

            // The identification value is converted through its text and ushort.TryParse. Text
            // such as 4660 becomes 4660, while 70000, a negative number or non-numeric text leaves
            // the default in place.
            if ((settingsOld.IdentificationValue != null) &&
                (ushort.TryParse(settingsOld.IdentificationValue.ToString(), out ushort id)))
            {
                settingsNew.IdentificationValue = id;
            }
            dst.SettingsData.Settings = settingsNew;

            // Writes the settings just assigned, without the optional behaviour selected by the
            // false flag.
            dst.SettingsData.Write(dst.SettingsData.Settings, false);

            // gateway
            if (dst.Gateways.Gateways.Count > 0)
            {
                // For slaves with gateways, PDOs, CoE init commands, XML values and, when an MDP
                // gateway is present, MDP settings are first gathered into a ConfigSlave and
                // applied through EniImporter.ApplyGatewaySettings. The PDOs are still copied
                // again further down.
                var slaveCfg = new EcSlave.ConfigSlave();

                slaveCfg.Pdos = new List<EcSlaveCfgPdo.Pdo>();
                CopyPdos(src.PdosData.Pdos, slaveCfg.Pdos);

                slaveCfg.CoeInitCmds = new List<EcSlaveCfgCoe.InitCmd>();
                CopyCoeInitCmds(src.CoeData.InitCmds, slaveCfg.CoeInitCmds);

                slaveCfg.XmlValues = EcConfiguration.ConvertKeyValueList(src.GetXmlValues().GetSettings());

                // MDP
                if (src.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EMdp) &&
                    dst.Gateways.GetByType(typeof(EcGatewayMdp)) != null)
                {
                    slaveCfg.MdpSettings = new EcSlaveCfgMdp.MdpSettings();
                    slaveCfg.MdpSettings.DownloadSlotCfg = src.MdpData.Settings.DownloadSlotCfg;
                    slaveCfg.SlotModulePairs = new List<EcSlaveCfgMdp.SlotModule>();

                    CopySlotModules(src.MdpData.SlotModulePairs, dst, slaveCfg.SlotModulePairs);
                }

                EniImporter.ApplyGatewaySettings(dst, slaveCfg);
            }


            // DC
            if (src.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EDc))
            {
                // Aligns the ENI slave's device cycle time with the old device's cycle time before
                // the op mode is written. Unlike the sync in UpgradeProject, the cycle frequency
                // is not copied here.
                if (src.Device.SettingsData.Settings.CycleTimeUs !=
                    dst.EniSlave.Device.SettingsData2.Settings.CycleTimeUs)
                {
                    dst.EniSlave.Device.SettingsData2.Settings.CycleTimeUs = src.Device.SettingsData.Settings.CycleTimeUs;
                    dst.EniSlave.Device.SettingsData2.Write(dst.EniSlave.Device.SettingsData2.Settings, false);
                    dst.EniSlave.Device.VerifyUpdateDependencies(false);
                }

                // Only the op mode is carried over. If the old Settings2.OpMode fails
                // ConvertOpMode's check, OpMode is null.
                var dcSettings = new EcSlaveCfgDc.DcSettings
                {
                    OpMode = ConvertOpMode(src.DcData.Settings2.OpMode)
                };
                dst.DcData.Write(dcSettings, false);
            }

            // MDP
            if (src.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EMdp) &&
                (dst.Gateways.GetByType(typeof(EcGatewayMdp)) == null))
            {
                // The MDP settings are set and UpdateSettings runs before the slot modules are
                // copied and written back.
                dst.GetMdpConfig().Settings.DownloadSlotCfg = src.MdpData.Settings.DownloadSlotCfg;
                dst.GetMdpConfig().UpdateSettings();
                CopySlotModules(src.MdpData.SlotModulePairs, dst, dst.GetMdpConfig().SlotModulePairs);
                dst.GetMdpConfig().WriteSlotModulePairs(dst.GetMdpConfig().SlotModulePairs, false);
            }

            // PDO
            CopyPdos(src.PdosData.Pdos, dst.PdosData.Pdos);
            // PDOs are written for every slave, whatever features it reports.
            dst.PdosData.WritePdos(dst.PdosData.Pdos, false);

            // COE
            if (src.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.ECoe))
            {
                // CoE init commands are copied only when the old slave supports CoE, then written
                // back as a whole list.
                CopyCoeInitCmds(src.CoeData.InitCmds, dst.CoeData.InitCmds);
                dst.CoeData.WriteInitCmds(dst.CoeData.InitCmds, false);
            }

            // SOE
            if (src.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.ESoe))
            {
                CopySoeInitCmds(src.SoeData.InitCmds, dst.SoeData.InitCmds);
                dst.SoeData.WriteInitCmds(dst.SoeData.InitCmds, false);
            }

            // AOE
            if (src.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EAoe))
            {
                // The AoE net id settings are written before the AoE init commands are copied and
                // written.
                dst.AoeData.Settings.NetId = src.AoeData.Settings.NetId;
                dst.AoeData.Settings.UserdefinedNetId = src.AoeData.Settings.UserdefinedNetId;
                dst.AoeData.Write(dst.AoeData.Settings, false);
                CopyAoeInitCmds(src.AoeData.InitCmds, dst.AoeData.InitCmds);
                dst.AoeData.WriteInitCmds(dst.AoeData.InitCmds, false);
            }

            // EOE
            if (src.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EEoe))
            {
                // May regenerate the MAC address from dst.Address, which UpgradeProject sets
                // before calling CopySlave.
                CopyEoeSettings(dst, src.EoeData.Settings, dst.EoeData.Settings);
                dst.EoeData.Write(dst.EoeData.Settings, false);
            }

            // variables and alias
            CopyVariables(src.VariablesData.ConfigVariables, dst.VariablesData.ConfigVariables);
            // Variables are written before aliases; each list is cleared and refilled by its copy
            // helper first.
            dst.VariablesData.WriteVariables(dst.VariablesData.ConfigVariables, false);
            CopyAliases(src.VariablesData.ConfigAliasList, dst.VariablesData.ConfigAliasList);
            dst.VariablesData.WriteAliasList(dst.VariablesData.ConfigAliasList, false);
        }

        /// <summary>
        /// Copies every op-mode field one to one. If AssertArgument returns true for the null check
        /// on opModeOld, null is returned instead of an entry.
        /// </summary>
        public static EcSlaveCfgDc.OpModeEntry ConvertOpMode(V30.SeldaLor.EcSlaveCfgDc.OpModeEntry2 opModeOld)
        {
            if (EcResources.Logger.InternalError.AssertArgument(opModeOld != null, "Data corrupted?"))
                return null;

            return new EcSlaveCfgDc.OpModeEntry()
            {
                IsUserDefined = opModeOld.IsUserDefined,
                Name = opModeOld.Name,
                Description = opModeOld.Description,
                RegLatch = opModeOld.RegLatch,
                RegSyncControl = opModeOld.RegSyncControl,
                FactorCycleTimeSync0 = opModeOld.FactorCycleTimeSync0,
                CycleTimeSync0 = opModeOld.CycleTimeSync0,
                FactorShiftTimeSync0 = opModeOld.FactorShiftTimeSync0,
                ShiftTimeSync0 = opModeOld.ShiftTimeSync0,
                FactorCycleTimeSync1 = opModeOld.FactorCycleTimeSync1,
                CycleTimeSync1 = opModeOld.CycleTimeSync1,
                FactorShiftTimeSync1 = opModeOld.FactorShiftTimeSync1,
                ShiftTimeSync1 = opModeOld.ShiftTimeSync1
            };
        }
        /// <summary>
        /// Copies the EoE settings field by field. Each IP-type field that is null in the old
        /// settings receives Localization.Messages.ZeroIpAddr() instead. Either null argument ends
        /// the call early once AssertArgument returns true.
        /// </summary>
        internal static void CopyEoeSettings(EcSlave aSlave, V30.SeldaLor.EcSlaveCfgEoe.EoeSettings aSettingsOld, EcSlaveCfgEoe.EoeSettings aSettingsNew)
        {
            if (EcResources.Logger.InternalError.AssertArgument((aSettingsOld != null), "Data corrupted?"))
                return;
            if (EcResources.Logger.InternalError.AssertArgument((aSettingsNew != null), "Data corrupted?"))
                return;

            aSettingsNew.MacAddress = aSettingsOld.MacAddress;
            aSettingsNew.UserdefinedMacAddress = aSettingsOld.UserdefinedMacAddress;
            aSettingsNew.TimeStampSupported = aSettingsOld.TimeStampSupported;
            aSettingsNew.VirtualSwitchPortEnabled = aSettingsOld.VirtualSwitchPortEnabled;
            aSettingsNew.DnsName = aSettingsOld.DnsName;
            aSettingsNew.IpAddressAssigned = aSettingsOld.IpAddressAssigned;
            aSettingsNew.EoESetIpRequest = aSettingsOld.EoESetIpRequest;
            aSettingsNew.IpAddress = aSettingsOld.IpAddress ?? Localization.Messages.ZeroIpAddr();
            aSettingsNew.SubnetMask = aSettingsOld.SubnetMask ?? Localization.Messages.ZeroIpAddr();
            aSettingsNew.DefaultGateway = aSettingsOld.DefaultGateway ?? Localization.Messages.ZeroIpAddr();
            aSettingsNew.DnsServerIpAddress = aSettingsOld.DnsServerIpAddress ?? Localization.Messages.ZeroIpAddr();

            if (!aSettingsNew.UserdefinedMacAddress)
            {
                // When the MAC address is not user defined, the slave's Address and the copied
                // MacAddress are passed to GenerateDefaultMacAddress.
                EcEniEngine.EcEoEHelper.GenerateDefaultMacAddress(aSlave.Address, aSettingsNew.MacAddress);
            }
        }

        /// <summary>
        /// Clears res, then adds one entry per old slot module. Slots are resolved by slot number
        /// and module entries by module ident in dst's MDP configuration, so the copied entries
        /// point at objects of the new configuration.
        /// </summary>
        static void CopySlotModules(List<V30.SeldaLor.EcSlaveCfgMdp.SlotModule> list, EcSlave dst, List<EcSlaveCfgMdp.SlotModule> res)
        {
            res.Clear();
            foreach (var entry in list)
            {
                var copyEntry = new EcSlaveCfgMdp.SlotModule
                {
                    Name = entry.Name,
                    Slot = dst.GetMdpConfig().FindSlot(entry.Slot.Nr),
                    ModuleEntry = dst.GetMdpConfig().FindModuleEntry(entry.ModuleEntry.ModuleIdent),
                    RelatedOdEntries = entry.RelatedOdEntries
                };
                res.Add(copyEntry);
            }
        }

        /// <summary>
        /// Clears res first, so the result holds exactly the source PDOs in source order, each with
        /// its own new entry list.
        /// </summary>
        static void CopyPdos(List<V30.SeldaLor.EcSlaveCfgPdo.Pdo> list, List<EcSlaveCfgPdo.Pdo> res)
        {
            res.Clear();
            foreach (var entry in list)
            {
                var copyEntry = new EcSlaveCfgPdo.Pdo
                {
                    PdoEntries      = new List<EcSlaveCfgPdo.PdoEntry>(),
                    ExcludedSm      = entry.ExcludedSm,
                    Fixed           = entry.Fixed,
                    Mandatory       = entry.Mandatory,
                    Virtual         = entry.Virtual,
                    Sm              = entry.Sm,
                    Su              = entry.Su,
                    Index           = entry.Index,
                    Name            = entry.Name,
                    Excluded        = entry.Excluded,
                    BitLen          = entry.BitLen,
                    IsOutput        = entry.IsOutput,
                    MdpGenerated    = entry.MdpGenerated
                };

                // The entry list created in the initializer is filled here by CopyPdoEntries.
                CopyPdoEntries(entry.PdoEntries, copyEntry.PdoEntries);

                res.Add(copyEntry);
            }
        }
        /// <summary>
        /// Copies PDO entries one to one. SwapData is cast by numeric value, so old and new enum
        /// numbers must match.
        /// </summary>
        static void CopyPdoEntries(List<V30.SeldaLor.EcSlaveCfgPdo.PdoEntry> list, List<EcSlaveCfgPdo.PdoEntry> res)
        {
            res.Clear();
            foreach (var entry in list)
            {
                var copyEntry = new EcSlaveCfgPdo.PdoEntry
                {
                    Name = entry.Name,
                    CustomProcessVariableName = entry.CustomProcessVariableName,
                    Index = entry.Index,
                    Subindex = entry.Subindex,
                    BitLen = entry.BitLen,
                    Comment = entry.Comment,
                    Datatype = entry.Datatype,
                    SwapData = (EcSlaveCfgPdo.ESwapDataType)entry.SwapData,
                    RootVarName = entry.RootVarName
                };
                res.Add(copyEntry);
            }
        }
        /// <summary>
        /// Clears res, then copies each config variable field by field in source order.
        /// </summary>
        static void CopyVariables(List<V30.SeldaLor.EcSlaveCfgVariables.ConfigVariable> list, List<EcSlaveCfgVariables.ConfigVariable> res)
        {
            res.Clear();
            foreach (var entry in list)
            {
                var copyEntry = new EcSlaveCfgVariables.ConfigVariable
                {
                    Pdo = entry.Pdo,
                    PdoEntry = entry.PdoEntry,
                    PdoName = entry.PdoName,
                    Comment = entry.Comment,
                    DataTypeName = entry.DataTypeName,
                    DataTypeSize = entry.DataTypeSize,
                    ArrayCount = entry.ArrayCount
                };
                res.Add(copyEntry);
            }
        }
        /// <summary>
        /// Clears res, then copies each alias with its offsets, size and direction flags unchanged.
        /// </summary>
        static void CopyAliases(List<V30.SeldaLor.EcSlaveCfgVariables.ConfigAliasVariable> list, List<EcSlaveCfgVariables.ConfigAliasVariable> res)
        {
            res.Clear();
            foreach (var entry in list)
            {
                var copyEntry = new EcSlaveCfgVariables.ConfigAliasVariable
                {
                    PdoIndex = entry.PdoIndex,
                    PdoEntryIndex = entry.PdoEntryIndex,
                    PdoEntrySubIndex = entry.PdoEntrySubIndex,
                    Name = entry.Name,
                    FullName = entry.FullName,
                    AbsoluteOffset = entry.AbsoluteOffset,
                    Size = entry.Size,
                    DataTypeName = entry.DataTypeName,
                    IsOutput = entry.IsOutput,
                    IsRelativeOffset = entry.IsRelativeOffset
                };
                res.Add(copyEntry);
            }
        }
        /// <summary>
        /// Transitions are cast element by element because the old and new lists use different enum
        /// types with the same numeric values. The same pattern is used for AoE and SoE below.
        /// </summary>
        static void CopyCoeInitCmds(List<V30.SeldaLor.EcSlaveCfgCoe.InitCmd> list, List<EcSlaveCfgCoe.InitCmd> res)
        {
            res.Clear();
            foreach (var entry in list)
            {
                var transition = new List<EcSlaveCfgInitCmd.ETransition>();
                foreach (var item in entry.Transition)
                {
                    transition.Add((EcSlaveCfgInitCmd.ETransition)item);
                }

                var copyEntry = new EcSlaveCfgCoe.InitCmd
                {
                    Transition = transition,
                    Data = entry.Data,
                    Comment = entry.Comment,
                    Fixed = entry.Fixed,
                    CompleteAccess = entry.CompleteAccess,
                    Ccs = entry.Ccs,
                    Index = entry.Index,
                    SubIndex = entry.SubIndex
                };
                res.Add(copyEntry);
            }
        }
        /// <summary>
        /// Like the CoE copy, but an AoE init command carries only transitions, data, comment and
        /// the fixed flag.
        /// </summary>
        static void CopyAoeInitCmds(List<V30.SeldaLor.EcSlaveCfgAoe.InitCmd> list, List<EcSlaveCfgAoe.InitCmd> res)
        {
            res.Clear();
            foreach (var entry in list)
            {
                var transition = new List<EcSlaveCfgInitCmd.ETransition>();
                foreach (var item in entry.Transition)
                {
                    transition.Add((EcSlaveCfgInitCmd.ETransition)item);
                }

                var copyEntry = new EcSlaveCfgAoe.InitCmd
                {
                    Transition = transition,
                    Data = entry.Data,
                    Comment = entry.Comment,
                    Fixed = entry.Fixed
                };
                res.Add(copyEntry);
            }
        }
        /// <summary>
        /// Like the CoE copy, but SoE commands are addressed by Idn and Chn instead of index and
        /// subindex.
        /// </summary>
        static void CopySoeInitCmds(List<V30.SeldaLor.EcSlaveCfgSoe.InitCmd> list, List<EcSlaveCfgSoe.InitCmd> res)
        {
            res.Clear();
            foreach (var entry in list)
            {
                var transition = new List<EcSlaveCfgInitCmd.ETransition>();
                foreach (var item in entry.Transition)
                {
                    transition.Add((EcSlaveCfgInitCmd.ETransition)item);
                }

                var copyEntry = new EcSlaveCfgSoe.InitCmd
                {
                    Transition = transition,
                    Data = entry.Data,
                    Comment = entry.Comment,
                    Idn = entry.Idn,
                    Chn = entry.Chn,
                    Fixed = entry.Fixed
                };
                res.Add(copyEntry);
            }
        }

        #endregion convert project to v30

        /// <summary>
        /// Forwards profiler calls to an engine progress object. With a null progress every call is
        /// a no-op: ReportProgress and IsActive return true and ShouldStop returns false, so a
        /// missing progress never stops an operation.
        /// </summary>
        public class ProgressAdapter : Profiler
        {
            /// <summary>
            /// Set once by the constructor and never replaced. It may be null, because
            /// UpgradeProject passes EcProgress.Current.
            /// </summary>
            private readonly EcEniEngine.EcProgress progress;

            public ProgressAdapter(EcEniEngine.EcProgress progress)
            {
                this.progress = progress;
            }

            /// <summary>
            /// The profiler's range is handed to UseProgress unchanged, so progress values are
            /// interpreted within min to max.
            /// </summary>
            public override void SetRange(int min, int max)
            {
                if (progress == null)
                    return;
                progress.UseProgress(min, max);
            }

            /// <summary>
            /// Returns SetProgress's result, so a false from the engine progress reaches the caller
            /// of ReportProgress.
            /// </summary>
            public override bool ReportProgress(int value)
            {
                if (progress == null)
                    return true;
                return progress.SetProgress(value);
            }

            /// <summary>
            /// Activity is reported through UpdateProgress, and its result is returned as is.
            /// </summary>
            public override bool IsActive()
            {
                if (progress == null)
                    return true;
                return progress.UpdateProgress();
            }

            /// <summary>
            /// Stopping is requested exactly when the engine progress reports that cancel was
            /// pressed.
            /// </summary>
            public override bool ShouldStop()
            {
                if (progress == null)
                    return false;
                return progress.CancelPressed();
            }

            /// <summary>
            /// Advance does not move the progress value; it only calls EnableLongTimeNotification.
            /// </summary>
            public override void Advance()
            {
                if (progress == null)
                    return;
                progress.EnableLongTimeNotification();
            }
        }

        /// <summary>
        /// Adapts the application's file IO to the engine's IEcDataIo interface. Most members cast
        /// fileIo to IEcEniFileIo and ReleaseStream casts it to IEcResFileIo, so the wrapped object
        /// must implement both or those calls throw InvalidCastException. The three EMI members use
        /// IEcFileIo directly.
        /// </summary>
        public class DataIoAdapter : EcEniEngine.IEcDataIo
        {
            private readonly IEcFileIo fileIo;

            public DataIoAdapter(IEcFileIo fileIo)
            {
                this.fileIo = fileIo;
            }

            public Stream GetReadEsiStream(string name)
            {
                return ((EcEniEngine.IEcEniFileIo)fileIo).GetReadEsiStream(name);
            }

            public Stream GetReadRelativeFileStream(string basePath, string relativePath)
            {
                return ((EcEniEngine.IEcEniFileIo)fileIo).GetReadRelativeFileStream(basePath, relativePath);
            }

            public HashSet<string> GetEsiSet()
            {
                return ((EcEniEngine.IEcEniFileIo)fileIo).GetEsiSet();
            }

            public bool AddEsiReference(string name, string reference)
            {
                return ((EcEniEngine.IEcEniFileIo)fileIo).AddEsiReference(name, reference);
            }

            public Stream GetReadSchemaStream(string name)
            {
                return ((EcEniEngine.IEcEniFileIo)fileIo).GetReadSchemaStream(name);
            }

            public void ReleaseStream(Stream stream)
            {
                ((EcResources.IEcResFileIo)fileIo).ReleaseStream(stream);
            }

            public Stream GetReadEmiStream(string name)
            {
                return fileIo.GetReadEmiStream(name);
            }

            public HashSet<string> GetEmiSet()
            {
                return fileIo.GetEmiSet();
            }

            public Stream CreateEmi(string name)
            {
                return fileIo.CreateEmi(name);
            }

            public string GetSchemaPath()
            {
                return ((EcEniEngine.IEcEniFileIo)fileIo).GetSchemaPath();
            }
        }

        /// <summary>
        /// Implements the engine's hash interface by handing the data straight to the static
        /// EcHash.Compute and returning its result.
        /// </summary>
        public class EniHashAlgorithm : EcEniEngine.EcHash.IAlgorithm
        {
            public byte[] ComputeHash(byte[] data)
            {
                return EcEniEngine.EcHash.Compute(data);
            }
        }
    }
}
