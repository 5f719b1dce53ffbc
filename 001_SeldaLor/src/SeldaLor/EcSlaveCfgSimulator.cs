/*
 * Holds the simulator options for one EtherCAT slave and builds the data a simulated slave needs:
 * an object dictionary profile as XML, an EEPROM image and an ESC register image. Each piece is
 * taken either offline from the slave's ENI/ESI description or online from a running master.
 * Generated data is stored on slave.SimulatorData.Settings, and the Write and Convert methods read
 * and patch those stored arrays and that XML, so a Generate step has to fill them first. Connect
 * loads or generates an ENI into a memory stream, connects the slave's device and configures the
 * master with it, disconnecting again on most failures. Online generation uses that connection,
 * and GenerateOnlineCoe raises the master to Safeop first. Profile edits go through a round trip
 * in which the stored XmlDocument is deserialized into an EcInfoOd, changed, serialized with the
 * engine's indent settings and reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EcEniEngine;
using System.Xml;
using System.IO;
using EcResources.Logger;
using EcEniEngine.Xml.Esi;
using EtherCatMaster;

namespace SeldaLor
{
    /// <summary>
    /// Container class for slave settings
    /// </summary>
    public class EcSlaveCfgSimulator
    {
        #region Privat attributes

        /// <summary>
        /// EtherCAT Slave
        /// </summary>
        private readonly EcSlave slave;

        /// <summary>
        /// General settings
        /// </summary>
        private SlaveSimulatorSettings simulatorSettings;

        #endregion

        #region Public properties

        /// <summary>
        /// General settings
        /// </summary>
        public SlaveSimulatorSettings Settings
        {
            // Returns the settings object itself, a reference type, so changing its properties
            // changes this instance's settings directly.
            get { return simulatorSettings; }
            // Assigning here only swaps the reference; the change notification and the dependency
            // update happen only when going through Write.
            set { simulatorSettings = value; }
        }
        #endregion

        #region Helper classes

        /// <summary>
        /// Mutable holder for one slave's simulator options and data images; it validates nothing,
        /// and its starting values come from the constructor below.
        /// </summary>
        public class SlaveSimulatorSettings
        {
            #region Privat attributes
            private bool isSimulated;
            
            private bool powerOff;
           
            private string selectedRunType;
         
            private string applicationName;
           
            private string applicationParameter;

            private bool customPreviousPort;
           
            private string previousPort;

            private uint previousAddr;

            private bool useDefaultOfflineOd;

            private bool useDefaultOfflineEeprom;

            private bool useNoRegister;

            private bool ignoreDownloadError;

            /// <summary>
            /// XML expected to hold the node named by EcText.Instance.DeviceProfile; it is filled
            /// by GenerateOfflineOd, GenerateOnlineOd and WriteCoeEntryValue, and
            /// DeserializeProfile turns it back into an EcInfoOd.
            /// </summary>
            private XmlDocument profile;

            /// <summary>
            /// Raw EEPROM image; WriteEeprom patches it in place and then rewrites the checksum
            /// stored at bytes 14 and 15.
            /// </summary>
            private byte[] eeprom;

            /// <summary>
            /// Raw ESC register image, filled by GenerateOnlineRegister and patched in place by
            /// both WriteEscReg overloads without being resized.
            /// </summary>
            private byte[] escRegData;
            #endregion


            #region Public properties

            /// <summary>
            /// If true, the common simulator settings will be used.
            /// </summary>
            public bool IsSimulated
            {
                get { return isSimulated; }
                set { isSimulated = value; }
            }

            /// <summary>
            /// If true, the slaves will start in INIT forced instead of operating state.
            /// </summary>
            public bool PowerOff
            {
                get { return powerOff; }
                set { powerOff = value; }
            }

            public string SelectedRunType
            {
                get { return selectedRunType; }
                set { selectedRunType = value; }
            }

            public string ApplicationName
            {
                get { return applicationName; }
                set { applicationName = value; }
            }

            public string ApplicationParamter
            {
                get { return applicationParameter; }
                set { applicationParameter = value; }
            }

            /// <summary>
            /// If true, the given previous port settings will be used.
            /// </summary>
            public bool CustomPreviousPort
            {
                get { return customPreviousPort; }
                set { customPreviousPort = value; }
            }

            public string PreviousPort
            {
                get { return previousPort; }
                set { previousPort = value; }
            }

            public uint PreviousAddr
            {
                get { return previousAddr; }
                set { previousAddr = value; }
            }

            /// <summary>
            /// If true, the EEPROM and ESC register must empty and the generated OD entries will be used.
            /// </summary>
            public bool UseDefaultOfflineOd
            {
                get { return useDefaultOfflineOd; }
                set { useDefaultOfflineOd = value; }
            }

            /// <summary>
            /// If true, the EEPROM and ESC register must empty and the generated EEPROM will be used.
            /// </summary>
            public bool UseDefaultOfflineEeprom
            {
                get { return useDefaultOfflineEeprom; }
                set { useDefaultOfflineEeprom = value; }
            }

            /// <summary>
            /// If true, the ESC register data will be ignored.
            /// </summary>
            public bool UseNoRegister
            {
                get { return useNoRegister; }
                set { useNoRegister = value; }
            }

            /// <summary>
            /// If true, settings will ignore download errors
            /// </summary>
            public bool IgnoreDownloadError
            {
                get { return ignoreDownloadError; }
                set { ignoreDownloadError = value; }
            }

            /// <summary>
            /// Object dictionary
            /// </summary>
            public XmlDocument Profile
            {
                get { return profile; }
                set { profile = value; }
            }

            /// <summary>
            /// EEPROM
            /// </summary>
            public byte[] Eeprom
            {
                get { return eeprom; }
                set { eeprom = value; }
            }

            /// <summary>
            /// ESC register
            /// </summary>
            public byte[] EscRegData
            {
                get { return escRegData; }
                set { escRegData = value; }
            }

            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="SlaveSimulatorSettings"/> class.
            /// </summary>
            public SlaveSimulatorSettings()
            {
                // Simulation is on, the generated OD and EEPROM are in use, no ESC register data
                // is used, there is no custom previous port, power stays on and download errors
                // are ignored; the two application strings start empty rather than null.
                IsSimulated = true;
                SelectedRunType = EcText.Instance.SimulationTypeDefault;
                ApplicationName = string.Empty;
                ApplicationParamter = string.Empty;
                UseDefaultOfflineOd = true;
                UseDefaultOfflineEeprom = true;
                UseNoRegister = true;
                CustomPreviousPort = false;
                PowerOff = false;
                IgnoreDownloadError = true;
            }
            #endregion
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Private, so instances come only from Create, which rejects a null slave and then calls
        /// Read; every member below dereferences slave without checking it.
        /// </summary>
        private EcSlaveCfgSimulator(EcSlave slave)
        {
            this.slave = slave;
            Settings = new SlaveSimulatorSettings();
        }


        /// <summary>
        /// Creates an instance of the slave config simulator container class
        /// </summary>
        /// <param name="slave">EtherCAT master slave</param>
        /// <returns>Returns an interface to the created EcSlaveCfgSimulator instance if successful, otherwise "NULL".</returns>
        public static EcSlaveCfgSimulator Create(EcSlave slave)
        {
            // Assert argument
            if (InternalError.AssertArgument(slave != null, EcText.Instance.InternalErrorNullOrEmptyArgument))
                return null;

            // Create new instance
            EcSlaveCfgSimulator simulator = new EcSlaveCfgSimulator(slave);
            // Read initial state
            simulator.Read();
            // Return created instance
            return simulator;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Reads all slave simulator settings from given master slave
        /// </summary>
        public void Read()
        {

        }

        /// <summary>
        /// Starts device and slaves in simulator mode
        /// </summary>
        public bool Connect()
        {
            EcDevice device = slave.Device;
            // Empty stream used when the ENI has to be generated; it is replaced when a stored
            // simulator ENI file is present.
            MemoryStream stream = new MemoryStream();
            if (device.SettingsData.Settings.SimulatorEniFile != null)
            {
                // A stored ENI file takes precedence over generating one; this stream wraps the
                // stored bytes and starts at position 0.
                stream = new MemoryStream(device.SettingsData.Settings.SimulatorEniFile);
            }
            else
            {
                // GenerateEni writes into the stream, which moves its position past the written
                // data; if generation fails, false is returned before any connection is attempted.
                if (!device.GenerateEni(stream))
                    return false;
            }
            // If the connection itself fails, nothing is disconnected; the later failure paths
            // disconnect before they return false.
            if (!device.Connect())
                return false;
            // Rewinds so that ConfigureMaster reads the ENI from its first byte; a freshly
            // generated ENI would otherwise be read from its end.
            stream.Position = 0;
            if (device.SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ERemote)
            {
                // Remote simulation is refused when the master is older than
                // RemoteSimulationMinVersion, or older than RemoteSimulationMinVersionRunning
                // while GetMasterState reports a value above 0. Otherwise a nonzero
                // GetConfigCheckSum makes Connect return true without calling ConfigureMaster.
                if (device.IsMasterVersionSmaller(EcText.Instance.RemoteSimulationMinVersion, true) || (device.IsMasterVersionSmaller(EcText.Instance.RemoteSimulationMinVersionRunning, true) && device.GetMasterState() > 0))
                {
                    // The refusal is reported through the ENI engine's notification channel before
                    // the connection is dropped.
                    device.AppInstance.EniEngine.Notify(EcEniEngine.EcEniEngineCode.InternalError, EcText.Instance.StartRemoteSimulationNotPossible);
                    device.Disconnect();
                    return false;
                }
                else if (device.GetConfigCheckSum() != 0)
                    return true;
            }
            // A failed configuration disconnects, so the device is not left connected but
            // unconfigured.
            if (!device.ConfigureMaster(stream, true))
            {
                device.Disconnect();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops device and slaves in simulator mode
        /// </summary>
        public void Disconnect()
        {
            // Acts on the slave's whole device, not on this slave alone.
            slave.Device.Disconnect();
        }

        /// <summary>
        /// Generates the OD of slave without using last or controller scans
        /// </summary>
        public EcInfoOd GenerateOfflineOd()
        {
            // Any exception from generation, XML writing or reloading is logged as a warning and
            // gives a null result, and the stored profile stays unchanged because it is only
            // assigned as the last step.
            try
            {
                MemoryStream stream = new MemoryStream();
                // Builds the dictionary from the CoE object entries already held in the slave's
                // ENI description, without any device access.
                EcInfoOd profile = slave.EniSlave.CoeData.GenerateOd(slave.EniSlave.CoeData.OdEntries);

                // Add additional MDP info
                if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
                {
                    // The MDP gateway is looked up by type; a missing gateway, or one without
                    // slot-module pairs, leaves the generated dictionary as it is.
                    EcGatewayMdp mdp = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                    if (mdp != null && mdp.SlotModulePairs != null && mdp.SlotModulePairs.Count > 0)
                    {
                        // Entries are changed in place through their value objects, so the
                        // dictionary that is serialized and returned below already carries the
                        // rebuilt sub items.
                        foreach (KeyValuePair<uint, EcInfoOdObject> objTyp in profile.Objects)
                        {
                            // Only object 0xF010 is rewritten, and its sub items are rebuilt from
                            // scratch out of the gateway's slot-module pairs.
                            if (objTyp.Key == 0xf010)
                            {
                                objTyp.Value.Info.SubItems.Clear();

                                // Add default number of modules

                                EcInfoOdSubItem defDevSubCountItem = new EcInfoOdSubItem(objTyp.Value.Info);
                                // The first new sub item holds the number of pairs as a single
                                // byte; three configured pairs, for example, give DefaultData
                                // {0x03}.
                                byte[] numberOfSlotModulesArray = new byte[] { (byte)mdp.SlotModulePairs.Count };
                                defDevSubCountItem.Info = new EcInfoOdObjectInfo() { DefaultData = numberOfSlotModulesArray };
                                // Every new sub item reuses the object's own name text.
                                defDevSubCountItem.Name = EcEsiText.Get(objTyp.Value.Name);
                                objTyp.Value.Info.SubItems.Add(defDevSubCountItem);

                                // Add default slot modules

                                foreach (EcGatewayMdp.SlotModule defSlotModul in mdp.SlotModulePairs)
                                {
                                    EcInfoOdSubItem defDevSubItem = new EcInfoOdSubItem(objTyp.Value.Info);
                                    // Each following sub item carries the module's ModuleIdent as
                                    // BitConverter bytes in the machine's byte order, added in the
                                    // order of the gateway's pairs; with three pairs the object
                                    // ends up with four sub items.
                                    defDevSubItem.Info = new EcInfoOdObjectInfo() { DefaultData = BitConverter.GetBytes(defSlotModul.ModuleEntry.ModuleIdent) };
                                    defDevSubItem.Name = EcEsiText.Get(objTyp.Value.Name);
                                    objTyp.Value.Info.SubItems.Add(defDevSubItem);
                                }
                            }
                        }
                    }
                }
                XmlWriterSettings settings = new XmlWriterSettings();
                // Indentation follows the engine-wide XML defaults; otherwise the writer's default
                // settings apply.
                if (EcEniEngineDefaults.IndentXmlFiles)
                {
                    settings.Indent = true;
                    settings.IndentChars = EcEniEngineDefaults.IndentCharsForXmlFiles;
                }
                // Disposing the writer flushes the XML into the memory stream;
                // XmlWriterSettings.CloseOutput is false by default, so the stream stays open for
                // the reload below.
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartDocument();
                    profile.SerializeXml(writer);
                    writer.WriteEndDocument();
                }
                // Rewinds before loading, since writing left the position at the end of the XML.
                stream.Position = 0;

                XmlDocument settingsProfile = new XmlDocument();
                settingsProfile.Load(stream);

                // Stored on slave.SimulatorData.Settings; the returned EcInfoOd is the object that
                // was serialized, so later changes to it do not reach the stored XML.
                slave.SimulatorData.Settings.Profile = settingsProfile;

                return profile;
            }
            catch (Exception exception)
            {
                LogManager.GlobalLogger.LogWarn(string.Format(EcText.Instance.GenerateOfflineOdFailedDescription, slave.Address, exception.Message));
            }
            // Reached only after a caught exception.
            return null;
        }

        /// <summary>
        /// Updates default object dictionary of the slave simulator profile with the online master object dictionary
        /// </summary>
        public void GenerateOnlineOd()
        {
            // Without CoE SDO info support, nothing is read and the stored profile is kept.
            if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoeSdoInfo))
            {
                // Create online access to INFO section
                EcSlaveDiagCoe diagCoe = EcSlaveDiagCoe.Create(slave);

                // Trigger CoE diagnosis object read dialog
                if (diagCoe != null && diagCoe.ReadOdEnties(false, false, false) == true)
                {
                    try
                    {
                        // Reached only after ReadOdEnties succeeded; ExportOd then writes the
                        // entries it read as XML into this stream.
                        MemoryStream stream = new MemoryStream();

                        // Export object entries to given stream
                        if (diagCoe.ExportOd(stream, true) == true)
                        {
                            // Rewind the stream
                            stream.Position = 0;
                            XmlDocument settingsProfile = new XmlDocument();
                            settingsProfile.Load(stream);

                            // If ExportOd returns false, the stored profile is left unchanged and
                            // nothing is logged; only exceptions are logged, as warnings.
                            slave.SimulatorData.Settings.Profile = settingsProfile;
                        }
                    }
                    catch (Exception exception)
                    {
                        LogManager.GlobalLogger.LogWarn(string.Format(EcText.Instance.GenerateOnlineOdFailedDescription, slave.Address, exception.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Generates the OD of slave by using last or controller scans
        /// </summary>
        public bool GenerateOnlineCoe()
        {
            // Online reading needs the master at Safeop or above, so a lower state is raised
            // first, while a master already at Safeop or higher is left as it is.
            if (slave.Device.GetMasterState() < EcEtherCatState.ESafeop)
            {
                if (!slave.Device.SetMasterState(EcEtherCatState.ESafeop))
                {
                    LogManager.GlobalLogger.LogError(EcText.Instance.EcSlaveFailedToStartMaster);
                    slave.Device.Disconnect();
                    return false;
                }
                // Setting the state is followed by a separate check; a failure at either step logs
                // an error, disconnects the device and returns false.
                if (!slave.Device.VerifyMasterState(EcEtherCatState.ESafeop))
                {
                    LogManager.GlobalLogger.LogError(EcText.Instance.EcSlaveFailedToGetMasterInfo);
                    slave.Device.Disconnect();
                    return false;
                }
            }
            // The result is true even if GenerateOnlineOd leaves the profile unchanged, because
            // that method reports no outcome.
            GenerateOnlineOd();
            return true;
        }

        /// <summary>
        /// Generates the EEPROM of slave simulator profile without using last or controller scans
        /// </summary>
        public bool GenerateOfflineEeprom()
        {
            // Builds an image from the slave's ENI description without device access; a null
            // result keeps the previous Eeprom and returns false.
            byte[] eepromData = EcEsiToEeprom.CreateFromSlave(slave.EniSlave);
            if (eepromData != null)
            {
                slave.SimulatorData.Settings.Eeprom = eepromData;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates default EEPROM of the slave simulator profile with the online master EEPROM
        /// </summary>
        public bool GenerateOnlineEeprom()
        {
            // 60000 is passed as the wait time to each read attempt, and firstEepromSize is the
            // shorter length used by the fallback read.
            uint eepromWaitTime = 60000;
            uint firstEepromSize = 0x86;
            // The full read length comes from the slave's configured EEPROM size.
            uint size = slave.SettingsData.Settings.EepromSize;
            byte[] slaveEeprom;
            // A new diagnosis object is created for each read attempt.
            if (EcSlaveDiagEeprom.Create(slave).ReadCompleteEeprom(0, size, out slaveEeprom, eepromWaitTime))
            {
                slave.SimulatorData.Settings.Eeprom = slaveEeprom;
                return true;
            }
            else if (slave.Device.GetMasterUnit().GetErrorCode() == 0x9811000A && EcSlaveDiagEeprom.Create(slave).ReadCompleteEeprom(0, firstEepromSize, out slaveEeprom, eepromWaitTime))
            {
                // The fallback runs only when the master unit's error code equals 0x9811000A after
                // the full read failed; its shorter image is kept and logged at error level, yet
                // the method returns true.
                slave.SimulatorData.Settings.Eeprom = slaveEeprom;
                LogManager.GlobalLogger.LogError(string.Format(EcText.Instance.ReadCompleteEepromFailed, slave.Address, firstEepromSize));
                return true;
            }
            // Both reads failed, or the error code did not allow a fallback: the device's last
            // error text and code are logged, and the stored EEPROM stays unchanged.
            LogManager.GlobalLogger.LogError(string.Format(EcText.Instance.GenerateOnlineEepromFailedDescription, slave.Address, slave.Device.LastErrorText, slave.Device.LastErrorCode));
            return false;
        }

        /// <summary>
        /// Updates default ESC register data of the slave simulator profile with the online ESC register data
        /// </summary>
        public bool GenerateOnlineRegister()
        {
            // The full read passes 0xFFF from offset 0; on the same 0x9811000A error code a second
            // read passes only 0x400.
            UInt32 fpReadOffset = 0x400;
            UInt32 fpReadSize = 0xFFF;
            byte[] registerData;
            if (EcSlaveDiagEscReg.Create(slave).ReadEscRegister(0, fpReadSize, out registerData))
            {
                slave.SimulatorData.Settings.EscRegData = registerData;
                return true;
            }
            else if (slave.Device.GetMasterUnit().GetErrorCode() == 0x9811000A && EcSlaveDiagEscReg.Create(slave).ReadEscRegister(0, fpReadOffset, out registerData))
            {
                // The shortened image is stored and reported at error level, and true is returned
                // as for a full read.
                slave.SimulatorData.Settings.EscRegData = registerData;
                LogManager.GlobalLogger.LogError(string.Format(EcText.Instance.ReadEscRegisterFailed, slave.Address, fpReadOffset));
                return true;
            }
            // Neither read succeeded, so the register image keeps its previous content.
            LogManager.GlobalLogger.LogError(string.Format(EcText.Instance.GenerateOnlineRegisterFailedDescription, slave.Address, slave.Device.LastErrorText, slave.Device.LastErrorCode));
            return false;
        }

        /// <summary>
        /// Converts the given EEPROM array data into a generic entry list
        /// </summary>
        /// <param name="data">EEPROM access data</param>
        /// <returns>Returns a list of entries.</returns>
        public List<EcSlaveDiagEeprom.Entry> ConvertEeprom(byte[] data)
        {
            // Create entry list of EEPROM diagnosis
            return EcSlaveDiagEeprom.Create(slave).CreateEepromEntries(data);
        }

        /// <summary>
        /// Converts the given ESC register array data into a generic entry list
        /// </summary>
        /// <param name="data">ESC register data</param>
        /// <returns>Returns a list of entries.</returns>
        public List<EcSlaveDiagEscReg.Entry> ConvertEscReg(byte[] data)
        {
            // Create complete entry list of register diagnosis (even if sub entries already exist) 
            UInt16 dlRegOffset = 0xFFF;
            // Passes the same 0xFFF value that GenerateOnlineRegister uses for its full read.
            return EcSlaveDiagEscReg.Create(slave).CreateEscEntries(data, 0, dlRegOffset, true);
        }

        /// <summary>
        /// Turns an object dictionary into the slave's CoE entry list in three steps: EcInfoOd to
        /// an ESI dictionary through newly created engine objects, ESI to an ENI dictionary for
        /// this slave's ENI description, then ENI to CoE entries.
        /// </summary>
        public List<EcEniSlaveCoe.CoeOdEntry> ConvertOd(EcInfoOd profile)
        {           
            EcEsiOdCreator creator = new EcEsiOdCreator(new EcEsiConfigSlave(new EcEsiConfigDevice(new EcEsiEngineApp())));
            EcEsiOd esiObjectDictionary = creator.CreateOd(new EcEsiEngineApp(), profile);
            EcEniCoeOdCreator eniOdCreator = new EcEniCoeOdCreator(slave.EniSlave);
            EcEniCoeOd eniObjectDictionary = eniOdCreator.ConvertsEsiOdToEniOd(esiObjectDictionary);
            return slave.EniSlave.CoeData.ConvertEniOdToCoeOdEntries(eniObjectDictionary);
        }

        /// <summary>
        /// Updates one default value in the stored profile. It deserializes
        /// slave.SimulatorData.Settings.Profile, finds the object whose key equals index, writes
        /// the converted bytes, then serializes and stores the whole profile again. A null subIndex
        /// targets the object itself; otherwise the object's data type decides where the bytes go.
        /// If no object has that index, the profile is written back unchanged and returned.
        /// </summary>
        public EcInfoOd WriteCoeEntryValue(EcEniSlaveCoe.CoeOdSubEntry coeEntry, UInt32 index, UInt32? subIndex, Object valueToWrite, string type)
        {
            try
            {
                MemoryStream stream = new MemoryStream();

                // A missing or unreadable stored profile makes DeserializeProfile return null; the
                // loop below then throws, and the catch logs it and returns null.
                EcInfoOd objectProfile = DeserializeProfile(slave.SimulatorData.Settings.Profile);
                foreach (KeyValuePair<uint, EcInfoOdObject> objTyp in objectProfile.Objects)
                {   
                    if (objTyp.Key == index)
                    {
                        if (subIndex == null)
                        {
                            if (objTyp.Value.Info == null)
                                objTyp.Value.Info = new EcInfoOdObjectInfo();

                            // Returns before serializing, so the stored profile is not rewritten
                            // in this case.
                            if (objTyp.Value.Info.SubItems != null && objTyp.Value.Info.SubItems.Count>0)
                            {
                                // Objects with sub items are left unchanged
                                return objectProfile;
                            }

                            // An unsupported type name makes ConvertTypeToBytes return null, so
                            // the whole call returns null and leaves the stored profile untouched.
                            byte[] valueToWriteAsBytes = ConvertTypeToBytes(valueToWrite, type);
                            if (valueToWriteAsBytes != null)
                            {
                                objTyp.Value.Info.DefaultData = valueToWriteAsBytes;
                                break;
                            }
                            return null;
                        }
                        // else: sub object is set
                        else
                        {
                            // The value is converted before the data type is looked up, so an
                            // unsupported type fails here in the same way as for a whole object.
                            byte[] valueToWriteAsBytes = ConvertTypeToBytes(valueToWrite, type);

                            if (valueToWriteAsBytes != null)
                            {
                                bool foundValue = false;
                                //get object for subIndex element.
                                foreach (EcInfoOdDataType dataTyp in objectProfile.DataTypes.Entries)
                                {
                                    //check if type is the correct one which should be written
                                    if (dataTyp.Name == objTyp.Value.TypeName)
                                    {
                                        // The data type is found by matching its name with the
                                        // object's TypeName; a simple type stores the bytes on the
                                        // object itself even though a sub index was given.
                                        if (dataTyp is EcInfoOdDataTypeSimple)
                                        {
                                            if (objTyp.Value.Info == null)
                                                objTyp.Value.Info = new EcInfoOdObjectInfo();

                                            objTyp.Value.Info.DefaultData = valueToWriteAsBytes;
                                            break;
                                        }
                                        else
                                        {
                                            // A type that is neither simple nor complex makes the
                                            // call return null.
                                            EcInfoOdDataTypeComplex cdata = dataTyp as EcInfoOdDataTypeComplex;
                                            if (cdata != null)
                                            {
                                                // A complex type with exactly two sub items, whose
                                                // second type name ends with
                                                // EcText.Instance.Constant1, is handled as an array:
                                                // the sub index is used directly as a position in
                                                // the object's sub item list, so sub index 3 writes
                                                // SubItems[3].
                                                if (cdata.SubItems.Count == 2)
                                                {
                                                    //in this case data we want to write is a simple value array
                                                    if (cdata.SubItems.ElementAt(1).Value.TypeName.EndsWith(EcText.Instance.Constant1))
                                                    {
                                                        objTyp.Value.Info.SubItems[ (int)subIndex].Info.DefaultData = valueToWriteAsBytes;
                                                        break;
                                                    }
                                                }
                                                // Otherwise the sub index is matched against the
                                                // type's sub item keys, and the matching position is
                                                // reused in the object's list. This relies on both
                                                // lists having the same order: for keys 0, 1 and 3
                                                // and sub index 3 the counter reaches 2, so
                                                // SubItems[2] is written.
                                                int counter = 0;
                                                foreach (var subItem in cdata.SubItems)
                                                {
                                                    if (subItem.Key == subIndex)
                                                    {                                                        
                                                        objTyp.Value.Info.SubItems[counter].Info.DefaultData = valueToWriteAsBytes;
                                                        foundValue = true;
                                                        break;
                                                    }
                                                    ++counter;
                                                }
                                                    

                                                if (foundValue)
                                                    break;

                                            }
                                            else
                                                return null;
                                        }
                                    }
                                }
                                // Leaves the object loop once the indexed object has been handled,
                                // whether or not a matching data type or sub item was found; an
                                // unmatched sub index still leads to the profile being stored
                                // unchanged.
                                break;
                            }
                            else
                                return null;
                        }
                    }                    
                }

                // Same XML round trip as in GenerateOfflineOd: serialize with the engine's indent
                // settings, rewind, reload and store.
                XmlWriterSettings settings = new XmlWriterSettings();
                if (EcEniEngineDefaults.IndentXmlFiles)
                {
                    settings.Indent = true;
                    settings.IndentChars = EcEniEngineDefaults.IndentCharsForXmlFiles;
                }
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartDocument();
                    objectProfile.SerializeXml(writer);
                    writer.WriteEndDocument();
                }
                stream.Position = 0;

                XmlDocument settingsProfile = new XmlDocument();
                settingsProfile.Load(stream);

                slave.SimulatorData.Settings.Profile = settingsProfile;

                // Returns the edited dictionary object, which is not linked to the stored
                // XmlDocument.
                return objectProfile;
            }
            catch (Exception exception)
            {
                // Failures are logged with the offline OD generation text.
                LogManager.GlobalLogger.LogWarn(string.Format(EcText.Instance.GenerateOfflineOdFailedDescription, slave.Address, exception.Message));
                
            }
            return null;
        }

        /// <summary>
        /// Converts a value in its datatype to a byte array.
        /// </summary>
        private byte[] ConvertTypeToBytes(Object value, String valueType)
        {
            // Picks the encoding by comparing the type name with EcText text resources; STRING and
            // OCTET_STRING are matched by prefix and the others by equality. Numbers go through
            // Convert, so a value out of range for the target type throws OverflowException
            // instead of being cut, and the caller's catch handles it.
            if (valueType == EcText.Instance.BOOL ||
                valueType == EcText.Instance.Bit1)
            {
                // A true value gives 0x01 and a false value gives 0x00.
                if (Convert.ToBoolean(value))
                {
                    return BitConverter.GetBytes(true);
                }
                return BitConverter.GetBytes(false);
            }            
            if (valueType.StartsWith(EcText.Instance.STRING))
            {
                // The string is encoded as UTF-8 with no terminator or padding; a value that is
                // not a string makes the cast throw.
                return Encoding.UTF8.GetBytes((string)value);                
            }
            else if (valueType == EcText.Instance.USINT ||
                     valueType == EcText.Instance.BIT2 ||
                     valueType == EcText.Instance.BIT3)
            {
                // USINT and both bit types are stored as one whole byte.
                return new byte[] { Convert.ToByte(value) };
            }
            else if (valueType == EcText.Instance.UINT)
            {
                // BitConverter uses the machine's byte order, little-endian on common platforms,
                // so a UINT of 0x1234 becomes {0x34, 0x12}.
                return BitConverter.GetBytes(Convert.ToUInt16(value));
            }
            else if (
                     valueType == EcText.Instance.UDINT ||
                     valueType == EcText.Instance.UINT32)
            {
                return BitConverter.GetBytes(Convert.ToUInt32(value));
            }
            else if (valueType == EcText.Instance.SINT)
            {
                // The signed value is cast to its byte pattern, so -1 becomes 0xFF.
                return new byte[] { (byte)Convert.ToSByte(value) };
            }
            else if (valueType == EcText.Instance.INT)            
            {
                return BitConverter.GetBytes(Convert.ToInt16(value));
            }
            else if (valueType == EcText.Instance.DINT)
            {
                return BitConverter.GetBytes(Convert.ToInt32(value));
            }
            else if (valueType == EcText.Instance.LINT)
            {
                return BitConverter.GetBytes(Convert.ToInt64(value));
            }
            else if (valueType == EcText.Instance.ULINT ||
                     valueType == EcText.Instance.UINT64)
            {
                return BitConverter.GetBytes(Convert.ToUInt64(value));
            }
            else if (valueType.StartsWith(EcText.Instance.OCTET_STRING) && value is byte[])
            {
                // A byte array is returned as is, so the profile then holds the caller's own
                // array.
                return ((byte[])value);
            }
            else if (valueType.StartsWith(EcText.Instance.OCTET_STRING) && value is string)
            {
                // String input is parsed by EcTypeConverter.ConvertStringToByteArray instead of
                // being encoded as text.
                return EcTypeConverter.ConvertStringToByteArray((string)value);
            }
            else if (valueType == EcText.Instance.REAL32)
            {
                // Both REAL types are written as 4-byte floats.
                return BitConverter.GetBytes(Convert.ToSingle(value));
            }
            else if (valueType == EcText.Instance.REAL)
            {
                return BitConverter.GetBytes(Convert.ToSingle(value));
            }
            else
            {
                // Unknown type names are logged and give null, which WriteCoeEntryValue turns into
                // a null result.
                LogManager.GlobalLogger.LogError(EcText.Instance.WriteCoeEntryNotSupportedType);
                return null;
            }
        }

        /// <summary>
        /// Writes the value of the given ESC register
        /// </summary>
        /// <param name="escRegEntry">ESC register</param>
        /// <param name="newValue">New value</param>
        public bool WriteEscReg(EcSlaveDiagEscReg.Entry escRegEntry, object newValue)
        {
            //Convert value to write into a byte array
            byte[] escConvertedValue = Master.EncodeTextValue(slave.SimulatorData.Settings.EscRegData, escRegEntry.ByteOffset - escRegEntry.GetOwner().Offset, 0, escRegEntry.BitLength, escRegEntry.Type, newValue.ToString());
            // EncodeTextValue gets the whole register image, the entry's offset relative to its
            // owner, bit offset 0 and the entry's bit length; a null result leaves the image
            // untouched and returns false.
            if (escConvertedValue != null)
            {
                //update value in local slave data structure
                Array.Copy(escConvertedValue, 0, slave.SimulatorData.Settings.EscRegData, escRegEntry.ByteOffset, escConvertedValue.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the value of the given EEPROM entry
        /// </summary>
        /// <param name="eepromEntry">EEPROM entry</param>
        /// <param name="newValue">New value</param>
        public bool WriteEeprom(EcSlaveDiagEeprom.Entry eepromEntry, object newValue)
        {
            //Convert value to write into a byte array
            byte[] escConvertedValue = Master.EncodeTextValue(slave.SimulatorData.Settings.Eeprom, eepromEntry.Offset * 2, 0, eepromEntry.Length, eepromEntry.Type, newValue.ToString());
            // The entry's Offset is doubled to get a byte position, so an entry at Offset 4 is
            // encoded and copied at byte 8.
            if (escConvertedValue != null)
            {
                //update value in local slave data structure
                Array.Copy(escConvertedValue, 0, slave.SimulatorData.Settings.Eeprom, eepromEntry.Offset * 2, escConvertedValue.Length);

                //update checksum
                UInt16 checkSum = UpdateEpromChecksum();
                // After each write, the checksum over bytes 0 to 13 is recomputed and encoded as a
                // 16-bit value at byte 14; only those two bytes are copied back.
                escConvertedValue = Master.EncodeTextValue(slave.SimulatorData.Settings.Eeprom, 14, 0, 16, EcText.Instance.UINT16, checkSum.ToString());
                Array.Copy(escConvertedValue, 0, slave.SimulatorData.Settings.Eeprom, 14, 2);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only computes the checksum, and WriteEeprom stores it. It reads the first 14 bytes of
        /// the image as 8 bytes, a UInt16 and a UInt32, writes them in the same order into a new
        /// stream and returns the CRC-8 of that 14-byte buffer. An image shorter than 14 bytes
        /// makes the reads throw EndOfStreamException.
        /// </summary>
        private UInt16 UpdateEpromChecksum()
        {
            byte[] data;
            UInt16 category;
            UInt32 length;
            using (BinaryReader reader = new BinaryReader(new MemoryStream(slave.SimulatorData.Settings.Eeprom)))
            {
                data = reader.ReadBytes(8);
                category = reader.ReadUInt16();
                // BinaryReader and BinaryWriter both use little-endian order, so the 14 bytes are
                // reproduced unchanged.
                length = reader.ReadUInt32();
            }
            // Create checksum array
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
            {
                // Write general array
                writer.Write(EnforceLength(data, 8));

                // Write specific array
                writer.Write(category);
                writer.Write(length);

                // The byte-sized CRC is widened to UInt16 for the caller.
                return CalcCrc8(((MemoryStream)writer.BaseStream).ToArray());
            }
        }

        /// <summary>
        /// Enforces the length of the given array with empty entry
        /// </summary>
        /// <param name="bytes">Array to enforce</param>
        /// <param name="length">Enforced length</param>
        /// <param name="defaultValue">Value that should be used to fill array</param>
        /// <returns>Returns the enforced array.</returns>
        private static byte[] EnforceLength(byte[] bytes, int length, byte defaultValue = 0)
        {
            // Create empty array
            if (bytes == null || bytes.Length == 0)
                return new byte[length];

            // Equal length, return same
            if (bytes.Length == length)
                return bytes;

            // Sized missing length with given default
            byte[] result = new byte[length];
            // Fills with defaultValue first so that positions beyond the source keep it; for
            // example {1,2,3} at length 5 gives {1,2,3,0,0}, and a longer source is cut to the
            // requested length.
            for (int i = 0; i < result.Length; i++)
                result[i] = defaultValue;

            Array.Copy(bytes, result, Math.Min(bytes.Length, length));
            return result;
        }
        /// <summary>
        /// CRC-8 with polynomial 0x07 (x^8+x^2+x+1), start value 0xFF, most significant bit first
        /// and no final XOR; an empty array returns 0xFF.
        /// </summary>
        private static byte CalcCrc8(byte[] data)
        {
            byte crc = 0xff;

            for (int cnt = 0; cnt < data.Length; cnt++)
            {
                // Each byte is folded into the register and then shifted out bit by bit, with an
                // XOR by 0x07 after a shift whenever the top bit was set; a register of 0x80
                // becomes 0x07 after one step, while 0x40 becomes 0x80.
                crc ^= data[cnt];
                for (int dummy = 0; dummy < 8; dummy++)
                {
                    if ((crc & 0x80) > 0)
                        crc = (byte)((crc << 1) ^ 0x07);
                    else
                        crc <<= 1;
                }
            }

            return crc;
        }

        /// <summary>
        /// Writes the value of the given ESC register sub entry
        /// </summary>
        /// <param name="escRegSubEntry">ESC register sub entry</param>
        /// <param name="newValue">New value</param>
        public bool WriteEscReg(EcSlaveDiagEscReg.SubEntry escRegSubEntry, object newValue)
        {
            //Convert value to write into a byte array
            EcSlaveDiagEscReg.Entry parentEntry = escRegSubEntry.GetOwner();
            // A sub entry is encoded inside its parent entry, using the parent's offset relative
            // to its owner plus the sub entry's bit offset and bit length; the result is copied
            // back starting at the parent's ByteOffset.
            byte[] escConvertedValue = Master.EncodeTextValue(slave.SimulatorData.Settings.EscRegData, parentEntry.ByteOffset - parentEntry.GetOwner().Offset, escRegSubEntry.BitOffset, escRegSubEntry.BitLength, escRegSubEntry.Type, newValue.ToString());
            if (escConvertedValue != null)
            {
                //update value in local slave data structure
                Array.Copy(escConvertedValue, 0, slave.SimulatorData.Settings.EscRegData, parentEntry.ByteOffset, escConvertedValue.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the internal settings
        /// </summary>
        /// <param name="settings">Container with new settings</param>
        public bool Write(SlaveSimulatorSettings settings, bool skipUpdateDependencies = false)
        {
            // Replaces the whole settings object by reference, so the caller's container becomes
            // this instance's settings.
            Settings = settings;

            // Queues the simulator tab notification on the device before related slaves are
            // updated; the method then always returns true.
            slave.Device.Notifier.Add(NotificationCode.EOnSimulatorTabChanged);
            // Update and notify related slaves
            slave.UpdateSlaveDependencies(skipUpdateDependencies);

            // Successfully finished
            return true;
        }

        /// <summary>
        /// Reads the node selected by EcText.Instance.DeviceProfile as ESI content in the default
        /// language; a null document or a failed read gives null.
        /// </summary>
        public EcInfoOd DeserializeProfile(XmlDocument settingsProfile)
        {
            // Assert argument
            if (InternalError.AssertArgument(settingsProfile != null, EcText.Instance.InternalErrorNullOrEmptyArgument))
                return null;
            EcSerializationInfo si = new EcSerializationInfo()
            {
                FileType = EcSerializationInfo.EFileType.EEsi,
                LanguageTag = EcText.Instance.LangKeyDefault
            };
            //create an instance of EcInfoOd
            EcInfoOd objectProfile = new EcInfoOd();


            if (objectProfile.DeserializeXml(si, settingsProfile.CreateNavigator().SelectSingleNode(EcText.Instance.DeviceProfile)))
                return objectProfile;
            return null;
        }

        #endregion

    }
    
}
