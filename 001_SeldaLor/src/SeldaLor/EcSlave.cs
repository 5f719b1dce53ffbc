using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcResources;
using System;

namespace SeldaLor
{
    public class EcSlave : EcTreeDevice
    {
        #region Fields

        private static Dictionary<uint, string> g_ecErrorCodesDictionary;
        private EcEniEngine.EcEniSlave m_eniSlave;
        private EcDevice m_device;
        private EcCustomPropertyList m_customProperties;
        private bool m_RootSlave;
        private List<EFeature> m_eniSupportedFeatures;
        private EcSlaveCfgDc m_dcData;
        private EcSlaveCfgMdp m_mdpData;
        private EcSlaveCfgCoe m_coeData;
        private EcSlaveCfgEoe m_eoeData;
        private EcSlaveCfgSoe m_soeData;
        private EcSlaveCfgAoe m_aoeData;
        private EcSlaveCfgSettings m_settingsData;
        private EcSlaveCfgMotion m_motionData;
        private EcSlaveCfgSimulator m_simulatorData;
        private EcSlaveCfgPdo m_pdosData;
        private EcSlaveCfgVariables m_variablesData;
        private EcGatewayList m_gateways;
        private List<SlavePort> m_ports;
        private bool m_isLineCrossed;
        private bool m_portAIsNotConnected;
        private RedConnectionInfo m_redConnection;
        private EcEniEngine.EcEniFile m_eniFile;

        #endregion Fields

        #region Properties

        public EcEniEngine.EcEniSlave EniSlave { get { return m_eniSlave; } private set { m_eniSlave = value; } }

        public EcDevice Device { get { return m_device; } set { m_device = value; } }

        public EcCustomPropertyList CustomProperties { get { return m_customProperties; } protected set {m_customProperties = value;}} 

        public bool LinkedCopyLinkSlave
        {
            get
            {
                // These look up the slave in the process image on each read and return false or 0
                // when it is not found there.
                EcEniSlave eniSlave = Device.ProcessImage.GetSlave(this);
                return eniSlave == null ? false : eniSlave.LinkedCopyLinkSlave;
            }
        }

        public bool IsSubDevice
        {
            get
            {
                EcEniSlave eniSlave = Device.ProcessImage.GetSlave(this);
                return eniSlave == null ? false : eniSlave.IsSubDevice;
            }
        }

        public bool IsMainSubDevice
        {
            get
            {
                EcEniSlave eniSlave = Device.ProcessImage.GetSlave(this);
                return eniSlave == null ? false : eniSlave.IsMainSubDevice;
            }
        }

        public uint MainSubDevice
        {
            get
            {
                EcEniSlave eniSlave = Device.ProcessImage.GetSlave(this);
                return eniSlave == null ? 0 : eniSlave.MainSubDevice;
            }
        }

        public bool IsRootSlave { get { return m_RootSlave; } set { m_RootSlave = value; } }

        private List<EFeature> EniSupportedFeatures { get { return m_eniSupportedFeatures; } set { m_eniSupportedFeatures = value; } }

        public EcSlaveCfgDc DcData { get { return m_dcData; } private set { m_dcData = value; } }

        internal EcSlaveCfgMdp GetMdpConfig()
        {
            return m_mdpData;
        }

        private void SetMdpConfig(EcSlaveCfgMdp mdpData)
        {
            m_mdpData = mdpData;
        }

        [Obsolete("Please use 'Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp' instead.")]
        public EcSlaveCfgMdp MdpData
        {
            get { return GetMdpConfig(); }
        }
        
        public EcSlaveCfgCoe CoeData { get { return m_coeData; } private set { m_coeData = value; } }

        public EcSlaveCfgEoe EoeData { get { return m_eoeData; } private set { m_eoeData = value; } }

        public EcSlaveCfgSoe SoeData { get { return m_soeData; } private set { m_soeData = value; } }

        public EcSlaveCfgAoe AoeData { get { return m_aoeData; } private set { m_aoeData = value; } }

        public EcSlaveCfgSettings SettingsData { get { return m_settingsData; } private set { m_settingsData = value; } }

        public EcSlaveCfgMotion MotionData { get { return m_motionData; } private set { m_motionData = value; } }

        public EcSlaveCfgSimulator SimulatorData { get { return m_simulatorData; } private set { m_simulatorData = value; } }

        public EcSlaveCfgPdo PdosData { get { return m_pdosData; } private set { m_pdosData = value; } }

        public EcSlaveCfgVariables VariablesData { get { return m_variablesData; } private set { m_variablesData = value; } }

        public EcGatewayList Gateways { get { return m_gateways; } private set { m_gateways = value; } }

        public EcGateway Gateway
        {
            // The first gateway, in the order Init added them, or null when none.
            get { return Gateways.Gateways.Count > 0 ? Gateways.Gateways[0] : null; }
        }

        /// <summary>
        /// Returns the Name including the Fixed Station Address for display in the tree.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Invisible slaves show only the name, others show the name plus the address in
                // brackets.
                return SettingsData.Settings.Invisible ?
                    string.Format("{0}", Name) : string.Format("{0} ({1})", Name, Address);
            }
        }

        public string Name
        {
            get { return EniSlave.Name; }
            set { if (EniSlave.Name != value) SetName(value); }
        }

        public string Description
        {
            get { return EniSlave.Description; }
        }

        public string Type
        {
            get { return EniSlave.Type; }
        }

        public uint Address
        {
            get { return EniSlave.Address; }
            set { if (EniSlave.Address != value) SetAddress(value); }
        }

        public string PortPhysics
        {
            get { return EniSlave.PortPhysics; }
            set
            {
                // Changing port physics rebuilds the port list from the ENI slave after its
                // dependencies are updated.
                if (EniSlave.PortPhysics != value)
                {
                    EniSlave.ParsePortPhysics(value);
                    UpdateSlaveDependencies(false);
                    Ports.Clear();
                    foreach (EcEniEngine.EcEniSlave.SlavePort port in EniSlave.Ports)
                    {
                        Ports.Add(new SlavePort() { Index = port.Index, IsOutput = port.IsOutput, Name = (SlavePort.PortName)port.Name, Type = (SlavePort.PortType)port.Type });
                    }
                }
            }
        }

        public uint VendorId
        {
            get { return EniSlave.VendorId; }
        }

        public string VendorName
        {
            get { return EniSlave.VendorName; }
        }
        public string EsiFileName
        {
            get { return EniSlave.EsiFileName; }
        }

        public uint ProductCode
        {
            get { return EniSlave.ProductCode; }
        }

        public uint RevisionNo
        {
            get { return EniSlave.RevisionNo; }
        }

        public ushort IdentificationValueRegister
        {
            get { return EniSlave.IdentificationValueRegister; }
        }

        /// <summary>
        /// True, if the current slave is an imported safety slave.
        /// </summary>
        public bool IsImportedSafetySlave
        {
            get { return EniSlave.IsImportedSafetySlave; }
        }

        public bool IsSci
        {
            get { return EniSlave.IsSci; }
        }

        public bool HasEbusOutputPorts
        {
            get { return Ports.Any(port => port.IsOutput && port.Type == SlavePort.PortType.EEbus); }
        }

        public List<SlavePort> Ports { get { return m_ports; } private set { m_ports = value; } }

        /// <summary>
        /// Checks if the slave is disabled
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return Device.DisabledSlaves.Any(disabledSlave => disabledSlave == this);
            }
        }

        /// <summary>
        /// MBT redundancy explorer property: Information if the line of the slave is crossed.
        /// </summary>
        public bool IsLineCrossed { get { return m_isLineCrossed; } set { m_isLineCrossed = value; } }
        
        /// <summary>
        /// WMB explorer property: Information if PortA of the MBT-\BMTS is not connected.
        /// This information is only valid for MBT-\BMTS!
        /// </summary>
        public bool PortAIsNotConnected { get { return m_portAIsNotConnected; } set { m_portAIsNotConnected = value; } }
        
        /// <summary>
        /// MBT redundancy explorer property: If set, the slave has a ethernet redundancy connection to another slave.
        /// </summary>
        public RedConnectionInfo RedConnection { get { return m_redConnection; } set { m_redConnection = value; } }

        /// <summary>
        /// Checks if the slave is disconnected.
        /// </summary>
        public bool IsDisconnected
        {
            get
            {
                return Device.UnconnectedSlaves.Any(unconnectedSlave => unconnectedSlave == this);
            }
        }

        internal EcEniFile GetEniFile()
        {
            return m_eniFile;
        }

        internal void SetEniFile(EcEniFile eniFile)
        {
            m_eniFile = eniFile;
        }

        #endregion Properties

        #region Transition (Enums, Classes)

        public enum EFeature
        {
            ECoeOnlineOd,
            EAoeOnline,
            EBootstrapOnline,
            EFoeOnline,
            ECoeSdoInfoOnlineSupported,
            ECoeSdoInfoOnlineNotSupported,
            EDcOnline,
        }

        #endregion Transition (Enums, Classes)

        #region Static methods for constructing slaves

        public static EcSlave CreateSlave(EcDevice device, uint vendorId, uint productCode, uint revisionNo)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
                return null;

            return new EcSlave(device, vendorId, productCode, revisionNo, null);
        }

        public static EcSlave CreateSlave(EcDevice device, uint vendorId, uint productCode, uint revisionNo, int? deviceId)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
                return null;

            return new EcSlave(device, vendorId, productCode, revisionNo, deviceId);
        }

        public static EcSlave CreateSlave(EcDevice device, EcEniEngine.EcEniSlave eniSlave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
                return null;

            // A null ENI slave creates a slave with vendor 0, which makes CreateEniSlave bind to
            // the device's root slave.
            return eniSlave == null ? new EcSlave(device, 0, 0, 0, null) : new EcSlave(device, eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo, null);
        }

        protected EcSlave(EcDevice device, uint vendorId, uint productCode, uint revisionNo, int? deviceId)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
                return;

            CustomProperties = new EcCustomPropertyList();

            Device = device;
            // The id is taken from the device when the slave is created; deserializing or copying
            // may replace it.
            UniqueId = device.NextUniqueId;
            EniSupportedFeatures = new List<EFeature>();
            Ports = new List<SlavePort>();
            Gateways = new EcGatewayList();

            EcAppInstance appInstance = device.Configuration.AppInstance; 
            // Each slave owns a private ENI file whose errors are hidden, and takes its language
            // from the application's ENI file.
            SetEniFile(new EcEniFile(appInstance, null) { LanguageTag = appInstance.EniFile.LanguageTag, HideErrors = true });

            CreateEniSlave(vendorId, productCode, revisionNo, deviceId);
        }

        #endregion Static methods for constructing slaves

        public override string ToString()
        {
            return Type + " (" + Address + ")";
        }

        public override string ToTreeName()
        {
            return "Slave " + Address.ToString();
        }

        #region Serialization

        public override object Serialize()
        {
            List<EcConfiguration.KeyValue<string, string>> customProperties = new List<EcConfiguration.KeyValue<string, string>>();
            CustomProperties.SerializeToXml(customProperties);
            ConfigSlave config = new ConfigSlave()
            {
                UniqueId = this.UniqueId,
                Name = this.Name,
                Type = this.Type,
                Address = this.Address,
                VendorId = this.VendorId,
                ProductCode = this.ProductCode,
                RevisionNo = this.RevisionNo,
                Settings = this.SettingsData.Settings,
                SlaveMotionSettings = this.MotionData.Settings,
                SimulatorSettings = this.SimulatorData.Settings,
                DcSettings = this.DcData.Settings,
                Variables = this.VariablesData.ConfigVariables,
                AliasVariables = this.VariablesData.ConfigAliasList,
                CoeSettings = this.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoeSdoInfo) ? this.CoeData.Settings : null,
                EoeSettings = this.IsSupportedByEniSlave(EcEniSlave.EFeature.EEoe) ? this.EoeData.Settings : null,
                AoeSettings = this.IsSupportedByEniSlave(EcEniSlave.EFeature.EAoe) ? this.AoeData.Settings : null,
                AoeInitCmds = this.IsSupportedByEniSlave(EcEniSlave.EFeature.EAoe) ? this.AoeData.InitCmds : null,
                SoeInitCmds = this.IsSupportedByEniSlave(EcEniSlave.EFeature.ESoe) ? this.SoeData.InitCmds : null,
                CoeInitCmds = this.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoeSdoInfo) ? this.CoeData.InitCmds : null,
                Pdos = this.PdosData.Pdos,
                PortPhysics = this.PortPhysics,
                CustomProperties = customProperties,
                EsiCache = EniSlave.GetEsiDataAsBytes(),
            };
            if (Gateways.Gateways.Count > 0)
                config.GatewayData = Gateways.SerializeData();
            return config;
        }

        public override void Deserialize(object data)
        {
            ConfigSlave config = data as ConfigSlave;
            if (config == null)
                return;

            UniqueId = config.UniqueId;
            CustomProperties.DeserializeXml(config.CustomProperties);
            // The ESI data cached in the saved config is tried first; only if it cannot be rebuilt
            // is the slave recreated from vendor, product and revision.
            EniSlave = EcEniSlave.CreateSlaveFromEsiDataAsBytes(GetEniFile().Device, config.EsiCache, true);
            if (EniSlave == null)
            {
                EniSlave = EcEniSlave.CreateSlave(GetEniFile().Device, config.VendorId, config.ProductCode, config.RevisionNo, null, false, null);
                byte[] esiData = EniSlave.GetEsiDataAsBytes();
                EniSlave.SetEsiDataAsBytes(esiData);
            }
            EniSlave.Device.AddSlave(EniSlave, false);
            CreateEniSlave(EniSlave);

            // Take over the cycle time of the device
            if (GetEniFile().Device.CycleTimeUs != Device.SettingsData.CycleTimeUs)
            {
                GetEniFile().Device.SettingsData2.Settings.CycleTimeUs = Device.SettingsData.Settings.CycleTimeUs;
                GetEniFile().Device.SettingsData2.Settings.CycleFrequency = Device.SettingsData.Settings.CycleFrequency;
                GetEniFile().Device.SettingsData2.Write(GetEniFile().Device.SettingsData2.Settings, false);
                GetEniFile().Device.VerifyUpdateDependencies(false);
            }

            // Name, address and port physics must be restored before the settings and PDOs, since
            // each setter refreshes dependencies that later writes rely on.
            Name = config.Name;
            Address = config.Address;
            PortPhysics = config.PortPhysics;
            SettingsData.Write(config.Settings, false);
            if (config.SlaveMotionSettings != null)
                MotionData.Write(config.SlaveMotionSettings, false);
            if (config.SimulatorSettings != null)
                SimulatorData.Write(config.SimulatorSettings, false);
            // DC settings are written only when the config contains them and the slave
            // supports DC.
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.EDc) && config.DcSettings != null && config.DcSettings.OpMode != null)
                DcData.Write(config.DcSettings, false);

            if (Gateways.Gateways.Count > 0)
            {
                // Convert gateway data of older versions
                if (!string.IsNullOrEmpty(config.GatewayDataUntilV39))
                {
                    EcGateway gateway = Gateways.Gateways[0];
                    EcGatewayList.GatewayConfigDevice gatewayConfig = new EcGatewayList.GatewayConfigDevice();
                    gatewayConfig.Name = gateway.Name;
                    gatewayConfig.Data = config.GatewayDataUntilV39;
                    config.GatewayData = new List<EcGatewayList.GatewayConfigDevice>() { gatewayConfig };
                    config.GatewayDataUntilV39 = null;
                }
                Gateways.DeserializeData(config.GatewayData);
            }

            // PDOs are written before variables, which may refer to them.
            PdosData.WritePdos(config.Pdos, false);
            VariablesData.WriteVariables(config.Variables, false);
            VariablesData.WriteAliasList(config.AliasVariables, false);

            if (IsSupportedByEniSlave(EcEniSlave.EFeature.EEoe) && config.EoeSettings != null)
                EoeData.Write(config.EoeSettings, false);
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.EAoe))
            {
                if (config.AoeSettings != null)
                    AoeData.Write(config.AoeSettings, false);
                if (config.AoeInitCmds != null)
                    AoeData.WriteInitCmds(config.AoeInitCmds, false);
            }
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.ESoe) && config.SoeInitCmds != null)
                SoeData.WriteInitCmds(config.SoeInitCmds, false);
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.ECoeSdoInfo))
            {
                if (config.CoeSettings != null)
                    CoeData.Write(config.CoeSettings, false);
                if (config.CoeInitCmds != null)
                    CoeData.WriteInitCmds(config.CoeInitCmds, false);
            }

            // All writes above skip dependency updates; this single final update applies them
            // together.
            UpdateSlaveDependencies(false);
        }

        [Serializable]
        public class ConfigSlave
        {
            // Slave description
            public uint UniqueId { get; set; }
            public string Name { get; set; }
            public uint Address { get; set; }
            public string Type { get; set; }
            public uint VendorId { get; set; }
            public uint ProductCode { get; set; }
            public uint RevisionNo { get; set; }
            public string PortPhysics { get; set; }

            // Slave settings
            public EcSlaveCfgSettings.SlaveSettings Settings { get; set; }
            public EcSlaveCfgMotion.SlaveMotionSettings SlaveMotionSettings { get; set; }
            public EcSlaveCfgSimulator.SlaveSimulatorSettings SimulatorSettings { get; set; }
            public EcSlaveCfgCoe.CoeSettings CoeSettings { get; set; }
            public EcSlaveCfgEoe.EoeSettings EoeSettings { get; set; }
            public EcSlaveCfgAoe.AoeSettings AoeSettings { get; set; }
            // Slave init commands
            public List<EcSlaveCfgAoe.InitCmd> AoeInitCmds { get; set; }
            public List<EcSlaveCfgCoe.InitCmd> CoeInitCmds { get; set; }
            public List<EcSlaveCfgSoe.InitCmd> SoeInitCmds { get; set; }
            // Slave PDOs
            public List<EcSlaveCfgPdo.Pdo> Pdos { get; set; }
            public List<EcSlaveCfgPdo.SyncUnit> SyncUnits { get; set; }
            // Other things
            public List<EcConfiguration.KeyValue<string, string>> XmlValues { get; set; }
            [XmlElement("GatewayData")]
            public string GatewayDataUntilV39 { get; set; }
            [XmlElement("GatewayData2")]
            public List<EcGatewayList.GatewayConfigDevice> GatewayData { get; set; }
            public EcSlaveCfgDc.DcSettings DcSettings { get; set; }
            public EcSlaveCfgMdp.MdpSettings MdpSettings { get; set; }
            public List<EcSlaveCfgMdp.SlotModule> SlotModulePairs { get; set; }
            public List<EcSlaveCfgVariables.ConfigVariable> Variables { get; set; }
            public List<EcSlaveCfgVariables.ConfigAliasVariable> AliasVariables { get; set; }
            public List<EcConfiguration.KeyValue<string, string>> CustomProperties { get; set; }
            public byte[] EsiCache { get; set; }

            public override string ToString()
            {
                return this.Type + " (" + Address + ")";
            }
        }

        #endregion Serialization

        public class SlavePort
        {
            public enum PortName
            {
                EPortUndef = -1,
                EPortA = 10,
                EPortB = 11,
                EPortC = 12,
                EPortD = 13,
                EPortBackplane = 187,
            };

            public enum PortType
            {
                EUnused = 0,
                EEbus = 1,
                EEthernet = 2,
                EBackplane = 3,
                EHotConnect = 4,
            };

            public PortName Name { get; set; }
            public PortType Type { get; set; }
            public int Index { get; set; }
            public bool IsOutput { get; set; }

            public static EcEniEngine.EcEniSlave.SlavePort.PortName ToEniPort(SlavePort.PortName name)
            {
                if (name == SlavePort.PortName.EPortA)
                    return EcEniEngine.EcEniSlave.SlavePort.PortName.EPortA;
                if (name == SlavePort.PortName.EPortB)
                    return EcEniEngine.EcEniSlave.SlavePort.PortName.EPortB;
                if (name == SlavePort.PortName.EPortC)
                    return EcEniEngine.EcEniSlave.SlavePort.PortName.EPortC;
                if (name == SlavePort.PortName.EPortD)
                    return EcEniEngine.EcEniSlave.SlavePort.PortName.EPortD;
                if (name == SlavePort.PortName.EPortBackplane)
                    return EcEniEngine.EcEniSlave.SlavePort.PortName.EPortBackplane;
                return EcEniEngine.EcEniSlave.SlavePort.PortName.EPortUndef;
            }

            public static string GetPortShortName(PortName name)
            {
                switch (name)
                {
                    case PortName.EPortA:
                        return "A";
                    case PortName.EPortB:
                        return "B";
                    case PortName.EPortC:
                        return "C";
                    case PortName.EPortD:
                        return "D";
                    case SlavePort.PortName.EPortBackplane:
                        return "B1";
                }
                // Error
                return "!";
            }

            public static string GetPortShortNameNumber(PortName name)
            {
                switch (name)
                {
                    case PortName.EPortA:
                        return "1";
                    case PortName.EPortB:
                        return "2";
                    case PortName.EPortC:
                        return "3";
                    case PortName.EPortD:
                        return "4";
                    case SlavePort.PortName.EPortBackplane:
                        return "B1";
                }
                // Error
                return "!";
            }

            public static PortName ParsePortShortName(string name)
            {
                if (EcResources.Logger.InternalError.AssertArgument(name != null, "name"))
                    return PortName.EPortUndef;

                if (name.Equals("A"))
                    return PortName.EPortA;
                if (name.Equals("B"))
                    return PortName.EPortB;
                if (name.Equals("C"))
                    return PortName.EPortC;
                if (name.Equals("D"))
                    return PortName.EPortD;
                if (name.Equals("B1"))
                    return PortName.EPortBackplane;
                // Error
                return SlavePort.PortName.EPortUndef;
            }
        }

        public class RedConnectionInfo
        {
            public EcEniEngine.EcEniSlave.SlavePort.PortName Port { get; set; }
            public uint ParentAddress { get; set; }
            public EcEniEngine.EcEniSlave.SlavePort.PortName ParentPort { get; set; }
        }

        internal static string FormatSlaveName(EcEniEngine.EcEniSlave eniSlave, bool withType)
        {
            if (withType)
            {
                string type = eniSlave.Type;
                if (!eniSlave.IsEsiInfoValid)
                    type = string.Format(AppStrings.ResourceStrings.vk(), eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo);
                return string.Format(AppStrings.ResourceStrings.aAn(), EcEniEngine.EcEniEngineDefaults.DefaultSlaveName, eniSlave.Address, type);
            }
            return string.Format(AppStrings.ResourceStrings.aAO(), EcEniEngine.EcEniEngineDefaults.DefaultSlaveName, eniSlave.Address);
        }

        public void CreateDefaultSlaveName(bool nameOnly = false)
        {
            if (EniSlave.SettingsData.Settings.Invisible)
            {
                if (!nameOnly)
                    SetAddress(Device.FindNextInvisibleStationAddress(), true);
                SetName(string.Format(AppStrings.ResourceStrings.aAm(), EcEniEngine.EcEniEngineDefaults.DefaultSlaveName, EniSlave.Type), true);
            }
            else
            {
                if (!nameOnly)
                    SetAddress(Device.FindNextStationAddress(), true);
                // The export flag from the EMI features group decides whether default names
                // include the type.
                bool exportSlaveNamesWithType = Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gj()].GetAsBoolean(EcEmiProperty.EObject.EValue);
                SetName(FormatSlaveName(EniSlave, exportSlaveNamesWithType), true);
            }
            UpdateSlaveDependencies(false);
        }

        private void SetAddress(uint address, bool skipUpdateDependencies = false)
        {
            // An unchanged address returns early, so no notification or dependency update happens.
            if (EniSlave.Address == address)
                return;
            // Do not use an address twice inside the device
            if (Device.Children.Any(child => child == this) && Device.Slaves.Any(slave => slave.Address == address))
                return;
            UpdateNameInSyncUnitPair(address);
            EniSlave.Address = address;
            Device.Notifier.Add(NotificationCode.EOnUpdateTree, null);
            UpdateSlaveDependencies(skipUpdateDependencies);
        }

        private void SetName(string name, bool skipUpdateDependencies = false)
        {
            if (EniSlave.Name == name)
                return;
            EniSlave.Name = name;
            Device.Notifier.Add(NotificationCode.EOnUpdateTree, null);
            UpdateSlaveDependencies(skipUpdateDependencies);
        }

        public bool HasDefaultSlaveName()
        {
            bool exportSlaveNamesWithType = false;
            // An empty flag value counts as false instead of being parsed.
            if (!string.IsNullOrEmpty(Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gj()].Value))
                exportSlaveNamesWithType = Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gj()].GetAsBoolean(EcEmiProperty.EObject.EValue);
            return HasDefaultSlaveName(EniSlave, exportSlaveNamesWithType);
        }

        public static bool HasDefaultSlaveName(EcEniEngine.EcEniSlave eniSlave, bool exportSlaveNamesWithType)
        {
            if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.vl()))
                return false;
            // Compares with the name that would be generated now, so a slave moved to another
            // address no longer counts as default named.
            return eniSlave.Name.Equals(FormatSlaveName(eniSlave, exportSlaveNamesWithType));
        }

        public void Init()
        {
            Ports.Clear();
            foreach (EcEniEngine.EcEniSlave.SlavePort port in EniSlave.Ports)
            {
                Ports.Add(new SlavePort() { Index = port.Index, IsOutput = port.IsOutput, Name = (SlavePort.PortName)port.Name, Type = (SlavePort.PortType)port.Type });
            }

            // Gateways are rebuilt from scratch; a slave can match several gateway types and each
            // one found is added in this fixed order, so Gateway returns the first match.
            Gateways.Gateways.Clear();
            if (EcGatewayBk1120.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayBk1120(this));
            if (EcGatewayEl6224.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayEl6224(this));
            if (EcGatewayEl66310010.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayEl66310010(this));
            if (EcGatewayEl6731.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayEl6731(this));
            if (EcGatewayEl67310010.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayEl67310010(this));
            if (EcGatewayEl6751.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayEl6751(this));
            if (EcGatewayEl67510010.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayEl67510010(this));
            if (EcGatewayEl6752.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayEl6752(this));
            if (EcGatewayEl67520010.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayEl67520010(this));
            if (EcGatewayMdp.IsSupportedGateway(EniSlave))
                Gateways.Gateways.Add(new EcGatewayMdp(this));

            // The configuration objects are recreated after the gateways, since Create receives
            // this slave and may read its gateways.
            SettingsData = EcSlaveCfgSettings.Create(this);
            MotionData = EcSlaveCfgMotion.Create(this);
            SimulatorData = EcSlaveCfgSimulator.Create(this);
            DcData = EcSlaveCfgDc.Create(this);
            SetMdpConfig(EcSlaveCfgMdp.Create(this));
            CoeData = EcSlaveCfgCoe.Create(this);
            EoeData = EcSlaveCfgEoe.Create(this);
            SoeData = EcSlaveCfgSoe.Create(this);
            AoeData = EcSlaveCfgAoe.Create(this);
            PdosData = EcSlaveCfgPdo.Create(this);
            VariablesData = EcSlaveCfgVariables.Create(this);

            // The root slave skips reading its settings when initialized.
            if (!IsRootSlave)
                OnUpdateDependency();
        }

        public void CreateEniSlave(uint vendorId, uint productCode, uint revisionNo, int? deviceId)
        {
            EcEniEngine.EcEniSlave eniSlave = null;
            // A vendor id of 0 means no real device: the slave is bound to the device's root slave
            // instead of creating a new ENI slave.
            if (vendorId > 0)
            {
                if (Device.AppInstance.EsiFinder != null)
                {
                    string esiFileName = Device.AppInstance.EsiFinder.GetEsiFileName(Device, vendorId, productCode, revisionNo);
                    // An ESI file found by the finder is preferred; otherwise the ENI file creates
                    // the slave itself.
                    if (esiFileName != null)
                        eniSlave = GetEniFile().CreateEsiSlaveFromEsiFile(esiFileName, vendorId, productCode, revisionNo);
                }
                if (eniSlave == null)
                    eniSlave = GetEniFile().CreateEsiSlave(vendorId, productCode, revisionNo, deviceId, false);
                eniSlave.Device.AddSlave(eniSlave, false);
            }
            else
            {
                eniSlave = Device.RootSlave;
            }
            CreateEniSlave(eniSlave);
        }

        public void CreateEniSlave(EcEniEngine.EcEniSlave eniSlave)
        {
            EniSlave = eniSlave;
            if (EniSlave != null)
                UpdateEniSlave();

            // Dependencies are first resolved in minimal mode and then verified again in default
            // mode, with a verification after each uniqueness check.
            GetEniFile().Device.UpdateDependencyMode = EcEniEngine.EcEniDevice.EUpdateDependencyMode.EMinimal;
            GetEniFile().Device.UpdateDependencies();
            GetEniFile().Device.VerifyUpdateDependencies(false);
            GetEniFile().Device.UpdateDependencyMode = EcEniEngine.EcEniDevice.EUpdateDependencyMode.EDefault;
            GetEniFile().Device.VerifyUniquePdoEntries(GetEniFile().Device.Slaves, false);
            GetEniFile().Device.VerifyUpdateDependencies(false);
            GetEniFile().Device.VerifyUniqueVariableNames(GetEniFile().Device.Slaves, false);
            GetEniFile().Device.VerifyUpdateDependencies(false);
        }

        public void UpdateEniSlave(EcEniEngine.EcEniSlave slave)
        {
            // The private ENI file holds one slave tree; the existing slaves under the first one
            // are removed before the replacement is added.
            if (GetEniFile().Device.Slaves.Count > 0)
            {
                GetEniFile().Device.Slaves[0].RemoveSlaves(false);
                GetEniFile().Device.VerifyUpdateDependencies(false);
            }
            GetEniFile().Device.AddSlave(slave, false);
            GetEniFile().Device.UpdateDependencies();
            GetEniFile().Device.VerifyUpdateDependencies(false);
            EniSlave = slave;
            UpdateEniSlave();
        }

        public void UpdateEniSlaveAndChangeDevice(EcEniEngine.EcEniSlave eniSlave)
        {
            byte[] esiData = eniSlave.GetEsiDataAsBytes();
            EcEniEngine.EcEniSlave newEniSlave = EcEniSlave.CreateSlaveFromEsiDataAsBytes(GetEniFile().Device, esiData, true);
            if (newEniSlave == null)
                return;
            UpdateEniSlave(newEniSlave);
        }

        public void UpdateEniSlave()
        {
            Init();
        }

        public void OnUpdateDependency()
        {
            // Gateways are notified both before and after the configuration objects are read, so
            // they can prepare and then react to the new values.
            foreach (EcGateway gateway in Gateways.Gateways)
            {
                gateway.OnUpdateDependency();
            }

            SettingsData.Read();
            MotionData.Read();
            SimulatorData.Read();
            // Protocol data is read only for features the ENI slave supports, matching what
            // Serialize saves.
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.EDc))
                DcData.Read();
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
                GetMdpConfig().Read();
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.ECoeSdoInfo))
                CoeData.Read();
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.EEoe))
                EoeData.Read();
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.ESoe))
                SoeData.Read();
            if (IsSupportedByEniSlave(EcEniSlave.EFeature.EAoe))
                AoeData.Read();
            PdosData.Read();
            VariablesData.Read();

            foreach (EcGateway gw in Gateways.Gateways)
            {
                gw.OnAfterUpdateDependency();
            }
        }
        
        public bool CanReloadEsiData()
        {
            if (IsDisabled)
                return false;

            return EniSlave.CanReloadEsiData();
        }

        public void ReloadEsiData(bool resetModulesCache, bool skipUpdateDependencies = false)
        {
            // An unknown slave is replaced by a freshly created one with the same identity and
            // keeps its unique id; its name is then reset to the default format.
            if (!EniSlave.IsEsiInfoValid)
            {
                // Change unknown slave into a known slave.
                EcSlave known = EcSlave.CreateSlave(Device, VendorId, ProductCode, RevisionNo);
                known.UpdateSlaveDependencies(false);
                EcSlave newSlave = Device.ReplaceSlave(this, known, UniqueId, skipUpdateDependencies);
                if (newSlave == null)
                    return;
                bool exportSlaveNamesWithType = Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gj()].GetAsBoolean(EcEmiProperty.EObject.EValue);
                newSlave.SetName(FormatSlaveName(newSlave.EniSlave, exportSlaveNamesWithType), skipUpdateDependencies);
                return;
            }
            else if (EniSlave.IsEsiInfoValid && IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
            {
                string file1 = Path.GetFileName(EniSlave.EsiFileName);
                // A temporary slave is created only to find which ESI file would be chosen now;
                // when the file name changed, the modules cache is kept.
                string file2 = Path.GetFileName(EcSlave.CreateSlave(Device, VendorId, ProductCode, RevisionNo).EniSlave.EsiFileName);
                if (file1 != null && file2 != null && !file1.Equals(file2))
                    resetModulesCache = false;
            }
            // Reload slave object, update slave settings from new ESI Data
            EniSlave.ReloadEsiData(resetModulesCache);
            // Replacing the slave with itself rebuilds its settings from the reloaded ESI data.
            Device.ReplaceSlave(this, this, UniqueId, skipUpdateDependencies);
        }

        /// <summary>
        /// Imports the given Beckhoff xml description to the current device.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool ImportBeckhoffXmlDescription(string fileName, bool skipUpdateDependencies = false)
        {
            EcEniEngine.Xml.Eni.EcEniImport.EFormat format = EcEniEngine.Xml.Eni.EcEniImport.GetImportFormat(fileName);
            switch (format)
            {
                case EcEniEngine.Xml.Eni.EcEniImport.EFormat.EUnknown:
                    // Wrong file type.
                    return false;
                case EcEniEngine.Xml.Eni.EcEniImport.EFormat.ESlaveDesc:
                    // Create new slave
                    using (EcAppInstance appInstance = new EcAppInstance(null, null))
                    {
                        // The slave description is imported into a throwaway application instance,
                        // and only its first slave is taken over.
                        EcDevice dev = appInstance.Configuration.CreateDevice(Device.Emi.Clone());
                        if (dev == null)
                            return false;
                        EniImport.EniImporter2 importer = new EniImport.EniImporter2(dev);
                        if (!importer.ImportEni2(fileName, EcEniEngine.Xml.Eni.EcEniImport.EFormat.ESlaveDesc, false))
                            return false;
                        if (dev.Slaves.Count < 1)
                            return false;
                        // Save Name and Address before replacing slave
                        string name = Name;
                        uint address = Address;
                        // Replace old slave with new slave.
                        EcSlave newSlave = Device.ReplaceSlave(this, dev.Slaves[0], UniqueId, false);
                        if (newSlave == null)
                            return false;
                        // Restore Name and Address
                        newSlave.Name = name;
                        newSlave.Address = address;
                        return true;
                    }

                case EcEniEngine.Xml.Eni.EcEniImport.EFormat.EInitCmds:
                    // List of init commands.
                    List<EcEniEngine.EcEniSlaveCoe.InitCmd> coeInitCmds = new List<EcEniEngine.EcEniSlaveCoe.InitCmd>();
                    List<EcEniEngine.EcEniSlaveSoe.InitCmd> soeInitCmds = new List<EcEniEngine.EcEniSlaveSoe.InitCmd>();
                    // Load init commands from xml file
                    if (!EcEniEngine.Xml.Eni.EcEniImport.ImportInitCmdsFromBeckhoff(fileName, coeInitCmds, soeInitCmds))
                        return false;
                    // Replace all CoeInitCmds which has the same Index and SubIndex, otherwise only adding them.
                    uint Id = EcEniEngine.EcListHelper.GetMaxItemId(CoeData.InitCmds);

                    // Only unique (Index,SubIndex), because only those do not override each other
                    var unique = coeInitCmds.GroupBy(x => string.Format("{0};{1}", x.Index, x.SubIndex)).Where(g => g.Count() == 1).Select(g => g.First()).ToList();

                    foreach (EcEniEngine.EcEniSlaveCoe.InitCmd initCmd in coeInitCmds)
                    {
                        // commands which dont have a unique (Index,SubIndex) combination, will be always added to the slave
                        if (!unique.Contains(initCmd))
                        {
                            // Adding new CoeInitCmd
                            EcSlaveCfgCoe.InitCmd newInitCmd = EcSlaveCfgCoe.CreateEniInitCmd(initCmd);
                            // Ids continue from the current maximum so added commands never
                            // collide with existing ones.
                            newInitCmd.Id = ++Id; // increasing Id by one, since each CoeInitCmd needs a unique Id.
                            CoeData.AddInitCmd(newInitCmd);
                            continue;
                        }
                        // Try to find cmd by Index, SubIndex, Ccs and Fixed
                        EcSlaveCfgCoe.InitCmd cmd = CoeData.InitCmds.FirstOrDefault(x => x.Index == initCmd.Index && x.SubIndex == initCmd.SubIndex && x.Ccs == initCmd.Ccs && x.Fixed == initCmd.Fixed);
                        // A matching command is overwritten only when it is not fixed; otherwise
                        // the imported one is added only if no command with that index and
                        // subindex exists.
                        if (cmd != null && !cmd.Fixed)
                        {
                            cmd.Data = initCmd.Data;
                            cmd.Comment = initCmd.Comment;
                            CoeData.EditInitCmd(cmd);
                        }
                        else if (!CoeData.InitCmds.Any(x => x.Index == initCmd.Index && x.SubIndex == initCmd.SubIndex))
                            CoeData.AddInitCmd(EcSlaveCfgCoe.CreateEniInitCmd(initCmd));
                    }

                    // Replace all SoeInitCmds which has the same Idn and Chn, otherwise only adding them.
                    foreach (EcEniEngine.EcEniSlaveSoe.InitCmd soeCmd in soeInitCmds)
                    {
                        // Find cmd by Idn, Chn and Fixed
                        EcSlaveCfgSoe.InitCmd cmd = SoeData.InitCmds.FirstOrDefault(x => x.Idn == soeCmd.Idn && x.Chn == soeCmd.Chn && x.Fixed == soeCmd.Fixed);
                        // SoE commands follow the same rule keyed on Idn and Chn, without the
                        // duplicate handling used for CoE.
                        if (cmd != null && !cmd.Fixed)
                        {
                            cmd.Data = soeCmd.Data;
                            cmd.Comment = soeCmd.Comment;
                            SoeData.EditInitCmd(cmd);
                        }
                        else if (!SoeData.InitCmds.Any(x => x.Idn == soeCmd.Idn && x.Chn == soeCmd.Chn))
                            SoeData.AddInitCmd(EcSlaveCfgSoe.CreateEniInitCmd(soeCmd));
                    }
                    return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Returns true when the feature is supported by the slave.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public bool IsSupported(EFeature feature)
        {
            return EniSupportedFeatures.Any(eniFeature => eniFeature == feature);
        }

        /// <summary>
        /// Mark feature as supported.
        /// </summary>
        /// <param name="feature"></param>
        public void SetSupported(EFeature feature)
        {
            EniSupportedFeatures.Add(feature);
        }

        /// <summary>
        /// Returns true when the feature is supported by the underlying slave.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public bool IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature feature)
        {
            if (EniSlave == null)
                return false;
            return EniSlave.IsSupported(feature);
        }

        /// <summary>
        /// Marks the features as supported which the master reports for this slave.
        /// </summary>
        public void UpdateFromMasterOd()
        {
            if (Device.GetMasterUnit() == null)
                return;
            Od0X3000 objects = Device.GetMasterUnit().GetDeviceObject(Address);
            if (objects == null)
                return;
            // Check FoE (File) Support
            if (objects.MbxFoeSupport)
                EniSupportedFeatures.Add(EFeature.EBootstrapOnline);
            // FoE support enables both bootstrap and file access features; repeated calls add
            // duplicate entries, which IsSupported tolerates.
            if (objects.MbxFoeSupport)
                EniSupportedFeatures.Add(EFeature.EFoeOnline);
            if (objects.MbxAoeSupport)
                EniSupportedFeatures.Add(EFeature.EAoeOnline);
            if (objects.MbxCoeSupport)
                EniSupportedFeatures.Add(EFeature.ECoeOnlineOd);
            if (objects.DcSupport)
                EniSupportedFeatures.Add(EFeature.EDcOnline);
        }

        /// <summary>
        /// Returns true if the input port type is Ethernet
        /// </summary>
        public bool IsInputPortTypeEthernet()
        {
            return EniSlave.IsInputPortTypeEthernet();
        }

        /// <summary>
        /// Returns true if the input port type is EBus
        /// </summary>
        public bool IsInputPortTypeEbus()
        {
            return EniSlave.IsInputPortTypeEbus();
        }

        /// <summary>
        /// Returns true if the input port type is HotConnect
        /// </summary>
        public bool IsInputPortTypeFastHotConnect()
        {
            return EniSlave.IsInputPortTypeFastHotConnect();
        }

        public EcEniEngine.EcEniSlave.SlavePort.PortType GetPortPhysics(SlavePort.PortName name)
        {
            SlavePort port = Ports.FirstOrDefault(p => p.Name == name);
            if (port == null)
                return EcEniEngine.EcEniSlave.SlavePort.PortType.EUnused;
            return (EcEniEngine.EcEniSlave.SlavePort.PortType)port.Type;
        }

        private static void UpdateNewFromOld(EcDevice device, EcSlave oldSlave, EcSlave newSlave)
        {
            bool defaultName = false;
            // The old address is reused only when no slave in the device has it; otherwise the
            // name is restored only if it was not a default name.
            if (device.Slaves.All(s => s.Address != oldSlave.Address))
            {
                // address is unique, so restoring it is safe
                newSlave.Address = oldSlave.Address;
            }
            else
            {
                defaultName = oldSlave.HasDefaultSlaveName();
            }
            // restore name only when it is unique
            if (!defaultName && device.Slaves.All(s => !s.Name.Equals(oldSlave.Name)))
            {
                // restoring user defined name
                newSlave.Name = oldSlave.Name;
            }
        }

        /// <summary>
        /// Returns whether it is possible to cut the given child slaves.
        /// </summary>
        /// <param name="slaves"></param>
        /// <returns></returns>
        public bool CanCutSlaves(List<EcSlave> slaves)
        {
            // Slaves that are all disconnected can always be cut, even when disabled or when
            // safety slaves are present.
            if (slaves.All(slave => slave.IsDisconnected))
                return true;
            // If any slaves are disabled, cutting is not possible.
            if (slaves.Any(slave => slave.IsDisabled))
                return false;
            if (Device.ContainsImportedSafetySlaves)
                return false;
            return true;
        }

        /// <summary>
        /// Moves slaves from this slave to another slave.
        /// </summary>
        /// <param name="slaves">slaves to move</param>
        /// <param name="parentPort">parent port</param>
        /// <param name="parentSlave2"></param>
        /// <param name="parentPort2"></param>
        /// <returns></returns>
        public bool CutSlaves(List<EcSlave> slaves, EcSlave.SlavePort.PortName parentPort, EcTreeDevice parentSlave2, EcSlave.SlavePort.PortName parentPort2)
        {
            // Only the first slave's device is checked; the list must be non-empty and all its
            // slaves are assumed to belong to the same device.
            if (Device != slaves[0].Device)
                return false;

            // Take a snapshot of the current tree.
            EcTree old = (EcTree)Device.Tree.Clone();

            EcTree subTree = Device.Tree.DisconnectSlaves(slaves, false, SlavePort.PortName.EPortUndef, EcTree.EntryType.EUnknown);
            if (subTree == null)
            {
                old.SetLastErrCode(Device.Tree.LastOpErrCode);
                Device.Tree = old;
                return false;
            }

            if (!Device.Tree.ConnectSubTree(this, subTree, parentPort, parentSlave2, parentPort2))
            {
                old.SetLastErrCode(Device.Tree.LastOpErrCode);
                Device.Tree = old;
                return false;
            }
            Device.UpdateDependencies(false);
            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.ECut, () => new object[]
            { 
                EcTestScriptManager.ConvertList(slaves.Select(s => s.Address)),
                IsRootSlave ? EcEniEngine.EcEniEngineDefaults.DefaultMasterNameCapital : Address.ToString(),
                SlavePort.GetPortShortName(parentPort), parentSlave2 is EcSlave ? ((EcSlave)parentSlave2).Address.ToString() : "null", SlavePort.GetPortShortName(parentPort2)
            });
            return true;
        }

        /// <summary>
        /// Returns whether it is possible to copy the given child slaves.
        /// </summary>
        /// <param name="slaves"></param>
        /// <returns></returns>
        public bool CanCopySlaves(List<EcSlave> slaves)
        {
            // If disabled slaves are contained, copying is not possible.
            if (slaves.Any(slave => slave.IsDisabled))
                return false;

            if (Device.ContainsImportedSafetySlaves)
                return false;

            return true;
        }

        /// <summary>
        /// Copies slaves from another slave to this slave.
        /// </summary>
        /// <param name="slaves"></param>
        /// <param name="subTree"></param>
        /// <param name="parentPort"></param>
        /// <param name="parentSlave2"></param>
        /// <param name="parentPort2"></param>
        /// <returns></returns>
        public bool CopySlaves(List<EcSlave> slaves, EcTree subTree, EcSlave.SlavePort.PortName parentPort, EcTreeDevice parentSlave2, EcSlave.SlavePort.PortName parentPort2)
        {
            EcTree newSubTree = subTree.Clone() as EcTree;
            if (newSubTree == null)
                return false;

            Device.SetCaching(EcDevice.ECaching.ENoNotifications | EcDevice.ECaching.ENoProcessImageUpdate);

            // Copy sync units
            List<EcDeviceCfgCyclicTasks.SyncUnitPair> newSyncUnitPairs = new List<EcDeviceCfgCyclicTasks.SyncUnitPair>();
            foreach (EcDeviceCfgCyclicTasks.SyncUnitPair pair in Device.CyclicTasksData.SyncUnitPairs)
            {
                EcDeviceCfgCyclicTasks.SyncUnitPair newPair = new EcDeviceCfgCyclicTasks.SyncUnitPair() { SyncUnit = pair.SyncUnit, SlaveAddress = pair.SlaveAddress, SlaveSu = pair.SlaveSu };
                newSyncUnitPairs.Add(newPair);
            }

            List<EcSlave> newSlaves = new List<EcSlave>();
            Dictionary<EcTreeDevice, EcTreeDevice> newSubDeviceMap = new Dictionary<EcTreeDevice, EcTreeDevice>();
            // Maps old tree devices to new ones so copied tree entries can be rewired; the source
            // device maps to this device so entries hanging off the old master land on the new
            // one.
            newSubDeviceMap[slaves[0].Device] = (EcTreeDevice)Device;
            foreach (EcSlave oldSlave in slaves)
            {
                // The copy goes through a serialize and deserialize round trip so the new slave
                // shares no settings objects with the original.
                object data = EcTypeSerializer.Instance.CopySerializedData(oldSlave.Serialize());
                EcSlave newSlave = EcSlave.CreateSlave(Device, null);
                newSlave.Deserialize(data);
                Device.AddSlave(newSlave);
                newSubDeviceMap[oldSlave] = newSlave;
                newSlaves.Add(newSlave);

                // The unique id is replaced after Deserialize, which otherwise takes over the id
                // of the copied slave.
                newSlave.UniqueId = Device.NextUniqueId;
                UpdateNewFromOld(Device, oldSlave, newSlave);
            }

            // Restore sync units
            Device.CyclicTasksData.SyncUnitPairs = newSyncUnitPairs;

            foreach (EcTree.IEntry entry in newSubTree.Entries)
            {
                EcTree.Entry e = newSubTree.GetEntry(entry);
                // Every tree entry endpoint must be in the map; an entry referring to a device
                // outside the copied set throws KeyNotFoundException.
                e.Dst = newSubDeviceMap[entry.Dst];
                e.Src = newSubDeviceMap[entry.Src];
            }

            EcTreeDevice destinationSlaveObject = parentSlave2;
            EcTreeDevice newParentSlave2 = parentSlave2;
            if (parentSlave2 != null)
                newParentSlave2 = newSubDeviceMap[parentSlave2];

            // On failure the slaves already added to the device stay in place; only caching is
            // switched back off.
            if (!Device.Tree.ConnectSubTree(this, newSubTree, parentPort, newParentSlave2, parentPort2))
            {
                // Caching must be switched off on every exit path, otherwise notifications and
                // process image updates stay suppressed.
                Device.SetCaching(EcDevice.ECaching.EOff);
                return false;
            }

            Device.UpdateDependencies(false);
            Device.SetCaching(EcDevice.ECaching.EOff);

            // Groups and copy links are rebuilt only after the tree is connected and caching is
            // off, using the old-to-new map to translate unique ids.
            UpdateNewFromOld(Device, slaves[0].Device, slaves, newSubDeviceMap);

            // Update NC process image
            foreach (EcSlave tempSlave in newSlaves)
            {
                Device.ProcessImage.MarkSlaveDirty(tempSlave);
            }

            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.ECopy, () => new object[]
            {
                EcTestScriptManager.ConvertList(slaves.Select(s => s.Address)),
                IsRootSlave ? EcEniEngine.EcEniEngineDefaults.DefaultMasterNameCapital : Address.ToString(),
                SlavePort.GetPortShortName(parentPort),
                destinationSlaveObject is EcSlave ? ((EcSlave)destinationSlaveObject).Address.ToString() : "null",
                SlavePort.GetPortShortName(parentPort2)
            });
            return true;
        }

        private static void UpdateNewFromOld(EcDevice device, EcDevice oldDev, List<EcSlave> oldSlaves, Dictionary<EcTreeDevice, EcTreeDevice> oldToNew)
        {
            // Groups data
            foreach (EcDeviceCfgGroups.Group group in oldDev.GroupsData.Groups.ToArray())
            {
                // Only groups whose members all lie inside the copied set are duplicated; a group
                // with any member outside the copy is skipped.
                if (group.Members.Count(x => oldSlaves.Any(slave => slave.UniqueId == x)) == group.Members.Count)
                {
                    EcDeviceCfgGroups.Group newGroup = new EcDeviceCfgGroups.Group();
                    newGroup.PinGroup = group.PinGroup;
                    newGroup.PdiInOffset = group.PdiInOffset;
                    newGroup.PdiOutOffset = group.PdiOutOffset;
                    newGroup.HcIdentificationValue = group.HcIdentificationValue;
                    // Only change the name when unique
                    if (device.GroupsData.Groups.All(x => !x.Name.Equals(group.Name)))
                    {
                        newGroup.Name = group.Name;
                    }
                    // Copy order of members
                    uint[] members = group.Members.ToArray();
                    for (int i = 0; i < members.Length; i++)
                    {
                        EcSlave oldSlave = oldSlaves.FirstOrDefault(x => x.UniqueId == members[i]);
                        if (oldSlave != null)
                        {
                            newGroup.Members.Add(((EcSlave)oldToNew[oldSlave]).UniqueId);
                        }
                    }
                    device.GroupsData.Add(newGroup, true, false);
                }
            }

            // Slave to slave data
            // Build list of slaves that are in the copied subtree, ignore the ones that are outside
            foreach (EcSlave oldSlave in oldSlaves)
            {
                foreach (EcDeviceCfgSlaveToSlave.CopyLink oldCpLink in oldSlave.Device.SlaveToSlaveData.CopyLinks.ToArray())
                {
                    // Only links whose source and destination are both inside the copied set are
                    // recreated, so links leading outside the copy are dropped.
                    if (oldCpLink.Src.UniqueId == oldSlave.UniqueId)
                    {
                        // Check if this link is about two slaves inside the copied subtree
                        EcSlave destSlave = oldSlaves.FirstOrDefault(x => x.UniqueId == oldCpLink.Dst.UniqueId);
                        if (destSlave != null)
                        {
                            EcDeviceCfgSlaveToSlave.CopyLink newCpLink = new EcDeviceCfgSlaveToSlave.CopyLink()
                            {
                                Src = new EcDeviceCfgSlaveToSlave.CopyLinkEntry()
                                {
                                    UniqueId = ((EcSlave)oldToNew[oldSlave]).UniqueId,
                                    BitOffset = oldCpLink.Src.BitOffset
                                },
                                Dst = new EcDeviceCfgSlaveToSlave.CopyLinkEntry()
                                {
                                    UniqueId = ((EcSlave)oldToNew[destSlave]).UniqueId,
                                    BitOffset = oldCpLink.Dst.BitOffset
                                },
                                BitSize = oldCpLink.BitSize,
                                IsReadOnly = oldCpLink.IsReadOnly,
                                InCycle = oldCpLink.InCycle
                            };
                            device.SlaveToSlaveData.CopyLinks.Add(newCpLink);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the nested children with all sublevels from the eni device.
        /// </summary>
        public static IEnumerable<EcSlave> CollectChildren(EcDevice device, EcEniEngine.EcEniSlave eniSlave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
                return null;
            if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, "eniSlave"))
                return null;

            List<EcEniEngine.EcEniSlave> children = new List<EcEniEngine.EcEniSlave>();
            eniSlave.CollectChildren(children);
            return CollectChildren(device, children);
        }

        /// <summary>
        /// Returns the EcEniSlave which the given slave uses in the NC process image.
        /// </summary>
        /// <returns></returns>
        public EcEniEngine.EcEniSlave GetPiSlave()
        {
            return Device.ProcessImage.GetSlave(this);
        }

        /// <summary>
        /// Returns the parent slave which the given slave uses in the process image.
        /// </summary>
        /// <returns></returns>
        public EcSlave GetParentSlave()
        {
            EcEniEngine.EcEniSlave piSlave = Device.ProcessImage.GetSlave(this);
            if (piSlave == null || piSlave.Parent == null)
                return null;
            return Device.ProcessImage.GetSlave(piSlave.Parent);
        }

        /// <summary>
        /// Moves the current slave to the given device or slave.
        /// </summary>
        /// <param name="newParentSlave"></param>
        /// <param name="newParentPort"></param>
        /// <returns></returns>
        public bool ChangeParentSlave(EcTreeDevice newParentSlave, SlavePort.PortName newParentPort)
        {
            EcSlave slave = newParentSlave as EcSlave;
            if (slave == null && newParentSlave is EcDevice)
                slave = ((EcDevice)newParentSlave).GetRootSlave();
            if (slave == null)
                return false;

            // The port of the new parent must not be in use already
            if (Device.Tree.Entries.FirstOrDefault(x => slave.IsRootSlave ? x.Type == EcTree.EntryType.EMaster : (x.Dst == slave && x.TypeDataAsUint == EcTree.PortNameToPort(newParentPort))) != null)
                return false;

            List<EcSlave> children = new List<EcSlave>() { this };
            // The E-Bus chain below this slave moves with it so that it is not left detached.
            List<EcSlave> ebusChildren = GetEbusSlaves();
            if (ebusChildren.Count > 0)
                children.AddRange(ebusChildren);

            if(!slave.CanCutSlaves(children))
                return false;

            return slave.CutSlaves(children, newParentPort, null, SlavePort.PortName.EPortUndef);
        }

        /// <summary>
        /// Returns the connected slave on the port.
        /// If there is not EtherCAT conncetion, the next slave on the other side of the E-Bus will be returned.
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        public EcSlave GetConnectedSlave(SlavePort.PortName portName)
        {
            EcEniSlave eniSlave = Device.ProcessImage.GetSlave(this);
            if (eniSlave == null)
                return null;
            // Ports are matched by the integer value of their name, since the two port enums share
            // the same numbers.
            EcEniSlave.SlavePort port = eniSlave.Ports.FirstOrDefault(p => (int)p.Name == (int)portName);
            if(port == null || port.ConnectedSlave == null)
                return null;
            return Device.ProcessImage.GetSlave(port.ConnectedSlave);
        }

        /// <summary>
        /// It returns true, if the given slave can be appended as a subitem.
        /// </summary>        
        public bool CanAppendSlave(EcSlave slave, SlavePort.PortName port = SlavePort.PortName.EPortUndef)
        {
            if (!CanAppendSlaves())
                return false;
            // With EPortUndef any compatible port is enough; otherwise the named port must be
            // among them.
            List<SlavePort.PortName> compatiblePorts = Device.GetCompatiblePorts(slave, this, false).ToList();
            // Any possible port is okay.
            if (port == SlavePort.PortName.EPortUndef)
                return compatiblePorts.Count > 0;

            return compatiblePorts.Any(p => p == port);
        }

        /// <summary>
        /// It returns true, if items can be appended as a subitem.
        /// </summary>  
        public bool CanAppendSlaves()
        {
            if (IsDisabled)
                return false;
            // Backplane output ports do not count as places to append.
            return Ports.Any(p => p.IsOutput && p.Type != SlavePort.PortType.EBackplane);
        }

        /// <summary>
        /// Appends the given slave as a subitem.        
        /// This function will automatically find the first compatible port of the slave, if parentPort = Undef.
        /// </summary>        
        public bool AppendSlave(EcSlave slave, SlavePort.PortName port = SlavePort.PortName.EPortUndef, bool skipUpdateDependencies = false)
        {
            return AppendSlaves(new List<EcSlave>() { slave }, port, skipUpdateDependencies);
        }

        /// <summary>
        /// Appends the given slaves as a subitem.        
        /// This function will automatically find the first compatible port of the slave, if parentPort = Undef.
        /// </summary>
        public bool AppendSlaves(List<EcSlave> slaves, SlavePort.PortName port = SlavePort.PortName.EPortUndef, bool skipUpdateDependencies = false)
        {
            return AppendSlaves(slaves, port, null, skipUpdateDependencies);
        }

        public bool AppendSlaves(List<EcSlave> slaves, SlavePort.PortName port, EcDevice.ProjectTemplate projectTemplate, bool skipUpdateDependencies = false)
        {
            if (EcResources.Logger.InternalError.AssertListArgument(slaves, "slaves"))
                return false;

            return EcSlave.AppendSlavesToDevice(Device, this, slaves, port, projectTemplate, skipUpdateDependencies);
        }

        internal static bool AppendSlavesToDevice(EcDevice device, EcTreeDevice parentSlave, List<EcSlave> slaves, SlavePort.PortName port, EcDevice.ProjectTemplate projectTemplate, bool skipUpdateDependencies = false)
        {
            // The slaves are added first; the subtree is built from the returned list, which may
            // contain new slave objects.
            List<EcSlave> newSlaves = device.AddSlaves(slaves);
            if (newSlaves == null)
                return false;

            var tree = EcTree.BuildSubTreeOfSingleSlaves(newSlaves);
            if (tree == null)
                return false;
            if(!device.Tree.AutoConnectSubTree(parentSlave, tree, port, null, SlavePort.PortName.EPortUndef))
                return false;

            if (!skipUpdateDependencies)
            {
                device.UpdateDependencies(false);
            }

            if (projectTemplate != null)
                device.ProjectTemplateScan(projectTemplate, newSlaves.Select(slave => slave.UniqueId).ToList());

            return true;
        }

        private static IEnumerable<EcSlave> CollectChildren(EcDevice device, IEnumerable<EcEniEngine.EcEniSlave> children)
        {
            if (children == null)
                return null;

            List<EcSlave> childrenStack = new List<EcSlave>();
            foreach (EcEniEngine.EcEniSlave child in children)
            {
                // Children are matched by address, so those without a matching slave in the device
                // are skipped.
                var find = device.Slaves.FirstOrDefault(slave => slave.EniSlave.Address == child.Address);
                if (find != null)
                    childrenStack.Add(find);
            }
            return childrenStack;
        }

        /// <summary>
        /// Moves the current slave + child slaves before or behind dst.
        /// </summary>
        /// <param name="dst"></param>
        /// <param name="insert"></param>
        /// <returns></returns>
        public bool MoveSlave(EcSlave dst, bool insert, bool skipUpdateDependencies = false)
        {
            // Cut until a compatible parent is found.
            EcSlave newParentSlave = CutUntilCompatibleOwnChild();
            if (newParentSlave == null)
                return false;
            if (insert)
            {
                if (!dst.EniSlave.InsertSlaveBefore(newParentSlave.EniSlave, false))
                    return false;
            }
            else
            {
                if (!dst.EniSlave.AppendSlave(newParentSlave.EniSlave, EcEniEngine.EcEniSlave.SlavePort.PortName.EPortUndef, false))
                    return false;
            }
            Device.Notifier.Add(NotificationCode.EOnMoveSlave, new List<EcSlave>() { this, dst });

            if (!skipUpdateDependencies)
            {
                Device.UpdateDependencies(false);
            }

            return true;
        }

        /// <summary>
        /// Cuts off the slave and then all other slaves (children) until the old parent 
        /// slave has a different port compared to the cut off slave.
        /// </summary>
        /// <returns></returns>
        public EcSlave CutUntilCompatibleOwnChild()
        {
            EcEniSlave eniSlave = EniSlave.CutUntilCompatibleOwnChild();
            // Returns null when the ENI slave cut returns nothing that belongs to this device.
            return Device.Slaves.FirstOrDefault(slave => slave.EniSlave == eniSlave);
        }

        public bool ExportSci(string filename)
        {
            return EniSlave.ExportSci(filename);
        }

        public bool IsHotConnectChangable()
        {
            EcEniEngine.EcEniSlave eniSlave = Device.ProcessImage.GetSlave(this);
            if (eniSlave == null)
                return false;
            return EcEniEngine.EcEniDeviceGroups.IsHotConnectChangable(eniSlave);
        }

        public int EnumerateChildren()
        {
            return EniSlave.EnumerateChildren();
        }

        #region EtherCAT fail safe over ethernet - Slave Commands

        /// <summary>
        /// Convert an AL status code from a failing mailbox of an EtherCAT slave
        /// </summary>
        /// <param name="alStatusCode">AL status code from failing mailbox</param>
        /// <returns>String with the error description. In case an unknown code is given »Undefined« is returned.</returns>
        public static string ConvertAlStatusCodeToString(uint alStatusCode)
        {
            string errorDescription;
            if (g_ecErrorCodesDictionary == null)
            {
                Dictionary<uint, string> errorCodes = new Dictionary<uint, string>();
                // A missing resource returns null without caching, so every later call retries the
                // lookup and callers must handle a null result.
                Stream stream = EcResources.EcResourcesHelper.GetEmbeddedResourceStream(AppStrings.ResourceStrings.iA(), AppStrings.ResourceStrings.aAP());
                if (stream == null)
                    return null;
                try
                {
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        reader.MoveToContent();
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Duplicate error codes keep the first name read, and entries with
                                // an empty or missing ErrorName are dropped; the static cache is
                                // filled once and never reloaded, so a partly read resource stays
                                // partial for the process lifetime.
                                uint ecErrorCode = (uint)EcEniEngine.EcTypeConverter.ConvertNum(reader.GetAttribute("ErrorCode"), false);
                                string ecErrorName = reader.GetAttribute("ErrorName");

                                if (!string.IsNullOrEmpty(ecErrorName) && !errorCodes.ContainsKey(ecErrorCode))
                                {
                                    errorCodes[ecErrorCode] = ecErrorName.Trim();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                
                g_ecErrorCodesDictionary = errorCodes;
            }

            // The fallback shows the code as at least four hex digits, for example 0x11 becomes
            // "Undefined (AlStatusCode: 0x0011)".
            errorDescription = string.Format("Undefined (AlStatusCode: 0x{0:X4})", alStatusCode);
            if (g_ecErrorCodesDictionary != null && g_ecErrorCodesDictionary.ContainsKey(alStatusCode))
                errorDescription = g_ecErrorCodesDictionary[alStatusCode];
            return errorDescription;
        }

        /// <summary>
        /// Writes a file with the specified name from the master to the slave.
        /// </summary>
        /// <param name="fileName">The filename of the file to write.</param>
        /// <param name="data">Contains the binary data.</param>
        /// <param name="password">Master Password.</param>
        /// <param name="timeout">Timeout in ms. Mailbox timeout.</param>
        /// <returns>Returns true, when file was written successfully.</returns>
        public bool FoeDownload(string fileName, byte[] data, uint password, uint timeout)
        {
            return Device.GetMasterUnit().WriteFileToSlave(Address, fileName, data, password, timeout);
        }

        /// <summary>
        /// Downloads a file from the master to the slave.
        /// </summary>
        /// <param name="fileNameMaster">Filename on the master machine.</param>
        /// <param name="fileNameSlave">Filename on the slave.</param>
        /// <param name="password">Master Password.</param>
        /// <param name="timeout">Timeout in ms. Mailbox timeout.</param>
        /// <returns>Returns true, when file was written successfully.</returns>
        public bool FoeDownload(string fileNameMaster, string fileNameSlave, uint password, uint timeout)
        {
            // These overloads narrow the address to ushort, so addresses above 65535 are
            // truncated.
            return Device.GetMasterUnit().FlashFileToSlave((ushort)Address, fileNameMaster, fileNameSlave, password, timeout);
        }

        /// <summary>
        /// Downloads a file to a list of slaves.
        /// </summary>
        /// <param name="fileNameMaster">Filename on the master machine.</param>
        /// <param name="fileNameSlave">Filename on the slave.</param>
        /// <param name="password">Master Password.</param>
        /// <param name="timeout">Timeout in ms. Mailbox timeout.</param>
        /// <returns></returns>
        public bool FoeDownloadReq(string fileNameMaster, string fileNameSlave, uint password, uint timeout)
        {
            List<uint> addressList = new List<uint> { Address };
            return Device.GetMasterUnit().FlashFilesToSlaves(addressList, fileNameMaster, fileNameSlave, password, timeout);
        }

        /// <summary>
        /// Downloads a file to a list of slaves.
        /// </summary>
        /// <param name="addressList">Address list of all addresses the file will be downloaded at.</param>
        /// <param name="fileNameMaster">Filename on the master machine.</param>
        /// <param name="fileNameSlave">Filename on the slave.</param>
        /// <param name="password">Master Password.</param>
        /// <param name="timeout">Timeout in ms. Mailbox timeout.</param>
        /// <returns></returns>
        public bool FoeDownloadReq(List<uint> addressList, string fileNameMaster, string fileNameSlave, uint password, uint timeout)
        {
            return Device.GetMasterUnit().FlashFilesToSlaves(addressList, fileNameMaster, fileNameSlave, password, timeout);
        }

        /// <summary>
        /// Reads a file from the slave to the master.
        /// </summary>
        /// <param name="fileName">The filename of the file to read.</param>
        /// <param name="data">Contains the binary data.</param>
        /// <param name="password">Master Password.</param>
        /// <param name="timeout">Timeout in ms. Mailbox timeout.</param>
        public bool FoeUpload(string fileName, uint dataLen, uint password, uint timeout, out byte[] data)
        {
            return Device.GetMasterUnit().ReadFileFromSlave(Address, fileName, dataLen, password, timeout, out data);
        }

        /// <summary>
        /// Reads a file from the slave to the master.
        /// </summary>
        /// <param name="fileNameMaster">Filename on the master machine.</param>
        /// <param name="fileNameSlave">Filename on the slave.</param>
        /// <param name="password">Master Password.</param>
        /// <param name="timeout">Timeout in ms. Mailbox timeout.</param>
        public bool FoeUpload(string fileNameMaster, string fileNameSlave, uint size, uint password, uint timeout)
        {
            return Device.GetMasterUnit().SaveFileFromSlave((ushort)Address, fileNameMaster, fileNameSlave, size, password, timeout);
        }

        /// <summary>
        /// Uploads a file from the slave.
        /// </summary>
        /// <param name="fileNameMaster">Filename on the master machine.</param>
        /// <param name="fileNameSlave">Filename on the slave.</param>
        /// <param name="password">Master Password.</param>
        /// <param name="timeout">Timeout in ms. Mailbox timeout.</param>
        public bool FoeUploadReq(string fileNameMaster, string fileNameSlave, uint size, uint password, uint timeout)
        {
            return Device.GetMasterUnit().SaveFileWithProgress((ushort)Address, fileNameMaster, fileNameSlave, size, password, timeout);
        }

        /// <summary>
        /// Returns true if FoE Req is supported. Always true for local masters, true for remote masters with version equal or higher 1.7.1
        /// </summary>
        public bool IsFoeReqSupported()
        {
            // Req methods are fully supported for new master versions
            if (Device.IsLocalMaster())
                return true;
            // Remote masters older than the version in the resource string do not support the
            // request style FoE calls.
            if (Device.IsMasterVersionSmaller(AppStrings.ResourceStrings.aAq(), true))
                return false;
            return true;
        }

        /// <summary>
        /// Gets the slave error information.
        /// </summary>
        /// <param name="slaveErr">Resulting error information.</param>
        /// <returns>true if successful, otherwise false.</returns>
        public bool GetSlaveErrorInfo(out SlaveErr slaveErr)
        {
            slaveErr = null;
            if (Device.GetMasterUnit() != null)
                return Device.GetMasterUnit().GetSlaveError(Address, out slaveErr);
            return false;
        }

        public enum ECableQuality
        {
            /// <summary>
            /// Everything is fine.
            /// </summary>
            EGood = 0,
            /// <summary>
            /// Between warning and error lvl, test setup is disturbed, could be a fault occuring sporadicaly.
            /// </summary>
            EDisturbed = 1,
            /// <summary>
            /// Values above error lvl for cable quality bits !
            /// </summary>
            EBad = 2,
            /// <summary>
            /// The port is not used.
            /// </summary>
            ENotUsed = 3,
            /// <summary>
            /// No diagnosis data for the port.
            /// </summary>
            EUnknown = 4
        }
        
        /// <summary>
        /// Calculates the cable quality based on the fault counters <br/>
        /// Warning values are values between warning lvl and error lvl. <br/>
        /// Error values are values above error lvl. <br/>
        /// </summary>
        /// <returns>Returns the cable quality per port.</returns>
        public ECableQuality[] GetCableQuality(bool portCounters = true, bool procUnitErrors = false)
        {
            // Exactly four entries, one per port A to D; when error info cannot be read every port
            // reports EGood because the array keeps its default value.
            ECableQuality[] q = new ECableQuality[4];

            SlaveErr errInfoData;
            if (!GetSlaveErrorInfo(out errInfoData))
            {
                    return q;
            }

            // Starts at 1 so the per-million division never divides by zero when master info is
            // unavailable or reports zero frames.
            uint numOfCyclicFrames = 1;
            MasterInfo mi;
            if (Device.ReadMasterInfo(out mi) && mi != null && mi.NumOfCyclicFrames > 0)
                numOfCyclicFrames = mi.NumOfCyclicFrames;

            for (int i=0; i<4 ;i++)
            {
                // Lost connections (links lost)
                byte lostLinkCntrRel = portCounters ? errInfoData.LostLinkCntr[i] : (byte)0;

                // frames with wrong CRC (error frames)
                double rxErrCntrRel = portCounters ? ((double)(errInfoData.RxErrCntr[i]) / (double)numOfCyclicFrames) * Math.Pow(10, 6) : 0;
                
                // number of missed link detections (invalid frames)
                double InvalidFrameCntrRel = portCounters ? ((double)(errInfoData.InvalidFrameCntr[i]) / (double)numOfCyclicFrames) * Math.Pow(10, 6) : 0;

                // process data unit frame errors
                double ProcUnitErrCntrRel = procUnitErrors ? ((double)(errInfoData.ProcUnitErrCntr) / (double)numOfCyclicFrames) * Math.Pow(10, 6) : 0;

                // Check Levels
                ECableQuality q_i = ECableQuality.EGood;
                if (lostLinkCntrRel >= EcDefaultSettings.DiagGeneralErrorLvlLostLink) 
                { q_i = ECableQuality.EBad; }
                else if (lostLinkCntrRel >= EcDefaultSettings.DiagGeneralWarningLvlLostLink)
                { q_i = ECableQuality.EDisturbed; }

                // RX Error
                if (rxErrCntrRel >= EcDefaultSettings.DiagGeneralErrLvlRxError) 
                { q_i = ECableQuality.EBad; }
                else if (rxErrCntrRel >= EcDefaultSettings.DiagGeneralWarnLvlRxError)
                { q_i = (ECableQuality.EDisturbed > q_i) ? ECableQuality.EDisturbed : q_i; }

                // Invalid frame counter
                if (InvalidFrameCntrRel >= EcDefaultSettings.DiagGeneralErrLvlInvalidFrame) 
                { q_i = ECableQuality.EBad; }
                else if (InvalidFrameCntrRel >= EcDefaultSettings.DiagGeneralWarnLvlInvalidFrame)
                { q_i = (ECableQuality.EDisturbed > q_i) ? ECableQuality.EDisturbed : q_i; }

                // Process Unit Faults
                if (ProcUnitErrCntrRel >= EcDefaultSettings.DiagGeneralErrLvlProcUnitErr)
                { q_i = ECableQuality.EBad; }
                else if (ProcUnitErrCntrRel >= EcDefaultSettings.DiagGeneralWarnLvlProcUnitErr)
                { q_i = (ECableQuality.EDisturbed > q_i) ? ECableQuality.EDisturbed : q_i; }


                q[i] = q_i;
            }
            return q;
        }

        /// <summary>
        /// Forces the given slave to go in the requested EtherCAT state.
        /// This function returns immediately.
        /// </summary>
        /// <param name="state">Requested EtherCAT state of slave.</param>
        /// <returns>true if successful, otherwise false.</returns>
        public bool SetSlaveStateByAddress(EcEtherCatState state)
        {
            if (Device.GetMasterUnit() != null)
                return Device.GetMasterUnit().SetSlaveState((ushort)Address, state);
            return false;
        }

        /// <summary>
        /// Checks is the slave with the specified address is in configured state.
        /// </summary>
        /// <returns>True if it is or false either on communication error, or on s slave is not in configured state.</returns>
        public bool IsSlaveConfigured()
        {
            if (Device.GetMasterUnit() != null)
                return Device.GetMasterUnit().IsEntryPresent(Address);
            return false;
        }

        /// <summary>
        /// Slave Present control word bit.
        /// </summary>
        /// <returns>True if Slave is present on the bus (0x1A00, bit 0). False, when connection to slave is lost.</returns>
        public bool IsSlavePresent()
        {
            if (Device.GetMasterUnit() != null)
                return Device.GetMasterUnit().IsSlavePresent(Address);
            return false;
        }

        /// <summary>
        /// Gets the EtherCAT state of selected slave from master running on 6224 device, uses cache
        /// </summary>
        /// <returns>EcEtherCatState, EUnknown if slave with the specified address does not exist.</returns>
        public EcEtherCatState GetSlaveStateByAddressFromCache()
        {
            if (Device.GetMasterUnit() == null)
                return EcEtherCatState.EUnknown;
            else
                return Device.GetMasterUnit().GetSlaveCurrentState((ushort)Address);
        }

        /// <summary>
        /// Gets the current EtherCAT state of selected slave by its address. Uses cached informations.
        /// </summary>
        /// <param name="curState">Current EtherCAT state of slave.</param>
        /// <param name="reqState">Requested EtherCAT state of slave.</param>
        /// <returns>true if successful, otherwise false.</returns>
        public bool GetSlaveStateByAddressFromCache(out EcEtherCatState curState, out EcEtherCatState reqState)
        {
            curState = EcEtherCatState.EUnknown;
            reqState = EcEtherCatState.EUnknown;
            if (Device.GetMasterUnit() != null)
                return Device.GetMasterUnit().TryReadSlaveStatesByAddress((ushort)Address, out curState, out reqState);
            return false;
        }

        /// <summary>
        /// Clears the error counters of selected slave on master running on 6224 device.
        /// </summary>
        /// <returns>true if successful, otherwise false.</returns>
        public bool ClearSlaveErrorCounters()
        {
            if (Device.GetMasterUnit() != null)
                return Device.GetMasterUnit().ClearSlaveRegisters((ushort)Address);
            return false;
        }

        /// <summary>
        /// Reads link related information of selected slave.
        /// </summary>
        /// <param name="slaveAddress">Slave physical address.</param>
        /// <param name="slaveBusInfo">Resulting slave bus information.</param>
        /// <returns>true if successful, otherwise false.</returns>
        public bool ReadBusSlaveInfo(uint slaveAddress, out SlaveBusInfo slaveBusInfo)
        {
            slaveBusInfo = null;
            if (Device.GetMasterUnit() != null)
                return Device.GetMasterUnit().TryGetSlaveBusInfo(Address, out slaveBusInfo);
            return false;
        }

        /// <summary>
        /// Reads 0x3000 object set from master running on 6224 device.
        /// </summary>
        /// <returns>0x3000 object set or null on communication failure.</returns>
        public Od0X3000 Read0X3000Object()
        {
            if (Device.GetMasterUnit() != null)
                return Device.GetMasterUnit().GetDeviceObject(Address);
            return null;
        }

        /// <summary>
        /// Checks whether the slave supports SDO information services.
        /// </summary>
        /// <returns>true if the slave supports SDO information services</returns>
        public bool IsSdoInfoSupported()
        {
            // The master unit is not null checked here, unlike the other master calls.
            return Device.GetMasterUnit().HasOdList(Address);
        }

        #endregion EtherCAT fail safe over ethernet - Slave Commands

        #region Private EcSlave methods

        /// <summary>
        /// Updates the slave dependencies.
        /// </summary>
        /// <param name="skipUpdateDependencies"></param>
        /// <returns>true, when the tree was changed.</returns>
        public bool UpdateSlaveDependencies(bool skipUpdateDependencies )
        {
            // Update NC process image
            Device.ProcessImage.MarkSlaveDirty(this);

            // Ensure network topology is valid
            EniSlave.Device.UpdateDependencies();

            // When skipping, the process image and topology are still refreshed; only
            // verification, GUI reads and notification are left out.
            if(skipUpdateDependencies)
                return true;

            // Ensure ENI configuration is valid
            EniSlave.Device.VerifyUpdateDependencies(false);

            // Update GUI fields
            OnUpdateDependency();
            // If the slave is not part of the current device tree anymore, ignore it.
            if (Device.Children.All(child => child != this))
                return false;

            // Update GUI notifications
            Device.Notifier.Notify();
            return true;
        }

        #endregion Private EcSlave methods

        /// <summary>
        /// The pairs are looked up by the current Address before EniSlave.Address is changed, so
        /// this must run before the new address is assigned.
        /// </summary>
        private void UpdateNameInSyncUnitPair(uint address)
        {
            List<EcDeviceCfgCyclicTasks.SyncUnitPair> pairs = Device.CyclicTasksData.SyncUnitPairs.Where(pair => pair.SlaveAddress == Address).ToList();
            if (pairs.Count == 0)
                return;
            // Update name
            foreach (EcDeviceCfgCyclicTasks.SyncUnitPair syncUnitPair in pairs)
            {
                syncUnitPair.SlaveAddress = address;
            }
            // Update PI
            Device.CyclicTasksData.Write(Device.CyclicTasksData.MasterSyncUnits, Device.CyclicTasksData.SyncUnitPairs, true);
        }

        /// <summary>
        /// Returns the power supply that is supplying the current slave. If none is supplying, it will return null.
        /// </summary>
        /// <returns>The power supply EniSlave (SlaveSettings.PowerSupplyUs = true)</returns>
        public EcEniEngine.EcEniSlave GetPowerSupplyOfSlave()
        {
            // Iterate backwards through all slaves (ebus order)
            var reverseSlaves = Device.ProcessImage.GetDevice().SlavesInBusOrder.AsEnumerable().Reverse();

            // Beginning with the current slave, find the first power supply
            bool foundSlave = false;
            foreach (var eniSlave in reverseSlaves)
            {
                // Matching is by address, so the result depends on addresses being unique within
                // the process image device.
                if (eniSlave.Address == this.Address)
                    foundSlave = true;

                if (foundSlave && eniSlave.SettingsData.Settings.PowerSupplyUs)
                    return eniSlave;
            }

            // Not supplied by any slave
            return null;
        }

        /// <summary>
        /// Returns a list of all supplied slaves, starting with the given power supply.
        /// </summary>
        /// <param name="powerSupply">The power supply (EniSlave)</param>
        /// <returns>List of supplied slaves, including powerSupply as start index.</returns>
        public List<EcEniEngine.EcEniSlave> GetAllSuppliedSlaves(EcEniEngine.EcEniSlave powerSupply)
        {
            // Start with the power supply itself
            List<EcEniEngine.EcEniSlave> suppliedSlavesFromPowerSupply = new List<EcEniEngine.EcEniSlave>();

            // Iterate supplied slaves until next power supply ocurrs
            foreach (var eniSlave in Device.ProcessImage.GetDevice().SlavesInBusOrder)
            {
                // The power supply comes first in the result; the run ends at the first slave that
                // is not EtherCATp or is itself a power supply.
                if (eniSlave.Address == powerSupply.Address)
                    suppliedSlavesFromPowerSupply.Add(eniSlave); // power supply
                else if (suppliedSlavesFromPowerSupply.Count >= 1) // check if parent is already found
                {
                    // power supply found if this is EtherCATp (otherwise still supplied) and not the power supply itself
                    if (eniSlave.SettingsData.Settings.EtherCatpSupported && !eniSlave.SettingsData.Settings.PowerSupplyUs)
                        suppliedSlavesFromPowerSupply.Add(eniSlave); // supplied
                    else
                        break; // not supplied
                }
            }

            return suppliedSlavesFromPowerSupply;
        }

        public List<EcSlave> GetEbusSlaves()
        {
            List<EcSlave> children = new List<EcSlave>();

            EcSlave slave = this;
            while (slave != null)
            {
                // The walk follows only the first E-Bus output port of each slave and stops at the
                // first slave with no such port or with nothing connected to it.
                var ebusport = slave.Ports.FirstOrDefault(p => p.IsOutput && p.Type == SlavePort.PortType.EEbus);
                if (ebusport == null)
                    break;
                var childEntry = Device.Tree.Entries.FirstOrDefault(entry => entry.Type == EcTree.EntryType.ESlave && entry.Dst == slave && entry.TypeDataAsUint == EcTree.PortNameToPort(ebusport.Name));
                if (childEntry == null)
                    break;
                slave = childEntry.Src as EcSlave;
                children.Add(slave);
            }
            return children;
        }

        public bool IsPortTypeWithConnector(SlavePort port)
        {
            var eniPort = EniSlave.Ports.FirstOrDefault(p => (int)p.Name == (int)port.Name);
            if (eniPort == null)
                return false;
            return EniSlave.IsPortTypeWithConnector(eniPort);
        }

        public List<SlavePort> GetCompatibleOutputPortsWithConnector(EcSlave slave)
        {
            var list = new List<SlavePort>();
            var compatiblePorts = EniSlave.GetCompatibleOutputPortsWithConnector(slave.EniSlave);
            foreach (var port in compatiblePorts)
            {
                SlavePort ownPort = slave.Ports.FirstOrDefault(p => (int)p.Name == (int)port.Name);
                if (ownPort != null)
                    list.Add(ownPort);
            }
            return list;
        }
    }
}
