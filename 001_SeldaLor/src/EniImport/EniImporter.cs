/*
 * Upgrades a stored device configuration from an older layout version to the current one and
 * rebuilds the runtime device list from it. ImportEniDevices is the entry point. Below version 30
 * it runs a full project upgrade; otherwise it hands off to UpgradeAfterIoReaderPass, which runs
 * version steps 31 through 35 in order, each guarded by the version number passed by reference.
 * Those steps convert cached ESI data, recreate devices from the configuration and push stored
 * per-slave parameters into live gateway objects through the ApplyGatewaySettings overloads.
 * Runtime devices and slaves are paired with configuration entries only by list position. The
 * gateway overloads read flat id/index pairs through GetPrmValue and translate coded values
 * through GetStrIdxVal.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SeldaLor;
using EcEniEngine;
using EcEniEngine.Xml.Esi;
using EcResources;
using Logger = EcResources.Logger;
using Messages = Localization.Messages;
#endregion

namespace EniImport
{
    /// <summary>
    /// Holds no state of its own. Everything it touches arrives through parameters, through the
    /// configuration objects it changes in place, or through the process-wide EcEniEngineDefaults
    /// and Logger switches that ImportEniDevices changes for a while.
    /// </summary>
    internal class EniImporter
    {
        /// <summary>
        /// Returns the runtime devices, or null in three cases: the project upgrade yields no list,
        /// a progress update returns false, or the post-upgrade pass fails. On return,
        /// eniUpgradedVersion holds the highest version step that was completed, so the caller can
        /// see how far the upgrade got even when null is returned.
        /// </summary>
        public static List<EcDevice> ImportEniDevices(Stream backupStream, bool majorCfgChanged, String eniVersion, EcConfiguration userCfg, EcConfiguration.ECATConfiguration ecatCfg, ref int eniUpgradedVersion)
        {
            // The bar has two steps, one after the optional project upgrade and one after the
            // post-upgrade pass.
            using (EcProgressBar progressBar = EcProgressBar.Create(2))
            {
                List<EcDevice> lDriverSlaves = null;

                // Only versions below 30 need the whole project re-read. Assertions and exceptions
                // for internal errors are switched off for that read, and three engine defaults
                // are set to the values the upgrader expects. All five are saved first and put
                // back afterwards.
                if (eniUpgradedVersion < 30)
                {
                    bool assertEnabled = Logger.InternalError.SystemAssert;
                    bool throwException = Logger.InternalError.ThrowException;
                    Logger.InternalError.SystemAssert = false;
                    Logger.InternalError.ThrowException = false;

                    // The NI slot patch is switched off, XML indentation is forced on, and MDP
                    // profile merging on request is disabled for the duration of the upgrade only.
                    bool enableNiSlotSlavePatch = EcEniEngineDefaults.EnableNiSlotSlavePatch;
                    EcEniEngineDefaults.EnableNiSlotSlavePatch = false;

                    bool indentXmlFiles = EcEniEngineDefaults.IndentXmlFiles;
                    EcEniEngineDefaults.IndentXmlFiles = true;

                    bool disableMergeMdpProfileOnRequest = EcEniEngineDefaults.DisableMergeMdpProfileOnRequest;
                    EcEniEngineDefaults.DisableMergeMdpProfileOnRequest = true;

                    // The upgrader reads from the start of the backup stream, whatever position an
                    // earlier reader left it at.
                    backupStream.Position = 0;
                    lDriverSlaves = EniProjectUpgrader.UpgradeProject(userCfg.AppInstance, backupStream, majorCfgChanged, eniVersion);

                    // The five saved settings are restored before the null check. This way they
                    // are back in place both when the upgrade yields devices and when it returns
                    // null.
                    Logger.InternalError.SystemAssert = assertEnabled;
                    Logger.InternalError.ThrowException = throwException;
                    EcEniEngineDefaults.EnableNiSlotSlavePatch = enableNiSlotSlavePatch;
                    EcEniEngineDefaults.IndentXmlFiles = indentXmlFiles;
                    EcEniEngineDefaults.DisableMergeMdpProfileOnRequest = disableMergeMdpProfileOnRequest;

                    // A null list from the upgrader ends the import with null. eniUpgradedVersion
                    // then keeps its incoming value.
                    if (lDriverSlaves == null)
                    {
                        return null;
                    }
                    
                    // Jumping straight to 35 marks every later step as done.
                    // UpgradeAfterIoReaderPass then runs none of its version steps and passes the
                    // freshly upgraded list through unchanged. For example, an incoming 12 leaves
                    // as 35.
                    eniUpgradedVersion = 35;
                }

                // Each place that calls Update treats a false result as the end of the import, and
                // the method returns null without further work.
                if (!progressBar.Update())
                {
                    return null;
                }

                // The list goes by reference because the later steps can replace it with devices
                // recreated from the configuration.
                if (!UpgradeAfterIoReaderPass(userCfg, ecatCfg, ref lDriverSlaves, ref eniUpgradedVersion))
                {
                    return null;
                }

                if (!progressBar.Update())
                {
                    return null;
                }
                
                return lDriverSlaves;
            }
        }

        /// <summary>
        /// Routes each gateway of the slave to the overload for its concrete type. The type checks
        /// are independent rather than else-if, so a gateway whose type derived from more than one
        /// listed class would run every matching overload in this order. Version step 34 calls this
        /// only for slaves that have at least one gateway.
        /// </summary>
        public static void ApplyGatewaySettings(EcSlave slave, EcSlave.ConfigSlave configSlave)
        {
            // Every gateway is given the same configuration slave. Each overload takes its part
            // from cfgSlave, and most of them clear cfgSlave.XmlValues afterwards.
            foreach (EcGateway g in slave.Gateways.Gateways)
            {
                if (g is EcGatewayBk1120)
                {
                    ApplyGatewaySettings((EcGatewayBk1120)g, configSlave);
                }
                if (g is EcGatewayEl6224)
                {
                    ApplyGatewaySettings((EcGatewayEl6224)g, configSlave);
                }
                if (g is EcGatewayEl66310010)
                {
                    ApplyGatewaySettings((EcGatewayEl66310010)g, configSlave);
                }
                if (g is EcGatewayEl6731)
                {
                    ApplyGatewaySettings((EcGatewayEl6731)g, configSlave);
                }
                if (g is EcGatewayEl67310010)
                {
                    ApplyGatewaySettings((EcGatewayEl67310010)g, configSlave);
                }
                if (g is EcGatewayEl6751)
                {
                    ApplyGatewaySettings((EcGatewayEl6751)g, configSlave);
                }
                if (g is EcGatewayEl67510010)
                {
                    ApplyGatewaySettings((EcGatewayEl67510010)g, configSlave);
                }
                if (g is EcGatewayMdp)
                {
                    ApplyGatewaySettings((EcGatewayMdp)g, configSlave);
                }
            }
        }
        
        /// <summary>
        /// Returns true after all five version steps have been checked, and false when a null check
        /// aborts or a progress update returns false. Steps run in ascending order, and each runs
        /// only while the version is still below its number. An incoming 33, for example, runs only
        /// steps 34 and 35. The version is raised at the end of each step, so on an early return
        /// the caller sees the last completed step.
        /// </summary>
        private static bool UpgradeAfterIoReaderPass(EcConfiguration userCfg, EcConfiguration.ECATConfiguration ecatCfg, ref List<EcDevice> lDriverSlaves, ref int eniUpgradedVersion)
        {
            // The bar is sized from InternalCountLimit minus 30 and is updated once after each of
            // the five steps.
            using (EcProgressBar progressBar = EcProgressBar.Create(EcDefaultSettings.InternalCountLimit - 30))
            {
                // Set only by step 31. It lets step 32 skip converting the ESI cache a second time
                // within the same call.
                bool esiCacheModified = false;
                
                // Step 31 converts every cached ESI entry of every configuration device with
                // UpgradeToV31, replacing each entry's bytes in place.
                if (eniUpgradedVersion < 31)
                {
                    #region Move stuff to EsiCache

                    // When AssertArgument returns true for the null test on the device list, the
                    // pass stops with false and the version stays where it was.
                    if (Logger.InternalError.AssertArgument(lDriverSlaves == null, Messages.IOReaderDetectsUnexpectedNull()))
                    {
                        return false;
                    }

                    foreach (EcDevice.ConfigDevice cfgDevice in ecatCfg.Devices)
                    {
                        foreach (EcDevice.ConfigEsiCache esiCache in cfgDevice.EsiCache)
                        {
                            // A new EcEniFile without an application instance supplies the engine
                            // device used as context for the conversion. One is created for each
                            // cache entry.
                            EcEniEngine.EcEniFile enifile = new EcEniEngine.EcEniFile(null, null);
                            esiCache.Data = EcEniEngine.EcEniSlave.UpgradeToV31(enifile.Device, esiCache.Data);
                        }
                    }
                    
                    // The version is raised only after every cache entry has been converted.
                    eniUpgradedVersion = 31;
                    esiCacheModified = true;
                    #endregion
                }
                
                if (!progressBar.Update())
                {
                    return false;
                }

                // Step 32 assigns new unique ids to the configuration devices, converts the ESI
                // cache if step 31 did not, and rebuilds the device list from the configuration.
                if (eniUpgradedVersion < 32)
                {
                    #region Update ESI devices; add gateway properties to config files

                    if (Logger.InternalError.AssertArgument(lDriverSlaves == null, Messages.IOReaderDetectsUnexpectedNull()))
                    {
                        return false;
                    }
                    
                    // Each configuration device gets the value read from userCfg.NextUniqueId at
                    // the moment of its turn in the loop.
                    foreach (EcDevice.ConfigDevice cfgDevice in ecatCfg.Devices)
                    {
                        cfgDevice.UniqueDeviceId = userCfg.NextUniqueId;
                    }
                    
                    // esiCacheModified is false only when step 31 was skipped, that is when this
                    // call started at version 31. Only then is the cache converted here, through
                    // the full ESI device conversion.
                    if (!esiCacheModified)
                    {
                        foreach (EcDevice.ConfigDevice cfgDevice in ecatCfg.Devices)
                        {
                            // One conversion context is built per configuration device, bound to
                            // the application instance and using its ENI file's language tag. When
                            // a conversion returns null, the entry keeps its previous bytes.
                            EcEniEngine.EcEniFile enifile = new EcEniEngine.EcEniFile(userCfg.AppInstance, null) { LanguageTag = userCfg.AppInstance.EniFile.LanguageTag };
                            foreach (EcDevice.ConfigEsiCache esiCache in cfgDevice.EsiCache)
                            {
                                byte[] upgradedData = UpgradeEsiDeviceToFinal(enifile.Device, esiCache.Data);
                                if (upgradedData != null)
                                {
                                    esiCache.Data = upgradedData;
                                }
                            }
                        }
                    }

                    // Whatever list came in is replaced by devices created from the configuration
                    // after its ids and cache entries have been updated.
                    lDriverSlaves = EcConfiguration.CreateDevices(userCfg, ecatCfg);


                    eniUpgradedVersion = 32;
                    #endregion
                }

                if (!progressBar.Update())
                {
                    return false;
                }

                // Step 33 only guarantees that a device list exists from here on.
                if (eniUpgradedVersion < 33)
                {
                    #region Reload topology

                    // This null branch matters when the call started at 32 or later, because steps
                    // 31 and 32 did not run and the caller had no list. The ESI cache is converted
                    // first, then devices are created from the configuration. Steps 34 and 35
                    // repeat the same guard.
                    if (lDriverSlaves == null)
                    {
                        UpgradeEsiCache(ecatCfg);
                        lDriverSlaves = EcConfiguration.CreateDevices(userCfg, ecatCfg);
                    }
                   
                    eniUpgradedVersion = 33;
                    #endregion
                }

                if (!progressBar.Update())
                {
                    return false;
                }

                // Step 34 moves stored gateway parameters of every slave into its live gateway
                // objects.
                if (eniUpgradedVersion < 34)
                {
                    #region Update gateway properties

                    if (lDriverSlaves == null)
                    {
                        UpgradeEsiCache(ecatCfg);
                        lDriverSlaves = EcConfiguration.CreateDevices(userCfg, ecatCfg);
                    }

                    // Pairing is by position: the device at index i of lDriverSlaves goes with
                    // ecatCfg.Devices[i], and slave j of that device goes with
                    // cfgDevice.Slaves[j]. Runtime entries without a configuration counterpart are
                    // skipped.
                    foreach (EcDevice device in lDriverSlaves)
                    {
                        EcDevice.ConfigDevice cfgDevice = GetConfigDevice(ecatCfg, lDriverSlaves, device);
                        if (cfgDevice == null)
                        {
                            continue;
                        }

                        foreach (EcSlave slave in device.Slaves)
                        {
                            EcSlave.ConfigSlave cfgSlave = GetConfigSlave(cfgDevice, device.Slaves, slave);
                            if (cfgSlave == null)
                            {
                                continue;
                            }

                            // Slaves without gateways are passed over, so their configuration
                            // entries keep their XmlValues.
                            if (slave.Gateways.Gateways.Count > 0)
                            {
                                ApplyGatewaySettings(slave, cfgSlave);
                            }
                        }
                    }

                    eniUpgradedVersion = 34;
                    #endregion
                }

                if (!progressBar.Update())
                {
                    return false;
                }

                // Step 35 applies MDP slot settings again where the engine supports MDP, then
                // moves a stored identification value into the live slave settings.
                if (eniUpgradedVersion < 35)
                {
                    if (lDriverSlaves == null)
                    {
                        UpgradeEsiCache(ecatCfg);
                        lDriverSlaves = EcConfiguration.CreateDevices(userCfg, ecatCfg);
                    }

                    // The MDP pass runs only when EcEniEngineDefaults reports MDP gateways as
                    // supported. The identification pass below runs in either case.
                    if (EcEniEngineDefaults.IsSupported(EcEniGateway.EGatewayType.MDP))
                    {
                        foreach (EcDevice device in lDriverSlaves)
                        {
                            EcDevice.ConfigDevice cfgDevice = GetConfigDevice(ecatCfg, lDriverSlaves, device);
                            if (cfgDevice == null)
                            {
                                continue;
                            }

                            foreach (EcSlave slave in device.Slaves)
                            {
                                EcSlave.ConfigSlave cfgSlave = GetConfigSlave(cfgDevice, device.Slaves, slave);
                                if (cfgSlave == null)
                                {
                                    continue;
                                }

                                // GetByType is asked only for the MDP gateway type. The as-cast
                                // leaves null when the result is not an EcGatewayMdp, and such
                                // slaves are skipped.
                                EcGatewayMdp gateway = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                                if (gateway != null)
                                {
                                    ApplyGatewaySettings(gateway, cfgSlave);
                                }
                            }
                        }
                    }

                    // This second walk pairs devices and slaves with configuration entries the
                    // same positional way as the walks above.
                    foreach (EcDevice device in lDriverSlaves)
                    {
                        EcDevice.ConfigDevice cfgDevice = GetConfigDevice(ecatCfg, lDriverSlaves, device);
                        if (cfgDevice == null)
                        {
                            continue;
                        }

                        foreach (EcSlave slave in device.Slaves)
                        {
                            EcSlave.ConfigSlave cfgSlave = GetConfigSlave(cfgDevice, device.Slaves, slave);
                            if (cfgSlave == null)
                            {
                                continue;
                            }

                            ushort val;
                            // The stored value is converted to text and parsed as ushort. "300"
                            // becomes 300, while "70000" or text that is not a number leaves the
                            // slave setting untouched. Write is called with the whole settings
                            // object and false.
                            if (cfgSlave.Settings.IdentificationValueUntilV39 != null && ushort.TryParse(cfgSlave.Settings.IdentificationValueUntilV39.ToString(), out val))
                            {
                                slave.SettingsData.Settings.IdentificationValue = val;
                                slave.SettingsData.Write(slave.SettingsData.Settings, false);
                            }
                        }
                    }

                    eniUpgradedVersion = 35;
                }

                if (!progressBar.Update())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts every cached ESI entry of every configuration device, using a new engine device
        /// as context for each entry. An entry whose conversion returns null keeps its old bytes.
        /// </summary>
        private static void UpgradeEsiCache(EcConfiguration.ECATConfiguration ecatCfg)
        {
            foreach (EcDevice.ConfigDevice cfgDevice in ecatCfg.Devices)
            {
                foreach (EcDevice.ConfigEsiCache esiCache in cfgDevice.EsiCache)
                {
                    EcEniEngine.EcEniFile enifile = new EcEniEngine.EcEniFile(null, null);
                    byte[] upgradedData = UpgradeEsiCache(enifile.Device, esiCache.Data);
                    if (upgradedData != null)
                    {
                        esiCache.Data = upgradedData;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the cached bytes into an ESI configuration slave within the given device and
        /// serializes the result with indentation. Returns null when parsing yields nothing or
        /// saving fails, and step 32 then keeps the old data.
        /// </summary>
        private static byte[] UpgradeEsiDeviceToFinal(EcEniEngine.EcEniDevice enidevice, Byte[] esiData)
        {
            EcEniEngine.Xml.Esi.EcEsiConfigSlave _DefaultEsiConfigSlave = UpgradeEsiDevice(enidevice.EsiDevice, esiData);
            if (_DefaultEsiConfigSlave == null)
            {
                return null;
            }
            return EsiConfigSlaveToByteArray(_DefaultEsiConfigSlave, true); 
        }

        /// <summary>
        /// Runs the same parse-and-reserialize sequence as UpgradeEsiDeviceToFinal. It is used by
        /// the lazy reload in steps 33 to 35, and its null result likewise means the old bytes
        /// stay.
        /// </summary>
        private static byte[] UpgradeEsiCache(EcEniEngine.EcEniDevice enidevice, Byte[] esiData)
        {
            EcEniEngine.Xml.Esi.EcEsiConfigSlave _DefaultEsiConfigSlave = UpgradeEsiDevice(enidevice.EsiDevice, esiData);
            if (_DefaultEsiConfigSlave == null)
            {
                return null;
            }
            return EsiConfigSlaveToByteArray(_DefaultEsiConfigSlave, true);
        }

        /// <summary>
        /// A new converter is made for each call. The device passed in gives the context for
        /// LoadSlaveFromBytes.
        /// </summary>
        private static EcEniEngine.Xml.Esi.EcEsiConfigSlave UpgradeEsiDevice(EcEniEngine.Xml.Esi.EcEsiConfigDevice configDevice, Byte[] esiData)
        {
            EsiXsdConverter converter = new EsiXsdConverter();
            return converter.LoadSlaveFromBytes(configDevice, esiData, true);
        }

        /// <summary>
        /// Returns the saved bytes only when Save reports success, otherwise null. The memory
        /// stream is disposed either way.
        /// </summary>
        private static byte[] EsiConfigSlaveToByteArray(EcEniEngine.Xml.Esi.EcEsiConfigSlave configSlave, bool indent = true)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                var esiFile = new EcEniEngine.Xsd.Esi.EcEsiFile();
                // ToArray returns the whole buffer regardless of the stream position left by Save.
                if (esiFile.Save(configSlave, ms, true, indent))
                {
                    return ms.ToArray();
                }
                return null;
            }
        }


        /// <summary>
        /// Finds the configuration device at the same position as the runtime device. Null results
        /// when the device is not in the list, or when its index is at or beyond the configuration
        /// count: with three runtime devices and two configuration devices, the third gets null.
        /// </summary>
        private static EcDevice.ConfigDevice GetConfigDevice(EcConfiguration.ECATConfiguration ecatCfg, List<EcDevice> lDriverSlaves, EcDevice device)
        {

            // IndexOf returns the first matching element, so a device present twice always maps to
            // the configuration entry of its first occurrence.
            int dIdx = lDriverSlaves.IndexOf(device);
            if (dIdx == -1)
            {
                return null;
            }
            else if (dIdx >= ecatCfg.Devices.Count)
            {
                return null;
            }

            return ecatCfg.Devices[dIdx];
        }

        /// <summary>
        /// Same positional rule for slaves. Slave j of the runtime device maps to
        /// cfgDevice.Slaves[j], and a missing or out-of-range index yields null.
        /// </summary>
        private static EcSlave.ConfigSlave GetConfigSlave(EcDevice.ConfigDevice cfgDevice, IList<EcSlave> slaves, EcSlave slave)
        {
            int sIdx = slaves.IndexOf(slave);
            if (sIdx == -1)
            {
                return null;
            }
            else if (sIdx >= cfgDevice.Slaves.Count)
            {
                return null;
            }

            return cfgDevice.Slaves[sIdx];
        }

        /// <summary>
        /// Loads a Bk1120 gateway from stored parameters: two flags under id 1, then up to 256 slot
        /// entries. Every overload that finishes its normal path clears XmlValues. An empty list
        /// therefore means either no stored parameters or parameters already consumed, and both
        /// take the fallback below.
        /// </summary>
        private static void ApplyGatewaySettings(EcGatewayBk1120 gateway, EcSlave.ConfigSlave cfgSlave)
        {
            // The fallback assigns the stored PDOs and CoE init commands straight to the gateway
            // settings and creates no slots.
            if (cfgSlave.XmlValues == null || cfgSlave.XmlValues.Count == 0)
            {
                // If XmlValues for some reason have been deleted before the settings have been written
                // take Pdos, CoeInitCmds values from ecatconfiguration.
                gateway.Settings.Pdos = cfgSlave.Pdos;
                gateway.Settings.InitCmds = cfgSlave.CoeInitCmds;
                return;
            }

            //  <Bk1120Prms>
            //      <Prm id="1" index="0" value="1" />  /* GatewayBk1120Settings.Activated */
            //      <Prm id="1" index="1" value="1" />  /* Bk1120GatewayDeviceSettings.CheckAtStartup */
            Dictionary<string, string> Bk1120Prms = EcConfiguration.ConvertKeyValueList(cfgSlave.XmlValues);
            // A flag is true only when its value parses to 1. Any other number gives false, and
            // text that is not a number makes uint.Parse throw, which ends the whole import.
            gateway.Settings.Activated = uint.Parse(GetPrmValue(Bk1120Prms, 1, 0, Messages.GatewayDefaultValue())) == 1;              
            gateway.Settings.CheckAtStartup = uint.Parse(GetPrmValue(Bk1120Prms, 1, 1, Messages.GatewayDefaultValue())) == 1;

            //  <FieldbusIf name="Internal">
            //      <Prm id="4096" index="0" value="12718" />   /* Module ident */
            //      <Prm id="4096" index="1" value="1" />       /* slot number */
            //      ....
            //  </FieldbusIf>
            for (uint slotNr = 4096; slotNr < 4352; ++slotNr)
            {
                // Ids 4096 to 4351 are scanned, 256 in all. Index 0 holds the module ident and
                // index 1 the slot number. An id whose two parsed values are both zero is treated
                // as an empty slot.
                uint prmModuleIdent = uint.Parse(GetPrmValue(Bk1120Prms, slotNr, 0, Messages.GatewayDefaultValue()));
                uint prmSlotNr = uint.Parse(GetPrmValue(Bk1120Prms, slotNr, 1, Messages.GatewayDefaultValue()));
                if (prmModuleIdent != 0 || prmSlotNr != 0)
                {
                    // The id's distance from 4096 plus one gives a 1-based slot number: id 4096 is
                    // slot 1 and id 4351 is slot 256.
                    uint slotNumber = slotNr - 4096 + 1;
                    // The module ident goes into the upper 16 bits and the stored slot number into
                    // the lower 16 bits. With the values from the sample above, (12718 << 16) | 1
                    // gives 833486849. A stored slot value above 65535 would spill into the ident
                    // bits.
                    uint moduleIdent = (prmModuleIdent << 16) | prmSlotNr;

                    // Catalog ids are parsed as uint for the comparison, so an id that is not
                    // numeric throws. An ident with no matching catalog entry adds no slot.
                    EcEniEngine.EcEniGatewayBk1120.Bk1120CatalogDevice catalogDevice = gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => uint.Parse(device.Id) == moduleIdent) as
                    EcEniEngine.EcEniGatewayBk1120.Bk1120CatalogDevice;

                    if (catalogDevice != null)
                    {
                        string name = String.Format(Messages.Bk1120SlotName(), slotNumber, catalogDevice.TerminalAbbreviation);
                        gateway.AppendSlave(slotNumber, moduleIdent, name, false);
                    }
                }
            }
            // Clearing marks the parameters as consumed, so a later call on this slave takes the
            // fallback at the top.
            cfgSlave.XmlValues.Clear();
        }

        /// <summary>
        /// Loads up to eight sub-slaves of an EL6224 gateway into slots that already exist in its
        /// tree, then writes the stored PDOs. This overload has no fallback for missing XmlValues
        /// and passes the list to ConvertKeyValueList as it is.
        /// </summary>
        private static void ApplyGatewaySettings(EcGatewayEl6224 gateway, EcSlave.ConfigSlave cfgSlave)
        {
            // Keys in the dictionary are the strings built by GetPrmValue's key format from an id
            // and an index.
            Dictionary<string, string> configValues = EcConfiguration.ConvertKeyValueList(cfgSlave.XmlValues);

            // <Prm id='1' index='0' value='1' />
            gateway.Settings.Activated = uint.Parse(GetPrmValue(configValues, 1, 0, Messages.GatewayDefaultValue())) == 1;

            // Slots are numbered 1 to 8.
            for (uint slotNr = 0; slotNr < 8; ++slotNr)
            {
                uint slotNumber = slotNr + 1; 

                // Each slot owns a block of 16 ids starting at 32768: slot 1 reads id 32768, slot
                // 2 reads 32784 and slot 8 reads 32880. Indexes 0, 1, 2, 3 and 5 of the block are
                // read, and index 4 is not.
                uint subslamIdx = 32768 + (slotNumber - 1) * 16;
                string prmCatalogDevice = GetPrmValue(configValues, subslamIdx, 0, Messages.GatewayDefaultText());
                uint deviceId = uint.Parse(GetPrmValue(configValues, subslamIdx, 1, Messages.GatewayDefaultValue()));
                uint vendorId = uint.Parse(GetPrmValue(configValues, subslamIdx, 2, Messages.GatewayDefaultValue()));
                string subslaveName = GetPrmValue(configValues, subslamIdx, 3, Messages.GatewayDefaultText());
                string prmFileName = GetPrmValue(configValues, subslamIdx, 5, Messages.GatewayDefaultText());

                // A device id of 0 marks an empty slot, so nothing is written to it.
                if (deviceId != 0)
                {
                    // The sub-slave is found through the tree entry whose type data equals the
                    // slot number. Slots without such an entry, or whose source is not an EL6224
                    // sub-slave, are skipped.
                    EcTree.IEntry moduleEntry = gateway.Tree.Entries.FirstOrDefault(entry => entry.TypeDataAsUint == slotNumber);
                    if (moduleEntry != null)
                    {
                        EcGatewayEl6224Slave subSlave = moduleEntry.Src as EcGatewayEl6224Slave;
                        if (subSlave != null)
                        {
                            // Load character bytes into slave
                            subSlave.Content = EcEniEngine.EcTypeConverter.ConvertStringToByteArray(prmCatalogDevice);
                            subSlave.DeviceId = deviceId;
                            subSlave.VendorId = vendorId;
                            subSlave.DeviceName = subslaveName;
                            subSlave.Filename = prmFileName;

                            // LoadCatalogData runs after content, ids, name and file name are set,
                            // so the catalog is loaded for the imported identity.
                            subSlave.LoadCatalogData();

                            // We're loading PDOs from ENI so we have to make sure the slot is activated
                            if (!gateway.Settings.Activated)
                            {
                                // This can switch on a gateway whose stored flag was off, as soon
                                // as one occupied slot is loaded.
                                gateway.Settings.Activated = true;
                            }

                            // Each loaded sub-slave is marked dirty so the process image takes it
                            // into account.
                            gateway.ProcessImage.MarkSlaveDirty(subSlave);
                        }
                    }
                }
            }

            // Dependencies are updated after all slots are loaded and before the PDOs are written,
            // as the comment below requires.
            gateway.UpdateGatewayDependencies(false);

            // size changes must come before writing the ENI!
            // Custom PDOs will be purged/ignored!
            gateway.WritePdos(cfgSlave.Pdos);
            
            cfgSlave.XmlValues.Clear();
        }

        /// <summary>
        /// Loads an EL6631-type gateway from stored parameters: the activation flag, a required
        /// check under id 1 index 1, the module DAP version, and up to 256 slot modules. The PDOs
        /// are written last.
        /// </summary>
        private static void ApplyGatewaySettings(EcGatewayEl66310010 gateway, EcSlave.ConfigSlave cfgSlave)
        {
            if (cfgSlave.XmlValues == null || cfgSlave.XmlValues.Count == 0)
            {
                // If XmlValues for some reason have been deleted before the settings have been written
                // take Pdos, CoeInitCmds values from ecatconfiguration.
                gateway.Settings.Pdos = cfgSlave.Pdos;
                gateway.Settings.InitCmds = cfgSlave.CoeInitCmds;
                return;
            }

            // The fallback above takes the same path as the Bk1120 one when there are no stored
            // parameters.
            Dictionary<string, string> EL66xxPrms = EcConfiguration.ConvertKeyValueList(cfgSlave.XmlValues);

            gateway.Settings.Activated = uint.Parse(GetPrmValue(EL66xxPrms, 1, 0, Messages.GatewayDefaultValue())) == 1;

            // Index 1 of id 1 is read with the alternate default. When AssertArgument returns
            // true, the method returns here, leaving XmlValues uncleared and the DAP version and
            // slots unchanged.
            if (Logger.InternalError.AssertArgument(uint.Parse(GetPrmValue(EL66xxPrms, 1, 1, Messages.GatewayAlternateValue())) == 1,
                Messages.UpgradeEl66xx()))
            {
                return;
            }

            // The default version is set first and is kept when GetPrmValue returns empty text.
            gateway.Settings.ModuleDapVersion = EcGatewayEl66310010.EModuleDapVersion.EDefault;
            var moduleDapVersion = GetPrmValue(EL66xxPrms, 32769, 0, Messages.GatewayDefaultText());
            if (!string.IsNullOrEmpty(moduleDapVersion))
            {
                // The stored number is shifted up by one before the cast: a stored 0 becomes enum
                // value 1, and a stored 2 becomes 3. Text that is not a number makes int.Parse
                // throw.
                gateway.Settings.ModuleDapVersion = (EcGatewayEl66310010.EModuleDapVersion)(int.Parse(moduleDapVersion) + 1);
            }

            // The same slot scheme as the Bk1120 applies: ids 4096 to 4351, the ident in the upper
            // and the slot in the lower 16 bits, and a catalog lookup on the numeric id.
            for (uint slotNr = 4096; slotNr < 4352; ++slotNr)
            {
                uint prmModuleIdent = uint.Parse(GetPrmValue(EL66xxPrms, slotNr, 0, Messages.GatewayDefaultValue()));
                uint prmSlotNr = uint.Parse(GetPrmValue(EL66xxPrms, slotNr, 1, Messages.GatewayDefaultValue()));
                if (prmModuleIdent != 0 || prmSlotNr != 0)
                {
                    uint slotNumber = slotNr - 4096 + 1;
                    uint moduleIdent = (prmModuleIdent << 16) | prmSlotNr;

                    EcEniEngine.EcEniGatewayEl66310010.El66310010CatalogDevice catalogDevice = gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => uint.Parse(device.Id) == moduleIdent) as
                    EcEniEngine.EcEniGatewayEl66310010.El66310010CatalogDevice;

                    if (catalogDevice != null)
                    {
                        // The name uses the catalog device's Name with the same format string the
                        // Bk1120 uses.
                        string name = String.Format(Messages.Bk1120SlotName(), slotNumber, catalogDevice.Name);
                        gateway.AppendSlave(slotNumber, moduleIdent, name, false);
                    }
                }
            }

            // this must be the last statement in this method,
            // because gateway.Settings.Pdos & gateway.Settings.InitCmds support just 1 track
            gateway.WritePdos(cfgSlave.Pdos);

            cfgSlave.XmlValues.Clear();
        }


        /// <summary>
        /// Rebuilds an EL6731 gateway from stored parameters in four passes: bus settings under id
        /// 4096, slave objects, modules per slave, and slot parameters per slave. The tree
        /// positions given to slaves in the second pass are what the module and slot-parameter
        /// passes use to find them again.
        /// </summary>
        private static void ApplyGatewaySettings(EcGatewayEl6731 gateway, EcSlave.ConfigSlave cfgSlave)
        {
            // <Settings Activated="1" MasterAddress="253" Baudrate="7" SlotTime="250" MinTsdr="11" MaxTsdr="100" QuietTime="0" SetupTime="1" TargetTokenRotationTime="26073" GapUpdateFactor="50" Hsa="127" MaxRetryLimit="1" MinSlaveInterval="1" DataControlTime="201" OperateDelay="0" CycleTime="2" MasterDataInChannelized="1" MasterDataInUnchannelized="1" MasterDataInText="0" MasterDiagnoseText="0" SlaveDataInByteStreams="1" SlaveDataInChannelized="1" SlaveDataInUnchannelized="1" SlaveDataInText="0" MaxSlaveCount="1" MaxModuleCount="0" MaxSlaveCyclePerMsg="1" Retries="1" BusOff="0" AutoClearMode="0" MaxSlaveDataLength="1" MasterMaxDataLength="1" MasterMaxNotificationLength="1" MasterMaxAlarmLength="1" MasterMaxStatusLength="1" SlaveMaxExtDiagLength="1">

            //     <Slave id="4098" index="0" value="1" />
            //     <Slave id="4098" index="1" value="G120" />
            //     <Slave id="4098" index="2" value="202" />
            //     <Slave id="4098" index="3" value="12" />
            //     <Slave id="4098" index="4" value="137" />
            //     <Slave id="4098" index="5" value="100" />
            //     <Slave id="4098" index="6" value="0" />
            //     <Slave id="4098" index="7" value="" />
            // </Settings>

            if (cfgSlave.XmlValues == null || cfgSlave.XmlValues.Count == 0)
            {
                // If XmlValues for some reason have been deleted before the settings have been written
                // take Pdos, CoeInitCmds values from ecatconfiguration.
                gateway.Settings.Pdos = cfgSlave.Pdos;
                gateway.Settings.InitCmds = cfgSlave.CoeInitCmds;
                return;
            }

            // The fallback above, for missing or empty XmlValues, follows the same rule as the
            // other gateways.
            Dictionary<string, string> El6731Prms = EcConfiguration.ConvertKeyValueList(cfgSlave.XmlValues);

            gateway.Settings.Activated = uint.Parse(GetPrmValue(El6731Prms, 1, 0, Messages.GatewayDefaultValue())) == 1;
            // Indexes 0 to 14 of id 4096 hold the bus settings, each with its own default. The
            // casts to byte or ushort keep only the low bits, so a stored 300 cast to byte becomes
            // 44.
            gateway.Settings.StationAddress = (byte)uint.Parse(GetPrmValue(El6731Prms, 4096, 0, Messages.GatewayAlternateValue()));
            // The baud rate is stored as a position in the baud rate table and is translated by
            // GetStrIdxVal on the next line.
            int prmSettingsBaudrate = int.Parse(GetPrmValue(El6731Prms, 4096, 1, Messages.El6731BaudrateDefault()));
            gateway.Settings.Baudrate = (byte)GetStrIdxVal(prmSettingsBaudrate, Messages.El6731BaudrateTable()); 
            gateway.Settings.SlotTime = (ushort)uint.Parse(GetPrmValue(El6731Prms, 4096, 2, Messages.SlotTimeDefault()));
            gateway.Settings.MinTsdr = (ushort)uint.Parse(GetPrmValue(El6731Prms, 4096, 3, Messages.MinTsdrDefault()));
            gateway.Settings.MaxTsdr = (ushort)uint.Parse(GetPrmValue(El6731Prms, 4096, 4, Messages.MaxTsdrDefault()));
            gateway.Settings.QuietTime = (byte)uint.Parse(GetPrmValue(El6731Prms, 4096, 5, Messages.QuietTimeDefault()));
            gateway.Settings.SetupTime = (byte)uint.Parse(GetPrmValue(El6731Prms, 4096, 6, Messages.SetupTimeDefault()));
            gateway.Settings.TargetTokenRotationTime = uint.Parse(GetPrmValue(El6731Prms, 4096, 7, Messages.TargetTokenRotationTimeDefault()));
            gateway.Settings.GapUpdateFactor = (byte)uint.Parse(GetPrmValue(El6731Prms, 4096, 8, Messages.GapUpdateFactorDefault()));
            gateway.Settings.Hsa = (byte)uint.Parse(GetPrmValue(El6731Prms, 4096, 9, Messages.HsaDefault()));
            gateway.Settings.MaxRetryLimit = (byte)uint.Parse(GetPrmValue(El6731Prms, 4096, 10, Messages.MaxRetryLimitDefault()));
            gateway.Settings.MinSlaveInterval = (ushort)uint.Parse(GetPrmValue(El6731Prms, 4096, 11, Messages.MinSlaveIntervalDefault()));
            gateway.Settings.DataControlTime = (ushort)uint.Parse(GetPrmValue(El6731Prms, 4096, 12, Messages.MaxRetryLimitDefault()));
            gateway.Settings.OperateDelay = (byte)uint.Parse(GetPrmValue(El6731Prms, 4096, 13, Messages.GatewayDefaultValue()));
            gateway.Settings.CycleTime = uint.Parse(GetPrmValue(El6731Prms, 4096, 14, Messages.CycleTimeDefault()));
            // These hold state across loop rounds. actualProfibusSlotNo remembers the slot id of
            // the previous module entry, and moduleCountWithEqualSlotNr counts consecutive entries
            // sharing it. actualModuleIndex does the same for the slot parameter pass.
            uint actualProfibusSlotNo = 0;
            uint actualModuleIndex = 0;
            int moduleCountWithEqualSlotNr = 0;
            // Indexes 15 to 17 give the entry counts for the slave, module and slot-parameter
            // loops. A count of 0 means that loop does nothing.
            uint prmMaxSlaveCount = uint.Parse(GetPrmValue(El6731Prms, 4096, 15, Messages.GatewayDefaultValue()));
            uint prmMaxModuleCount = uint.Parse(GetPrmValue(El6731Prms, 4096, 16, Messages.GatewayDefaultValue()));
            uint prmMaxSlaveCyclePerMsg = uint.Parse(GetPrmValue(El6731Prms, 4096, 17, Messages.GatewayDefaultValue()));

            //Create Slave Objects
            for (uint n = 2; n <= (prmMaxSlaveCount + 1); n++)
            {
                // n runs from 2 to prmMaxSlaveCount plus 1 and reads ids 4097 plus n. With a count
                // of 3, the loop reads ids 4099, 4100 and 4101, and the slaves get tree positions
                // 1, 2 and 3.
                EcGatewayEl6731BaseSlave.El6731SlaveSettings slaveSettings = new EcGatewayEl6731BaseSlave.El6731SlaveSettings();
                // The station number defaults to n itself.
                slaveSettings.StationNo = (ushort)uint.Parse(GetPrmValue(El6731Prms, 4097 + n, 0, n.ToString() ?? Messages.GatewayDefaultText()));
                slaveSettings.GsdFile = GetPrmValue(El6731Prms, 4097 + n, 1, Messages.GatewayDefaultText());
                slaveSettings.IdentNo = uint.Parse(GetPrmValue(El6731Prms, 4097 + n, 2, Messages.GatewayDefaultValue()));
                slaveSettings.MaxDiagDataLength = (byte)uint.Parse(GetPrmValue(El6731Prms, 4097 + n, 3, Messages.GatewayDefaultValue()));
                slaveSettings.MaxChannelDataLength = (byte)uint.Parse(GetPrmValue(El6731Prms, 4097 + n, 4, Messages.GatewayDefaultValue()));
                slaveSettings.C1Timeout = (ushort)uint.Parse(GetPrmValue(El6731Prms, 4097 + n, 5, Messages.GatewayDefaultValue()));

                // A slave whose index 6 is 1 gets no object. Its id and tree position still go
                // unused, so later entries that refer to it find no tree entry and are skipped.
                bool disabled = uint.Parse(GetPrmValue(El6731Prms, 4097 + n, 6, Messages.GatewayDefaultValue())) == 1;
                string name = GetPrmValue(El6731Prms, 4097 + n, 7, Messages.GatewayDefaultText());
                
                //GSD File Content
                slaveSettings.GsdContent = EcEniEngine.EcTypeConverter.ConvertStringToByteArray(GetPrmValue(El6731Prms, 4097 + n, 8, Messages.GatewayDefaultText()));

                uint prmIdSlavesRel = n;

                // Enabled slaves are added to the gateway, placed in the tree at position n minus
                // 1, and marked dirty.
                if (!disabled)
                {
                    EcGatewayEl6731Slave slave = new EcGatewayEl6731Slave(gateway);
                    slave.Settings = slaveSettings;
                    // Without a stored name, the slave is named from ProfibusSlaveName and its
                    // tree position.
                    slave.Name = String.IsNullOrEmpty(name) ? String.Format(Messages.ProfibusSlaveName(), prmIdSlavesRel - 1) : name;
                    slave.LoadCatalogData();
                    gateway.AddSlave(slave);
                    gateway.Tree.Add(gateway, slave, prmIdSlavesRel - 1);
                    gateway.ProcessImage.MarkSlaveDirty(slave);
                }
            }

            // Each collected row holds five text fields: module number n, slot id, running count
            // within the slot, the index-2 value, and the name.
            List<List<string>> tempList1 = new List<List<string>>();
    
            //Slave Settings
            for (uint n = 0; n < prmMaxModuleCount; n++)
            {
                // Module entries sit at ids 8192 plus n. Index 0 is the slot id, 1 the flag that
                // selects collection, 2 a number, and 3 the name.
                uint slave = n;
                uint prid4096 = uint.Parse(GetPrmValue(El6731Prms, 8192 + n, 0, Messages.GatewayDefaultValue()));
                bool disabled = uint.Parse(GetPrmValue(El6731Prms, 8192 + n, 1, Messages.GatewayDefaultValue())) == 1;
                uint subSlaveAddr = uint.Parse(GetPrmValue(El6731Prms, 8192 + n, 2, Messages.GatewayAlternateValue()));
                string name = GetPrmValue(El6731Prms, 8192 + n, 3, Messages.GatewayAlternateValue());
                

                // The count restarts whenever the slot id differs from the previous entry's. Slot
                // ids 2, 2, 3, 2 give counts 1, 2, 1, 1, so only consecutive runs are counted
                // together.
                if (actualProfibusSlotNo != prid4096)
                {
                    actualProfibusSlotNo = prid4096;
                    moduleCountWithEqualSlotNr = 0;
                }
                moduleCountWithEqualSlotNr += 1;

                // Only entries whose index-1 value parses to 1 are collected. The counting above
                // still includes the others.
                if (disabled)
                {
                    List<string> tempElements = new List<string>();
                    tempElements.Add(slave + "");
                    tempElements.Add(prid4096 + "");
                    tempElements.Add(moduleCountWithEqualSlotNr + "");
                    tempElements.Add(subSlaveAddr + "");
                    tempElements.Add(name ?? Messages.GatewayDefaultText());
                    tempList1.Add(tempElements);
                }
            }//non disabled modules are removed in tempList1

            // Each collected row is expanded into as many rows as the number in its fourth field,
            // each row carrying one name.
            List<List<string>> tempList2 = new List<List<string>>();

            //tempList2 has indepentend(from tempList1) slaveID and TotLenCount is sorted
            foreach (List<string> aList in tempList1)
            {
                // The fourth field, the index-2 value stored above, is read here as the number of
                // rows to emit.
                uint sid = uint.Parse(aList[0]);
                uint sid4096 = uint.Parse(aList[1]);
                uint tlc = uint.Parse(aList[2]);
                uint totalCount = uint.Parse(aList[3]);
                string names = aList[4];
                //Convert string to list
                List<string> itemsInName = names.Split(';').ToList();
                // Names are separated by ';'. When the number of parts differs from that count,
                // the first part is repeated: "A;B" with a count of 3 yields A, A, A, while
                // "A;B;C" yields A, B, C. A count of 0 emits no rows.
                if (itemsInName.Count != totalCount)
                {
                    itemsInName.Clear();
                    for (int i = 0; i < totalCount; i++)
                    {
                        itemsInName.Add(names.Split(';')[0]);
                    }
                }
                for (int j = 0; j < totalCount; j++)
                {
                    List<string> tempElements = new List<string>();
                    tempElements.Add(sid + "");
                    tempElements.Add(sid4096 + "");
                    tempElements.Add(tlc + "");
                    tempElements.Add(itemsInName[j] ?? Messages.GatewayDefaultText());
                    tempList2.Add(tempElements);
                }
            }

            // Rows are picked in ascending order of their fourth field compared as text with 1 to
            // 64. A field such as "07", "65" or a plain name never matches, and that row is
            // dropped. Only the first three fields are kept.
            List<List<string>> tempList3 = new List<List<string>>();
            //Sorting equal to gui
            for (int index = 1; index <= 64; index++)
            {
                foreach (List<string> list3 in tempList2)
                {
                    // The same row can be picked only once, because each index value is compared
                    // with an exact string.
                    if (list3[3] == index+"")
                    {
                        List<string> tempElements = new List<string>();
                        tempElements.Add(list3[0]);
                        tempElements.Add(list3[1]);
                        tempElements.Add(list3[2]);
                        tempList3.Add(tempElements);
                    }
                }
            }
            //Sorted tempList3 elements [sid],[id4096],[TotLenCount]
            //id4096 = Physical Slave ID(ProfibusSlot) //sid = Slave identifier ID // TotLenCount = SlaveNumber
            Dictionary<EcGatewayEl6731Slave, uint> actualSlaveModuleCount = new Dictionary<EcGatewayEl6731Slave, uint>();
            // For each sorted row, the slot id picks the slave and the running count picks the
            // catalog device.
            foreach (List<string> list3 in tempList3)
            {
                uint valPrm = uint.Parse(list3[1]);
                // A running count of 1 selects CatalogDevices[0].
                uint modCount = uint.Parse(list3[2])-1;

                // Slaves were placed at position n minus 1 with n equal to their slot, so slot s
                // finds the slave at position s minus 1.
                EcTree.IEntry casted = gateway.Tree.Entries.FirstOrDefault(c => c.TypeDataAsUint == valPrm - 1);

                if (casted != null)
                {
                    EcGatewayEl6731Slave casted2 = casted.Src as EcGatewayEl6731Slave;
                    if (casted2 != null)
                    {
                        // A module is added only when the slave's catalog has enough devices for
                        // that index.
                        if (casted2.CatalogDevices.Count > modCount)
                        {
                            if (!actualSlaveModuleCount.ContainsKey(casted2))
                            {
                                actualSlaveModuleCount.Add(casted2, 0);
                            }
                            // Modules are numbered per slave from 1, counting only the modules
                            // actually added. The number feeds both the module name and the tree
                            // position under the slave.
                            actualSlaveModuleCount[casted2]++;

                            EcEniEngine.EcEniGateway.CatalogDevice catalogDevice = casted2.CatalogDevices[(int)modCount];
                            EcGatewayEl6731Module module = new EcGatewayEl6731Module(gateway);
                            module.Name = String.Format(Messages.ProfibusModuleName(), actualSlaveModuleCount[casted2], catalogDevice.Name);
                            module.CatalogDevice = catalogDevice;
                            module.LoadCatalogData(casted2, null);
                            gateway.AddModule(module);
                            gateway.Tree.Add(casted2, module, actualSlaveModuleCount[casted2]);
                            gateway.ProcessImage.MarkSlaveDirty(module);
                        }
                    }
                }
            }

            // Tracks the next PrmData position of the current slave.
            int actualSlotNr = 0;

            //SlotParameter
            for (uint n = 0; n < prmMaxSlaveCyclePerMsg; n++)
            {
                // Slot parameter entries sit at ids 12288 plus n, with index 0 the slave's slot id
                // and index 1 the value. Consecutive entries for one slave fill PrmData 0, 1, 2
                // and so on.
                uint prid12288 = uint.Parse(GetPrmValue(El6731Prms, 12288 + n, 0, Messages.GatewayDefaultValue()));
                int value = int.Parse(GetPrmValue(El6731Prms, 12288 + n, 1, Messages.GatewayDefaultValue()));

                // A change of slave id starts again at PrmData position 0.
                if (actualModuleIndex != prid12288)
                {
                    actualModuleIndex = prid12288;
                    actualSlotNr = 0;
                }

                EcTree.IEntry casted = gateway.Tree.Entries.FirstOrDefault(c => c.TypeDataAsUint == prid12288 - 1);
                if (casted != null)
                {
                    EcGatewayEl6731Slave slaveTemp = casted.Src as EcGatewayEl6731Slave;
                    if (slaveTemp != null)
                    {
                        // Once the current slave's PrmData is full, the break ends the whole loop,
                        // so the remaining entries, including those for other slaves, are not
                        // applied.
                        if (slaveTemp.PrmData.Count == actualSlotNr)
                        {
                            break; 
                        }
                        // The value is stored back as decimal text.
                        slaveTemp.PrmData[actualSlotNr].Value = value +"";
                        actualSlotNr++;
                    }
                }
            }

            // This clear is reached only on the normal path; the fallback returns before it.
            cfgSlave.XmlValues.Clear();
        }

        /// <summary>
        /// Loads an EL6731-0010 gateway: one node module from catalog id 1, its station settings
        /// from id 32768, and slot modules from ids 4096 to 4351 attached under that node. It then
        /// rebuilds the process image and writes the PDO settings last.
        /// </summary>
        private static void ApplyGatewaySettings(EcGatewayEl67310010 gateway, EcSlave.ConfigSlave cfgSlave)
        {
            if (cfgSlave.XmlValues == null || cfgSlave.XmlValues.Count == 0)
            {
                // If XmlValues for some reason have been deleted before the settings have been written
                // take Pdos, CoeInitCmds values from ecatconfiguration.
                gateway.Settings.Pdos = cfgSlave.Pdos;
                gateway.Settings.InitCmds = cfgSlave.CoeInitCmds;
                return;
            }

            Dictionary<string, string> EL67xxPrms = EcConfiguration.ConvertKeyValueList(cfgSlave.XmlValues);

            gateway.Settings.Activated = uint.Parse(GetPrmValue(EL67xxPrms, 1, 0, Messages.GatewayDefaultValue())) == 1;

            // This is the same required check as in the EL6631 variant. A true result from
            // AssertArgument returns with XmlValues uncleared.
            if (Logger.InternalError.AssertArgument(uint.Parse(GetPrmValue(EL67xxPrms, 1, 1, Messages.GatewayAlternateValue())) == 1,
                Messages.UpgradeEl66xx()))
            {
                return;
            }

            //EL6731 NodeModule
            var deviceDesc = gateway.EniGateway.GetCatalogDevices().FirstOrDefault(catalogDevice => uint.Parse(catalogDevice.Id) == 1);
            // Without a catalog device whose numeric id is 1, nothing more is built and XmlValues
            // stay in place.
            if (deviceDesc == null)
            {
                return;
            }
            // The node module sits directly under the gateway at tree position 1. The module
            // lookups below search this node's catalog rather than the gateway's.
            var nodeModule = new EcGatewayEl67310010Slave(gateway);
            nodeModule.Name = Messages.ProfibusSettings();
            nodeModule.CatalogDevice = deviceDesc;
            nodeModule.LoadCatalogData();
            gateway.AddSlave(nodeModule);
            gateway.Tree.Add(gateway, nodeModule, 1);

            // Station and ident numbers come from indexes 0 and 1 of id 32768. ushort.Parse throws
            // for a station number above 65535.
            nodeModule.Settings.StationNo = ushort.Parse(GetPrmValue(EL67xxPrms, 32768, 0, Messages.GatewayDefaultValue()));
            nodeModule.Settings.IdentNo = uint.Parse(GetPrmValue(EL67xxPrms, 32768, 1, Messages.IdentNoDefault()));

            int prmChangeInputs = int.Parse(GetPrmValue(EL67xxPrms, 32768, 2, Messages.GatewayDefaultValue()));
            // The stored index is translated through the change-of-inputs table and cast to sbyte.
            nodeModule.Settings.ChangeOfDpInputs = (sbyte)GetStrIdxVal(prmChangeInputs, Messages.ChangeOfDpInputsTable());

            // These three lengths and the timeout are fixed values and are not read from the
            // stored parameters.
            nodeModule.Settings.MaxDiagDataLength = 244;
            nodeModule.Settings.MaxChannelDataLength = 240;
            nodeModule.Settings.C1Timeout = 1000;


            // The slot scan uses the same ident and slot packing as the other gateways.
            for (uint slotNr = 4096; slotNr < 4352; ++slotNr)
            {
                uint prmModuleIdent = uint.Parse(GetPrmValue(EL67xxPrms, slotNr, 0, Messages.GatewayDefaultValue()));
                uint prmSlotNr = uint.Parse(GetPrmValue(EL67xxPrms, slotNr, 1, Messages.GatewayDefaultValue()));
                if (prmModuleIdent != 0 || prmSlotNr != 0)
                {
                    uint slotNumber = slotNr - 4096 + 1;
                    uint moduleIdent = (prmModuleIdent << 16) | prmSlotNr;

                    // Matching modules are attached under the node at their slot number. They are
                    // not marked dirty one by one; the process image is rebuilt once after the
                    // loop instead.
                    EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice catalogDevice = nodeModule.CatalogDevices.FirstOrDefault(device => uint.Parse(device.Id) == moduleIdent) as
                    EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice;

                    if (catalogDevice != null)
                    {
                        EcGatewayEl67310010Module module = new EcGatewayEl67310010Module(gateway);
                        module.Name = String.Format(Messages.ProfibusModuleName(), slotNumber, catalogDevice.Name);
                        module.CatalogDevice = catalogDevice;
                        module.LoadCatalogData(nodeModule, null);
                        gateway.AddModule(module);
                        gateway.Tree.Add(nodeModule, module, slotNumber);
                    }
                }
            }
            // The rebuild and the slave dependency update come after all modules exist, so the PDO
            // settings written last reflect the full module set.
            gateway.ProcessImage.Rebuild();

            gateway.Slave.UpdateSlaveDependencies(false);
            // this must be the last statement in this method,
            // because gateway.Settings.Pdos & gateway.Settings.InitCmds support just 1 track
            gateway.WritePdoSettings(cfgSlave.Pdos);

            cfgSlave.XmlValues.Clear();
        }

        /// <summary>
        /// Rebuilds an EL6751 gateway. Shared settings come from ids 1 and 4096. Then either CAN
        /// filters, or slaves with their receive PDOs, transmit PDOs, variables and SDOs are built,
        /// depending on the CAN-interface flag.
        /// </summary>
        private static void ApplyGatewaySettings(EcGatewayEl6751 gateway, EcSlave.ConfigSlave cfgSlave)
        {
            if (cfgSlave.XmlValues == null || cfgSlave.XmlValues.Count == 0)
            {
                // If XmlValues for some reason have been deleted before the settings have been written
                // take Pdos, CoeInitCmds values from ecatconfiguration.
                gateway.Settings.Pdos = cfgSlave.Pdos;
                gateway.Settings.InitCmds = cfgSlave.CoeInitCmds;
                return;
            }

            Dictionary<string, string> EL6751Prms = EcConfiguration.ConvertKeyValueList(cfgSlave.XmlValues);

            // Older parameter layouts are rewritten in the dictionary before anything is read, so
            // both layouts are read through the same keys.
            AdaptEl6751ConfigValues(EL6751Prms);

            // Id 1 holds the activated, control and fixed flags at indexes 0 to 2.
            gateway.Settings.Activated = uint.Parse(GetPrmValue(EL6751Prms, 1, 0, Messages.GatewayDefaultValue())) == 1;
            gateway.Settings.Control = uint.Parse(GetPrmValue(EL6751Prms, 1, 1, Messages.GatewayDefaultValue())) == 1;
            gateway.Settings.Fixed = uint.Parse(GetPrmValue(EL6751Prms, 1, 2, Messages.GatewayAlternateValue())) == 1;
            // These use byte.Parse and ushort.Parse, so values out of range throw
            // OverflowException. The EL6731 reader casts such values down instead.
            gateway.Settings.CanBusParameterSet = ushort.Parse(GetPrmValue(EL6751Prms, 4096, 0, Messages.CanBusParameterSetDefault()));
            gateway.Settings.MasterNodeAddress = byte.Parse(GetPrmValue(EL6751Prms, 4096, 1, Messages.MasterNodeAddressDefault()));

            // The baud rate is stored as a table position and translated through the CAN baud rate
            // table.
            var prmModuleIdent = byte.Parse(GetPrmValue(EL6751Prms, 4096, 2, Messages.CanBaudrateDefault()));
            gateway.Settings.Baudrate = (byte)GetStrIdxVal(prmModuleIdent, Messages.CanBaudrateTable());

            gateway.Settings.CobIdSync = ushort.Parse(GetPrmValue(EL6751Prms, 4096, 3, Messages.CobIdSyncDefault()));
            gateway.Settings.SyncCycleTimeUntilV372 = uint.Parse(GetPrmValue(EL6751Prms, 4096, 4, Messages.SlotTimeDefault()));
            gateway.Settings.BustimingRegisters = uint.Parse(GetPrmValue(EL6751Prms, 4096, 5, Messages.GatewayDefaultValue()));

            // Index 6 is a table position. The alignment flag is true only when the alignment
            // table yields 2.
            byte hextoint = (byte)uint.Parse(GetPrmValue(EL6751Prms, 4096, 6, Messages.GatewayDefaultValue()));

            // The value read at index 6 is passed to GetStrIdxVal as the position into the
            // alignment table.
            gateway.Settings.PdoAlignBytes = (GetStrIdxVal(hextoint, Messages.PdoAlignTable()) == 2); // 2byte
            gateway.Settings.TxPdoDelay = byte.Parse(GetPrmValue(EL6751Prms, 4096, 7, Messages.TxPdoDelayDefault()));
            gateway.Settings.CanMessageQueueSize = ushort.Parse(GetPrmValue(EL6751Prms, 4096, 8, Messages.GapUpdateFactorDefault()));
            gateway.Settings.CycleTimeUntilV372 = uint.Parse(GetPrmValue(EL6751Prms, 4096, 9, Messages.CycleTimeDefault()));
            gateway.Settings.InputShiftTimeUntilV372 = uint.Parse(GetPrmValue(EL6751Prms, 4096, 10, Messages.ShiftTimeDefault()));

            // Indexes 11 to 15 give the counts for the slave, receive PDO, transmit PDO, variable
            // and SDO loops.
            uint prmMaxSlaves = uint.Parse(GetPrmValue(EL6751Prms, 4096, 11, Messages.GatewayDefaultValue()));
            uint prmMaxRxPdos = uint.Parse(GetPrmValue(EL6751Prms, 4096, 12, Messages.GatewayDefaultValue()));
            uint prmMaxTxPdos = uint.Parse(GetPrmValue(EL6751Prms, 4096, 13, Messages.GatewayDefaultValue()));
            uint prmMaxVariables = uint.Parse(GetPrmValue(EL6751Prms, 4096, 14, Messages.GatewayDefaultValue()));
            uint prmMaxSdos = uint.Parse(GetPrmValue(EL6751Prms, 4096, 15, Messages.GatewayDefaultValue()));
            gateway.Settings.UseAsCanInterface = uint.Parse(GetPrmValue(EL6751Prms, 4096, 16, Messages.GatewayDefaultValue())) == 1;
            gateway.Settings.TxQueueMessages = byte.Parse(GetPrmValue(EL6751Prms, 4096, 17, Messages.MinSlaveIntervalDefault()));
            gateway.Settings.RxQueueMessages = byte.Parse(GetPrmValue(EL6751Prms, 4096, 18, Messages.MinSlaveIntervalDefault()));
            gateway.Settings.CanQueue = byte.Parse(GetPrmValue(EL6751Prms, 4096, 19, Messages.GatewayDefaultValue()));
            gateway.Settings.QueueMode = byte.Parse(GetPrmValue(EL6751Prms, 4096, 20, Messages.GatewayDefaultValue()));
            gateway.Settings.TransactionNumber = uint.Parse(GetPrmValue(EL6751Prms, 4096, 21, Messages.GatewayDefaultValue())) == 1;
            // The filter count at index 22 is used only in CAN-interface mode.
            uint maxCFilter = uint.Parse(GetPrmValue(EL6751Prms, 4096, 22, Messages.GatewayDefaultValue()));

            // In CAN-interface mode only filters are built, and slaves, PDOs, variables and SDOs
            // are skipped entirely. In the other mode no filters are built.
            if (gateway.Settings.UseAsCanInterface)
            {
                //Filter
                for (uint n = 0; n < maxCFilter; n++)
                {
                    EcGatewayEl6751Filter.El6751FilterSettings filterSettings = new EcGatewayEl6751Filter.El6751FilterSettings();

                    // Filters sit at ids 24577 plus n. Index 0 defaults to n plus 1 and gives both
                    // the filter name and its tree position.
                    uint idx = uint.Parse(GetPrmValue(EL6751Prms, 24577 + n, 0, (n + 1) + ""));
                    filterSettings.AcceptanceStart = uint.Parse(GetPrmValue(EL6751Prms, 24577 + n, 1, Messages.GatewayDefaultValue()));
                    filterSettings.AcceptanceEnd = uint.Parse(GetPrmValue(EL6751Prms, 24577 + n, 2, Messages.GatewayDefaultValue()));

                    uint prmDisable = uint.Parse(GetPrmValue(EL6751Prms, 24577 + n, 3, Messages.GatewayDefaultValue()));
                    // A filter is created unless its index-3 value parses to 1.
                    if (prmDisable != 1)
                    {
                        EcGatewayEl6751Filter gatewayfilter = new EcGatewayEl6751Filter(gateway);
                        gatewayfilter.Settings = filterSettings;
                        gatewayfilter.Name = String.Format(Messages.FilterName(), idx);
                        gatewayfilter.LoadCatalogData();
                        gateway.AddFilter(gatewayfilter);
                        gateway.Tree.Add(gateway, gatewayfilter, idx);
                        gateway.ProcessImage.MarkSlaveDirty(gatewayfilter);
                    }
                }
            }
            else
            {
                //Slaves
                for (uint n = 1; n <= prmMaxSlaves; n++)
                {
                    // n runs from 1 to prmMaxSlaves and reads ids 4097 plus n, starting at 4098.
                    // The node id defaults to n.
                    EcGatewayEl6751Slave.El6751SlaveSettings slaveSettings = new EcGatewayEl6751Slave.El6751SlaveSettings();
                    slaveSettings.NodeId = ushort.Parse(GetPrmValue(EL6751Prms, 4097 + n, 0, n + ""));
                    slaveSettings.GuardTime = ushort.Parse(GetPrmValue(EL6751Prms, 4097 + n, 1, Messages.GapUpdateFactorDefault()));
                    slaveSettings.LifeTimeFactor = ushort.Parse(GetPrmValue(EL6751Prms, 4097 + n, 2, Messages.LifeTimeFactorDefault()));
                    slaveSettings.UseHeartbeat = (uint.Parse(GetPrmValue(EL6751Prms, 4097 + n, 3, Messages.GatewayAlternateValue())) == 1);
                    slaveSettings.SdoTimeout = ushort.Parse(GetPrmValue(EL6751Prms, 4097 + n, 4, Messages.SdoTimeoutDefault()));
                    slaveSettings.BootTimeout = ushort.Parse(GetPrmValue(EL6751Prms, 4097 + n, 5, Messages.SdoTimeoutDefault()));

                    // Disabled slaves are not created. PDO and SDO entries that name their
                    // position then find no slave and are skipped.
                    bool disabled = uint.Parse(GetPrmValue(EL6751Prms, 4097 + n, 6, Messages.GatewayDefaultValue())) == 1;
                    string name = GetPrmValue(EL6751Prms, 4097 + n, 7, Messages.GatewayDefaultText());
                    uint prmIdSlavesRel = n;

                    if (!disabled)
                    {
                        EcGatewayEl6751Slave slave = new EcGatewayEl6751Slave(gateway);
                        slave.Settings = slaveSettings;
                        // The slave's tree position is n, and the PDO and SDO entries below refer
                        // to a slave through that number.
                        slave.Name = String.IsNullOrEmpty(name) ? String.Format(Messages.CanSlaveName(), prmIdSlavesRel) : name;
                        slave.LoadCatalogData();
                        gateway.AddSlave(slave);
                        gateway.Tree.Add(gateway, slave, prmIdSlavesRel);
                        // AddDefaultNodes runs after the slave is in the tree. The passes below
                        // expect node entries under each slave at position 1 for receive PDOs, 2
                        // for transmit PDOs and 3 for SDOs.
                        gateway.AddDefaultNodes(slave);
                        gateway.ProcessImage.MarkSlaveDirty(slave);
                    }
                }

                // Both maps use the same key: n plus 1 for receive entry n and n plus 1281 for
                // transmit entry n. Variables refer to their PDO by this key. Dictionary.Add
                // throws on a duplicate, so the receive keys stay clear of the first transmit key
                // only while there are at most 1280 receive entries.
                Dictionary<uint, EcGatewayEl6751Slave> tempValsSlave = new Dictionary<uint, EcGatewayEl6751Slave>();
                Dictionary<uint, EcGatewayEl6751Pdo> tempValsPdo = new Dictionary<uint, EcGatewayEl6751Pdo>();
                //Receive pdo
                Dictionary<EcGatewayEl6751Slave, uint> slaveRxPdoPointers = new Dictionary<EcGatewayEl6751Slave, uint>();
                
                for (uint n = 0; n < prmMaxRxPdos; n++)
                {
                    // Receive entries sit at ids 8193 plus n. Index 0 is the slave position, 1 the
                    // COB-ID, 2 the transmission type, 3 the inhibit time, 4 the event time, 5 the
                    // disabled flag, 6 the name, and 7 the own-COB-ID flag.
                    uint prmIdx = 8193 + n;
                    uint prmSlaveIdx = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 0, Messages.GatewayDefaultValue()));
                    uint prmCobIdx = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 1, Messages.GatewayDefaultValue()));
                    byte prmTransType = byte.Parse(GetPrmValue(EL6751Prms, prmIdx, 2, Messages.TransTypeDefault()));
                    ushort prmInhTime = ushort.Parse(GetPrmValue(EL6751Prms, prmIdx, 3, Messages.GatewayDefaultValue()));
                    ushort prmEvenTime = ushort.Parse(GetPrmValue(EL6751Prms, prmIdx, 4, Messages.GatewayDefaultValue()));

                    bool prmDisabled = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 5, Messages.GatewayDefaultValue())) == 1;

                    string prmName = GetPrmValue(EL6751Prms, prmIdx, 6, String.Format(Messages.ReceivePdoName(), n + 1));

                    bool prmOwndCobId = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 7, Messages.GatewayDefaultValue())) == 1;

                    if (!prmDisabled)
                    {
                        // select the slave this pdo belongs to by it's id
                        EcTree.IEntry parentChild = gateway.Tree.Entries.FirstOrDefault(c => c.Dst == gateway && c.TypeDataAsUint == prmSlaveIdx);
                        // An entry whose slave position has no tree entry under the gateway, or
                        // whose source is not an EL6751 slave, is skipped silently.
                        if (parentChild != null)
                        {
                            var parentSlave = parentChild.Src as EcGatewayEl6751Slave;
                            if (parentSlave != null)
                            {
                                // find node module
                                EcTree.IEntry parentNode = gateway.Tree.Entries.FirstOrDefault(c => c.Dst == parentSlave && c.TypeDataAsUint == 1);
                                // The PDO is attached only when the slave has a node entry at
                                // position 1 whose source is an EL6751 node.
                                if (parentNode != null)
                                {
                                    EcGatewayEl6751Node parentDevice = parentNode.Src as EcGatewayEl6751Node;
                                    if (parentDevice != null)
                                    {
                                        if (!slaveRxPdoPointers.ContainsKey(parentSlave))
                                        {
                                            slaveRxPdoPointers.Add(parentSlave, 0);
                                        }

                                        // The per-slave counter counts only the PDOs actually
                                        // created. It gives the tree position under the receive
                                        // node and feeds COB-ID generation. A slave with one
                                        // disabled and two enabled entries gets counters 1 and 2.
                                        slaveRxPdoPointers[parentSlave]++;

                                        // The stored COB-ID is kept only when it is nonzero and
                                        // the own-COB-ID flag is set. Otherwise it is generated
                                        // from the slave's node id and counter, with false here
                                        // for receive and true for transmit below.
                                        if (prmCobIdx == 0 || !prmOwndCobId)
                                        {
                                            prmCobIdx = EcEniGatewayEl6751Pdo.GenCobId(parentSlave.Settings.NodeId, slaveRxPdoPointers[parentSlave], false);
                                        }

                                        EcGatewayEl6751Pdo pdo = new EcGatewayEl6751Pdo(gateway);
                                        pdo.Settings.CobId = prmCobIdx;
                                        pdo.Settings.TransType = prmTransType;
                                        pdo.Settings.InhibitTime = prmInhTime;
                                        pdo.Settings.EventTime = prmEvenTime;
                                        pdo.Settings.UseOwnCobId = prmOwndCobId;
                                        pdo.Name = prmName;
                                        pdo.LoadCatalogData();
                                        gateway.AddPdo(pdo);
                                        // The PDO and its slave are stored under key n plus 1 even
                                        // if n counts disabled entries, so a variable's PDO key
                                        // refers to the stored entry number, not to the counter.
                                        tempValsPdo.Add(n + 1, pdo);
                                        tempValsSlave.Add(n + 1, parentSlave);
                                        gateway.Tree.Add(parentDevice, pdo, slaveRxPdoPointers[parentSlave]);
                                        gateway.ProcessImage.MarkSlaveDirty(pdo);
                                    }
                                }
                            }
                        }
                    }
                }


                //Transmit pdo
                Dictionary<EcGatewayEl6751Slave, uint> slaveTxPdoPointers = new Dictionary<EcGatewayEl6751Slave, uint>();
                // Transmit entries use the same eight-field layout at ids 9473 plus n. They go
                // under the node at position 2 and are stored under key n plus 1281.
                for (uint n = 0; n < prmMaxTxPdos; n++)
                {
                    uint prmIdx = 9473 + n;
                    uint prmSlaveIdx = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 0, Messages.GatewayDefaultValue()));
                    uint prmCobIdx = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 1, Messages.GatewayDefaultValue()));
                    byte prmTransType = byte.Parse(GetPrmValue(EL6751Prms, prmIdx, 2, Messages.TransTypeDefault()));
                    ushort prmInhTime = ushort.Parse(GetPrmValue(EL6751Prms, prmIdx, 3, Messages.GatewayDefaultValue()));
                    ushort prmEvenTime = ushort.Parse(GetPrmValue(EL6751Prms, prmIdx, 4, Messages.GatewayDefaultValue()));
                    bool prmDisabled = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 5, Messages.GatewayDefaultValue())) == 1;
                    string prmName = GetPrmValue(EL6751Prms, prmIdx, 6, String.Format(Messages.TransmitPdoName(), n + 1));
                    bool prmOwndCobId = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 7, Messages.GatewayDefaultValue())) == 1;      

                    if (!prmDisabled)
                    {
                        // select the slave this pdo belongs to by it's id
                        EcTree.IEntry parentChild = gateway.Tree.Entries.FirstOrDefault(c => c.Dst == gateway && c.TypeDataAsUint == prmSlaveIdx);
                        if (parentChild != null)
                        {
                            var parentSlave = parentChild.Src as EcGatewayEl6751Slave;
                            if (parentSlave != null)
                            {
                                // find node module
                                EcTree.IEntry parentNode = gateway.Tree.Entries.FirstOrDefault(c => c.Dst == parentSlave && c.TypeDataAsUint == 2);
                                if (parentNode != null)
                                {
                                    EcGatewayEl6751Node parentDevice = parentNode.Src as EcGatewayEl6751Node;
                                    if (parentDevice != null)
                                    {
                                        if (!slaveTxPdoPointers.ContainsKey(parentSlave))
                                        {
                                            slaveTxPdoPointers.Add(parentSlave, 0);
                                        }

                                        slaveTxPdoPointers[parentSlave]++;

                                        if (prmCobIdx == 0 || !prmOwndCobId)
                                        {
                                            prmCobIdx = EcEniGatewayEl6751Pdo.GenCobId(parentSlave.Settings.NodeId, slaveTxPdoPointers[parentSlave], true);
                                        }

                                        EcGatewayEl6751Pdo pdo = new EcGatewayEl6751Pdo(gateway);
                                        pdo.Settings.CobId = prmCobIdx;
                                        pdo.Settings.TransType = prmTransType;
                                        pdo.Settings.InhibitTime = prmInhTime;
                                        pdo.Settings.EventTime = prmEvenTime;
                                        pdo.Settings.UseOwnCobId = prmOwndCobId;
                                        pdo.Name = prmName;
                                        pdo.LoadCatalogData();
                                        gateway.AddPdo(pdo);
                                        tempValsPdo.Add(n + 1281, pdo);
                                        tempValsSlave.Add(n + 1281, parentSlave);
                                        gateway.Tree.Add(parentDevice, pdo, slaveTxPdoPointers[parentSlave]);
                                        gateway.ProcessImage.MarkSlaveDirty(pdo);
                                    }
                                }
                            }
                        }
                    }

                }

                // The variable counter runs per slave across all of its PDOs, not per PDO. Two
                // variables on PDO A followed by one on PDO B of the same slave get positions 1, 2
                // and 3.
                Dictionary<EcGatewayEl6751Slave, uint> slaveVarPointers = new Dictionary<EcGatewayEl6751Slave, uint>();
                //Variables for Rx and Tx as "pdomap" is present in ENI Common
                for (uint n = 0; n < prmMaxVariables; n++)
                {
                    // Variable entries sit at ids 12289 plus n. Index 0 is the PDO key described
                    // above, 1 the data type table position, 2 the disabled flag, and 3 the name.
                    uint prmIdx = 12289 + n;
                    uint prmPdoIdx = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 0, Messages.GatewayDefaultValue()));
                    byte prmDataType = byte.Parse(GetPrmValue(EL6751Prms, prmIdx, 1, Messages.GatewayDefaultValue()));
                    bool prmDsiabled = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 2, Messages.GatewayDefaultValue())) == 1;
                    string prmName = GetPrmValue(EL6751Prms, prmIdx, 3, String.Format(Messages.VariableName(), n + 1));

                    // A variable whose PDO key was not created, because the PDO was disabled,
                    // unmatched or absent, is dropped.
                    if (!prmDsiabled && tempValsPdo.ContainsKey(prmPdoIdx) && tempValsSlave.ContainsKey(prmPdoIdx))
                    {
                        EcGatewayEl6751Slave nodeslave = tempValsSlave[prmPdoIdx];
                        EcGatewayEl6751Pdo parentDevice = tempValsPdo[prmPdoIdx];

                        if (!slaveVarPointers.ContainsKey(nodeslave))
                        {
                            slaveVarPointers.Add(nodeslave, 0);
                        }

                        slaveVarPointers[nodeslave]++;

                        EcGatewayEl6751Variable var = new EcGatewayEl6751Variable(gateway);
                        var.Name = prmName;
                        var.DataType = (uint)GetStrIdxVal(prmDataType, Messages.DataTypeTable());
                        var.LoadCatalogData();
                        gateway.AddVariable(var);
                        gateway.Tree.Add(parentDevice, var, slaveVarPointers[nodeslave]);
                        gateway.ProcessImage.MarkSlaveDirty(var);
                    }
                }

                // The SDO counter is per slave and gives the tree position under the slave's SDO
                // node.
                Dictionary<EcGatewayEl6751Slave, uint> slaveSdoPointers = new Dictionary<EcGatewayEl6751Slave, uint>();
                for (uint n = 0; n < prmMaxSdos; n++)
                {
                    // SDO entries sit at ids 16385 plus n. Index 0 is the slave position, 1 the
                    // object index, 2 the subindex, 3 the length table position, 4 the value, 5
                    // the disabled flag, and 6 the name. They attach under the node at position 3.
                    uint prmIdx = 16385 + n;
                    uint prmSdoIdx = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 0, Messages.GatewayDefaultValue()));
                    ushort prmSdoIndex = ushort.Parse(GetPrmValue(EL6751Prms, prmIdx, 1, Messages.GatewayDefaultValue()));
                    byte prmSdoSubIndex = byte.Parse(GetPrmValue(EL6751Prms, prmIdx, 2, Messages.GatewayDefaultValue()));
                    ushort prmSdoLength = ushort.Parse(GetPrmValue(EL6751Prms, prmIdx, 3, Messages.GatewayDefaultValue()));
                    uint prmSdoValue = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 4, Messages.GatewayDefaultValue()));
                    bool prmDisabled = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 5, Messages.GatewayDefaultValue())) == 1;
                    string prmName = GetPrmValue(EL6751Prms, prmIdx, 6, String.Format(Messages.SdoName(), n + 1));


                    if (!prmDisabled)
                    {
                        // select the slave this sdo belongs to by it's id
                        EcTree.IEntry parentChild = gateway.Tree.Entries.FirstOrDefault(c => c.Dst == gateway && c.TypeDataAsUint == prmSdoIdx);
                        if (parentChild != null)
                        {
                            var parentSlave = parentChild.Src as EcGatewayEl6751Slave;
                            if (parentSlave != null)
                            {
                                // find node module
                                EcTree.IEntry parentNode = gateway.Tree.Entries.FirstOrDefault(c => c.Dst == parentSlave && c.TypeDataAsUint == 3);
                                if (parentNode != null)
                                {
                                    var parentDevice = parentNode.Src as EcGatewayEl6751Node;
                                    if (parentDevice != null)
                                    {
                                        if (!slaveSdoPointers.ContainsKey(parentSlave))
                                        {
                                            slaveSdoPointers.Add(parentSlave, 0);
                                        }

                                        slaveSdoPointers[parentSlave]++;

                                        EcGatewayEl6751Sdo sdo = new EcGatewayEl6751Sdo(gateway);
                                        sdo.Settings.Index = prmSdoIndex;
                                        sdo.Settings.SubIndex = prmSdoSubIndex;
                                        // The stored length is a position in the SDO length table,
                                        // which GetStrIdxVal maps to the length value.
                                        sdo.Settings.Length = (ushort)GetStrIdxVal(prmSdoLength, Messages.SdoLengthTable());
                                        sdo.Settings.Value = prmSdoValue;
                                        sdo.Name = prmName;
                                        sdo.LoadCatalogData();
                                        gateway.AddSdo(sdo);
                                        gateway.Tree.Add(parentDevice, sdo, slaveSdoPointers[parentSlave]);
                                        gateway.ProcessImage.MarkSlaveDirty(sdo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The clear is reached in both modes, after filters or after the slave tree has been
            // built.
            cfgSlave.XmlValues.Clear();
        }

        /// <summary>
        /// Rewrites an older EL6751 key layout in place. It only acts on a non-empty dictionary
        /// whose activated flag is 1. At the end, the max-filters key is set to the alternate value
        /// as a marker, so a second call returns at the marker check without changing anything.
        /// </summary>
        private static void AdaptEl6751ConfigValues(Dictionary<string, string> EL6751Prms)
        {
            // With no parameters, there is nothing to adapt and the marker is not added.
            if (EL6751Prms.Count == 0)
                return;

            // An inactive gateway keeps its parameters exactly as stored, without the marker.
            if (uint.Parse(GetPrmValue(EL6751Prms, 1, 0, Messages.GatewayDefaultValue())) != 1)
                return;

            // A missing max-filters key is added with the default value, so the marker check below
            // can read it.
            if (!EL6751Prms.ContainsKey(Messages.MaxCFiltersKey()))
                EL6751Prms.Add(Messages.MaxCFiltersKey(), Messages.GatewayDefaultValue());

            // The alternate value marks a dictionary that has already been adapted.
            if (EL6751Prms[Messages.MaxCFiltersKey()].Equals(Messages.GatewayAlternateValue()))
                return;

            // The move runs only when the CAN queue key is absent. The Sync value first moves into
            // the CAN queue key, with a queue mode added at its default. Then, if present, the bus
            // timing value moves into the Sync key. For Sync "s" and Btr "b", the result is CAN
            // queue "s", Sync "b" and Btr reset to the default.
            if (!EL6751Prms.ContainsKey(Messages.CanQueueKey()))
            {
                if (EL6751Prms.ContainsKey(Messages.SyncKey()))
                {
                    EL6751Prms.Add(Messages.QueueModeKey(), Messages.GatewayDefaultValue());
                    EL6751Prms.Add(Messages.CanQueueKey(), EL6751Prms[Messages.SyncKey()]);
                    EL6751Prms[Messages.SyncKey()] = Messages.GatewayDefaultValue();
                }
                // This second move runs after the first, so the Sync key has already been emptied
                // to the default before it receives the bus timing value.
                if (EL6751Prms.ContainsKey(Messages.BtrKey()) && EL6751Prms.ContainsKey(Messages.SyncKey()))
                {
                    EL6751Prms[Messages.SyncKey()] = EL6751Prms[Messages.BtrKey()];
                    EL6751Prms[Messages.BtrKey()] = Messages.GatewayDefaultValue();
                }
            }

            // The marker is set whether or not any values were moved.
            EL6751Prms[Messages.MaxCFiltersKey()] = Messages.GatewayAlternateValue();
        }

        /// <summary>
        /// Loads an EL6751-0010 gateway that acts as a single node. Receive and transmit PDOs hang
        /// under node entries of the gateway itself, at positions 1 and 2, and variables hang under
        /// those PDOs. The entries have no slave field and no inhibit time.
        /// </summary>
        private static void ApplyGatewaySettings(EcGatewayEl67510010 gateway, EcSlave.ConfigSlave cfgSlave)
        {
            if (cfgSlave.XmlValues == null || cfgSlave.XmlValues.Count == 0)
            {
                // If XmlValues for some reason have been deleted before the settings have been written
                // take Pdos, CoeInitCmds values from ecatconfiguration.
                gateway.Settings.Pdos = cfgSlave.Pdos;
                gateway.Settings.InitCmds = cfgSlave.CoeInitCmds;
                return;
            }

            Dictionary<string, string> EL6751Prms = EcConfiguration.ConvertKeyValueList(cfgSlave.XmlValues);

            // The activation flag is read the same way as for the other gateways, and only 1
            // counts as true.
            gateway.Settings.Activated = uint.Parse(GetPrmValue(EL6751Prms, 1, 0, Messages.GatewayDefaultValue())) == 1;
            // The node id must be set before the PDO loops, because generated COB-IDs are derived
            // from it.
            gateway.Settings.NodeId = byte.Parse(GetPrmValue(EL6751Prms, 4096, 0, Messages.GatewayAlternateValue()));
            byte prmBaudrate = byte.Parse(GetPrmValue(EL6751Prms, 4096, 1, Messages.CanBaudrateDefault()));
            gateway.Settings.Baudrate = (byte)GetStrIdxVal(prmBaudrate, Messages.CanBaudrateTable());
            gateway.Settings.CycleTime = uint.Parse(GetPrmValue(EL6751Prms, 4096, 2, Messages.CycleTimeDefault()));
            gateway.Settings.ShiftTime = uint.Parse(GetPrmValue(EL6751Prms, 4096, 3, Messages.ShiftTimeDefault()));
            gateway.Settings.SyncCycleTime = uint.Parse(GetPrmValue(EL6751Prms, 4096, 4, Messages.SlotTimeDefault()));
            uint prmMaxRxPdos = uint.Parse(GetPrmValue(EL6751Prms, 4096, 5, Messages.GatewayDefaultValue()));
            uint prmMaxTxPdos = uint.Parse(GetPrmValue(EL6751Prms, 4096, 6, Messages.GatewayDefaultValue()));
            uint prmMaxVariables = uint.Parse(GetPrmValue(EL6751Prms, 4096, 7, Messages.GatewayDefaultValue()));

            gateway.IsSuppressed();

            // PDO keys follow the EL6751 rule, n plus 1 for receive and n plus 1281 for transmit,
            // and variables refer to them.
            Dictionary<uint, EcGatewayEl6751Pdo> tempValsPdo = new Dictionary<uint, EcGatewayEl6751Pdo>();

            //Receive pdo
            uint rxPdoPointer = 0;
            // Receive entries sit at ids 8193 plus n. Index 0 is the COB-ID, 1 the transmission
            // type, 2 the event time, 3 the disabled flag, 4 the name, and 5 the own-COB-ID flag.
            for (uint n = 0; n < prmMaxRxPdos; n++)
            {
                uint prmIdx = 8193 + n;
                uint prmCobIdx = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 0, Messages.GatewayDefaultValue()));
                byte prmTransType = byte.Parse(GetPrmValue(EL6751Prms, prmIdx, 1, Messages.TransTypeDefault()));
                ushort prmEvenTime = ushort.Parse(GetPrmValue(EL6751Prms, prmIdx, 2, Messages.GatewayDefaultValue()));
                bool prmDisabled = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 3, Messages.GatewayDefaultValue())) == 1;
                string prmName = GetPrmValue(EL6751Prms, prmIdx, 4, String.Format(Messages.ReceivePdoName(), n + 1));
                bool prmOwndCobId = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 5, Messages.GatewayDefaultValue())) == 1;

                if (!prmDisabled)
                {
                    // find node module
                    EcTree.IEntry parentNode = gateway.Tree.Entries.FirstOrDefault(c => c.Dst == gateway && c.TypeDataAsUint == 1);
                    // Without a node entry at position 1 under the gateway, every receive entry is
                    // skipped.
                    if (parentNode != null)
                    {
                        EcGatewayEl6751Node parentDevice = parentNode.Src as EcGatewayEl6751Node;
                        if (parentDevice != null)
                        {
                            // The counter covers the whole gateway, counting only created PDOs,
                            // and gives both the tree position and the COB-ID input.
                            rxPdoPointer++;

                            // A COB-ID is generated unless the stored one is nonzero and marked as
                            // the PDO's own.
                            if (prmCobIdx == 0 || !prmOwndCobId)
                            {
                                prmCobIdx = EcEniGatewayEl6751Pdo.GenCobId(gateway.Settings.NodeId, rxPdoPointer, false);
                            }

                            EcGatewayEl6751Pdo pdo = new EcGatewayEl6751Pdo(gateway);
                            pdo.Settings.CobId = prmCobIdx;
                            pdo.Settings.TransType = prmTransType;
                            pdo.Settings.EventTime = prmEvenTime;
                            pdo.Settings.UseOwnCobId = prmOwndCobId;
                            pdo.Name = prmName;
                            pdo.LoadCatalogData();
                            gateway.AddPdo(pdo);
                            // The key is tied to the entry number n, not to the counter.
                            tempValsPdo.Add(n + 1, pdo);
                            gateway.Tree.Add(parentDevice, pdo, rxPdoPointer);
                            gateway.ProcessImage.MarkSlaveDirty(pdo);
                        }
                    }
                }
            }

            //Transmit pdo
            uint txPdoPointer = 0;
            // Transmit entries use the same layout at ids 9473 plus n and attach under the node at
            // position 2.
            for (uint n = 0; n < prmMaxTxPdos; n++)
            {
                // The transmit counter is separate from the receive counter, so both start again
                // at 1.
                uint prmIdx = 9473 + n;
                uint prmCobIdx = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 0, Messages.GatewayDefaultValue()));
                byte prmTransType = byte.Parse(GetPrmValue(EL6751Prms, prmIdx, 1, Messages.TransTypeDefault()));
                ushort prmEvenTime = ushort.Parse(GetPrmValue(EL6751Prms, prmIdx, 2, Messages.GatewayDefaultValue()));
                bool prmDisabled = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 3, Messages.GatewayDefaultValue())) == 1;
                string prmName = GetPrmValue(EL6751Prms, prmIdx, 4, String.Format(Messages.TransmitPdoName(), n + 1));
                bool prmOwndCobId = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 5, Messages.GatewayDefaultValue())) == 1;

                if (!prmDisabled)
                {
                    // find node module
                    EcTree.IEntry parentNode = gateway.Tree.Entries.FirstOrDefault(c => c.Dst == gateway && c.TypeDataAsUint == 2);
                    if (parentNode != null)
                    {
                        EcGatewayEl6751Node parentDevice = parentNode.Src as EcGatewayEl6751Node;
                        if (parentDevice != null)
                        {
                            txPdoPointer++;

                            if (prmCobIdx == 0 || !prmOwndCobId)
                            {
                                prmCobIdx = EcEniGatewayEl6751Pdo.GenCobId(gateway.Settings.NodeId, txPdoPointer, true);
                            }

                            EcGatewayEl6751Pdo pdo = new EcGatewayEl6751Pdo(gateway);
                            pdo.Settings.CobId = prmCobIdx;
                            pdo.Settings.TransType = prmTransType;
                            pdo.Settings.EventTime = prmEvenTime;
                            pdo.Settings.UseOwnCobId = prmOwndCobId;
                            pdo.Name = prmName;
                            pdo.LoadCatalogData();
                            gateway.AddPdo(pdo);
                            tempValsPdo.Add(n + 1281, pdo);
                            gateway.Tree.Add(parentDevice, pdo, txPdoPointer);
                            gateway.ProcessImage.MarkSlaveDirty(pdo);
                        }
                    }
                }
            }

            //Variables for Rx and Tx
            uint varPointer = 0;
            // Variables are numbered across the whole gateway, one counter for all PDOs.
            for (uint n = 0; n < prmMaxVariables; n++)
            {
                // Variable entries sit at ids 12289 plus n. Index 0 is the PDO key, 1 the data
                // type table position, 2 the disabled flag, and 3 the name.
                uint prmIdx = 12289 + n;
                uint prmPdoIdx = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 0, Messages.GatewayDefaultValue()));
                byte prmDataType = byte.Parse(GetPrmValue(EL6751Prms, prmIdx, 1, Messages.GatewayDefaultValue()));
                bool prmDisabled = uint.Parse(GetPrmValue(EL6751Prms, prmIdx, 2, Messages.GatewayDefaultValue())) == 1;
                string prmName = GetPrmValue(EL6751Prms, prmIdx, 3, String.Format(Messages.VariableName(), n + 1));

                // Variables whose PDO key was not created are dropped.
                if (!prmDisabled && tempValsPdo.ContainsKey(prmPdoIdx))
                {
                    EcGatewayEl6751Pdo parentDevice = tempValsPdo[prmPdoIdx];
                    varPointer++;

                    EcGatewayEl6751Variable var = new EcGatewayEl6751Variable(gateway);
                    var.Name = prmName;
                    var.DataType = (uint)GetStrIdxVal(prmDataType, Messages.DataTypeTable());
                    var.LoadCatalogData();
                    gateway.AddVariable(var);
                    gateway.Tree.Add(parentDevice, var, varPointer);
                    gateway.ProcessImage.MarkSlaveDirty(var);
                }
            }

            // The clear marks the parameters as consumed, and the next call takes the fallback at
            // the top.
            cfgSlave.XmlValues.Clear();
        }

        /// <summary>
        /// Applies stored MDP slot and module pairs, removes duplicate user init commands, and
        /// writes PDOs when no other gateway on the slave handles PDO assignment. Unlike the other
        /// overloads, it reads MdpSettings and SlotModulePairs rather than XmlValues and does not
        /// clear anything, so step 35 can apply it again.
        /// </summary>
        private static void ApplyGatewaySettings(EcGatewayMdp gateway, EcSlave.ConfigSlave cfgSlave)
        {
            // Both stored parts are required, and nothing changes when either is null.
            if (cfgSlave.MdpSettings == null || cfgSlave.SlotModulePairs == null)
            {
                return;
            }

            // The download flag is applied and the settings updated before the slot pairs are
            // written.
            gateway.Settings.DownloadSlotCfg = cfgSlave.MdpSettings.DownloadSlotCfg;
            gateway.UpdateSettings();

            List<EcGatewayMdp.SlotModule> slotModules = new List<EcGatewayMdp.SlotModule>();
            // One gateway slot module is built per stored pair, in stored order.
            foreach (EcSlaveCfgMdp.SlotModule cfgSlotModule in cfgSlave.SlotModulePairs)
            {
                // Slot and module entry are taken from the stored gateway references first. When
                // those are null, the slot is looked up by its number and the module entry by its
                // ident.
                EcGatewayMdp.SlotModule slotModule = new EcGatewayMdp.SlotModule
                {
                    Name = cfgSlotModule.Name,
                    Slot = cfgSlotModule.Slot.GetGatewaySlot() ?? gateway.FindSlot(cfgSlotModule.Slot.Nr),
                    ModuleEntry = cfgSlotModule.ModuleEntry.GetGatewayEntry() ?? gateway.FindModuleEntry(cfgSlotModule.ModuleEntry.ModuleIdent)
                };

                // The related object dictionary entries are copied into a new list, so later
                // changes to either list do not reach the other.
                if (cfgSlotModule.RelatedOdEntries != null)
                {
                    slotModule.RelatedOdEntries = new List<uint>();
                    slotModule.RelatedOdEntries.AddRange(cfgSlotModule.RelatedOdEntries);
                }

                slotModules.Add(slotModule);
            }

            // All pairs are written in one call, with false as the second argument.
            gateway.WriteSlotModulePairs(slotModules, false);

            // remove duplicated init commands, the last one wins
            List<EcEniSlaveCoe.InitCmd> userInitCmds = new List<EcEniSlaveCoe.InitCmd>();
            // Only init commands not marked as generated-only are collected. The removals below
            // change CoeData while this separate list is being enumerated, which keeps the
            // enumerated collection itself unchanged.
            foreach (EcEniSlaveCoe.InitCmd initCmd in gateway.Slave.EniSlave.CoeData.InitCmds)
            {
                if (!gateway.Slave.EniSlave.CoeData.IsGeneratedOnlyInitCmd(initCmd))
                {
                    userInitCmds.Add(initCmd);
                }
            }

            // Commands are grouped by a key formatted from index, subindex and Ccs. Within each
            // group, all but the last in list order are removed: three commands with the same key
            // lose the first two.
            foreach (IGrouping<string, EcEniSlaveCoe.InitCmd> group in userInitCmds.GroupBy(initCmd => String.Format(Messages.InitCmdKeyFormat(), initCmd.Index, initCmd.SubIndex, initCmd.Ccs)))
            {
                int count = group.Count();
                if (count > 1)
                {
                    int position = 0;
                    foreach (EcEniSlaveCoe.InitCmd initCmd in group)
                    {
                        // position counts from 1, so only the command at position count, the last
                        // one, survives.
                        if (++position != count)
                        {
                            gateway.Slave.EniSlave.CoeData.RemoveInitCmd(initCmd);
                        }
                    }
                }
            }

            // The stored PDOs are written to the slave only when no other activated gateway on the
            // same slave supports PDO assignment.
            if (!gateway.Slave.Gateways.Gateways.Any(g => g != gateway && g.GatewayIsActivated() && g.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.PdoAssignment)))
            {
                gateway.Slave.PdosData.WritePdos(cfgSlave.Pdos, false);
            }
        }

        /// <summary>
        /// Builds the lookup key from PrmKeyFormat with the id and index. A missing key, or a
        /// stored value that is null or empty, yields the caller's default. Callers parse the
        /// result, so a stored or default value that does not fit the parse type throws.
        /// </summary>
        private static String GetPrmValue(Dictionary<String, String> dict, uint id, int index, String defaultValue)
        {
            // The key must match the format ConvertKeyValueList produces for the stored entries;
            // otherwise every lookup falls back to its default.
            String key = String.Format(Messages.PrmKeyFormat(), id, index);
            if (!dict.ContainsKey(key) || String.IsNullOrEmpty(dict[key]))
            {
                return defaultValue;
            }
            return dict[key];
        }

        /// <summary>
        /// Translates a stored position into a value through a ';'-separated table string. Only the
        /// first character of the trimmed entry is parsed, so the result is one digit: an entry " 3
        /// = x" yields 3. A position at or beyond the entry count is returned unchanged.
        /// </summary>
        private static int GetStrIdxVal(int actVal, string strIdx)
        {
            // When AssertListArgument returns true for the table, the position is returned
            // untranslated.
            if (Logger.InternalError.AssertListArgument(strIdx, Messages.StrIdxCount()))
                return actVal;

            // Entries are split on ';' only. Surrounding spaces are removed per entry before the
            // first character is taken.
            var allVal = strIdx.Split(';');

            // A first character that is not a digit makes int.Parse throw, which ends the import.
            if (actVal < allVal.Length)
                actVal = int.Parse(allVal[actVal].Trim().Substring(0, 1));

            return actVal;
        }
    }
}
