using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using App.Engine;
using App.Ethercat.Configuration;
using App.Outline;
using App.SlaveConfiguration;
using EcEniEngine;
using EcResources;
using Topology;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// Represents a slave in the EtherCAT network.
    /// </summary>
    public class EcSlave : EcTreeDevice
    {
        /// <summary>
        /// Global AL Status code table (static cache).
        /// </summary>
        private static Dictionary<uint, string> alStatusCodeTable = null;

        /// <summary>
        /// Eni slave of the slave.
        /// </summary>
        private EcEniSlave eniSlave = null;

        /// <summary>
        /// Reference to the EtherCAT master this slave belongs to.
        /// </summary>
        private EcDevice device = null;

        /// <summary>
        /// Custom properties of the slave.
        /// </summary>
        private ConfigStore customProperties = null;

        /// <summary>
        /// True, if this slave is the root slave
        /// </summary>
        private bool isRootSlave = false;

        /// <summary>
        /// List of features supported by this slave.
        /// </summary>
        private List<EFeature> supportedFeatures = null;

        /// <summary>
        /// The configuration of the distributed clock. May be null.
        /// </summary>
        private EcSlaveCfgDc dcData = null;

        /// <summary>
        /// The configuration of the modular device profile. May be null.
        /// </summary>
        private EcSlaveCfgMdp mdpData = null;

        /// <summary>
        /// The configuration of the CAN over EtherCAT protocol. May be null.
        /// </summary>
        private EcSlaveCfgCoe coeData = null;

        /// <summary>
        /// The configuration of the Ethernet over EtherCAT protocol. May be null.
        /// </summary>
        private EcSlaveCfgEoe eoeData = null;

        /// <summary>
        /// The configuration of the Servo Profile over EtherCAT protocol. May be null.
        /// </summary>
        private EcSlaveCfgSoe soeData = null;

        /// <summary>
        /// The configuration of the ADS over EtherCAT protocol. May be null.
        /// </summary>
        private EcSlaveCfgAoe aoeData = null;

        /// <summary>
        /// The slave settings.
        /// </summary>
        private EcSlaveCfgSettings settingsData = null;

        /// <summary>
        /// The slave's PDOs.
        /// </summary>
        private EcSlaveCfgPdo pdosData = null;

        /// <summary>
        /// The slave's variables.
        /// </summary>
        private EcSlaveCfgVariables variablesData = null;

        /// <summary>
        /// The XML values of the slave.
        /// </summary>
        private XmlSlaveValues xmlValues = null;

        /// <summary>
        /// List of all slave ports.
        /// </summary>
        private List<SlavePort> ports = null;

        /// <summary>
        /// The property field-> <see cref="IsLineCrossed"/>
        /// </summary>
        private bool isLineCrossed = false;

        /// <summary>
        /// Cache holding the ENI data of this slave.
        /// </summary>
        private CoreSession slaveCache = null;

        /// <summary>
        /// Returns the ENI slave of this slave.
        /// </summary>
        internal EcEniSlave GetEniSlave()
        {
            return this.eniSlave;
        }

        /// <summary>
        /// Reference to the EtherCAT master this slave belongs to.
        /// </summary>
        public EcDevice Device
        {
            get { return this.device; }
            set { this.device = value; }
        }

        internal ConfigStore GetCustomProperties()
        {
            return this.customProperties;
        }

        internal void SetCustomProperties(ConfigStore properties)
        {
            this.customProperties = properties;
        }

        /// <summary>
        /// Checks if the slave has linked copy link slave.
        /// </summary>
        /// <returns>True, if a link is set to a copy link slave, otherwise false.</returns>
        public bool LinkedCopyLinkSlave
        {
            get
            {
                EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
                if (eniSlave == null)
                    return false;
                return eniSlave.LinkedCopyLinkSlave;
            }
        }

        /// <summary>
        /// Checks if slave is sub device of the slave.
        /// </summary>
        /// <returns>True, if the slave is a sub device, otherwise false.</returns>
        public bool IsSubDevice
        {
            get
            {
                EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
                if (eniSlave == null)
                    return false;
                return eniSlave.IsSubDevice;
            }
        }

        /// <summary>
        /// Checks if slave is main sub device of the slave.
        /// </summary>
        /// <returns>True, if slave is main sub device, otherwise false.</returns>
        public bool IsMainSubDevice
        {
            get
            {
                EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
                if (eniSlave == null)
                    return false;
                return eniSlave.IsMainSubDevice;
            }
        }

        /// <summary>
        /// Returns the main sub device address if the slave is part of a sub device group.
        /// </summary>
        public uint MainSubDevice
        {
            get
            {
                EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
                if (eniSlave == null)
                    return 0;
                return eniSlave.MainSubDevice;
            }
        }

        /// <summary>
        /// True, if this slave is the root slave
        /// </summary>
        public bool IsRootSlave
        {
            get { return this.isRootSlave; }
            set { this.isRootSlave = value; }
        }

        /// <summary>
        /// The configuration of the distributed clock.
        /// </summary>
        public EcSlaveCfgDc DcData
        {
            get { return this.dcData; }
            private set { this.dcData = value; }
        }

        /// <summary>
        /// The configuration of the modular device profile.
        /// </summary>
        public EcSlaveCfgMdp MdpData
        {
            get { return this.mdpData; }
            private set { this.mdpData = value; }
        }

        /// <summary>
        /// The configuration of the CAN over EtherCAT protocol.
        /// </summary>
        public EcSlaveCfgCoe CoeData
        {
            get { return this.coeData; }
            private set { this.coeData = value; }
        }

        /// <summary>
        /// The configuration of the Ethernet over EtherCAT protocol.
        /// </summary>
        public EcSlaveCfgEoe EoeData
        {
            get { return this.eoeData; }
            private set { this.eoeData = value; }
        }

        /// <summary>
        /// The configuration of the Servo Profile over EtherCAT protocol.
        /// </summary>
        public EcSlaveCfgSoe SoeData
        {
            get { return this.soeData; }
            private set { this.soeData = value; }
        }

        /// <summary>
        /// The configuration of the ADS over EtherCAT protocol.
        /// </summary>
        public EcSlaveCfgAoe AoeData
        {
            get { return this.aoeData; }
            private set { this.aoeData = value; }
        }

        /// <summary>
        /// The slave settings.
        /// </summary>
        public EcSlaveCfgSettings SettingsData
        {
            get { return this.settingsData; }
            private set { this.settingsData = value; }
        }

        /// <summary>
        /// The slave's PDOs.
        /// </summary>
        public EcSlaveCfgPdo PdosData
        {
            get { return this.pdosData; }
            private set { this.pdosData = value; }
        }

        /// <summary>
        /// The slave's variables.
        /// </summary>
        public EcSlaveCfgVariables VariablesData
        {
            get { return this.variablesData; }
            private set { this.variablesData = value; }
        }

        internal XmlSlaveValues GetXmlValues()
        {
            return this.xmlValues;
        }

        /// <summary>
        /// Get the default display name of slave.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.SettingsData.Settings.Invisible)
                    return string.Format(AppStrings.ResourceStrings.ix(), this.Name);
                else
                    return string.Format(AppStrings.ResourceStrings.nc(), this.Name, this.Address);
            }
        }

        /// <summary>
        /// Retrieves/sets the display name of the slave
        /// </summary>
        public string Name
        {
            get
            {
                return this.GetEniSlave().Name;
            }
            set
            {
                if (this.GetEniSlave().Name != value)
                {
                    this.SetSlaveName(value, false);
                }
            }
        }

        /// <summary>
        /// Retrieves the description of the slave.
        /// </summary>
        public string Description
        {
            get
            {
                return this.GetEniSlave().Description;
            }
        }

        /// <summary>
        /// Retrieves the type of the slave.
        /// </summary>
        public string Type
        {
            get
            {
                return this.GetEniSlave().Type;
            }
        }

        /// <summary>
        /// Retrieves/sets the station address.
        /// </summary>
        public uint Address
        {
            get
            {
                return this.GetEniSlave().Address;
            }
            set
            {
                if (this.GetEniSlave().Address != value)
                {
                    this.SetStationAddress(value, false);
                }
            }
        }

        /// <summary>
        /// Retrieves/sets the physics of the slave's ports.
        /// </summary>
        public string PortPhysics
        {
            get { return this.GetEniSlave().PortPhysics; }
            set
            {
                if (this.GetEniSlave().PortPhysics != value)
                {
                    this.GetEniSlave().ParsePortPhysics(value);
                    // Update slave's dependencies
                    this.UpdateSlaveDependencies(false);

                    // Update list of slave ports
                    this.Ports.Clear();
                    foreach (EcEniSlave.SlavePort slavePort in this.GetEniSlave().Ports)
                        this.Ports.Add(new SlavePort()
                        {
                            Index = slavePort.Index,
                            IsOutput = slavePort.IsOutput,
                            Name = (SlavePort.PortName)slavePort.Name,
                            Type = (SlavePort.PortType)slavePort.Type
                        });
                }
            }
        }

        /// <summary>
        /// Retrieves the vendor ID of the slave.
        /// </summary>
        public uint VendorId
        {
            get
            {
                return this.GetEniSlave().VendorId;
            }
        }

        /// <summary>
        /// Retrieves the vendor name of the slave.
        /// </summary>
        public string VendorName
        {
            get
            {
                return this.GetEniSlave().VendorName;
            }
        }

        /// <summary>
        /// Retrieves the file name of the ESI from where this slave is based in.
        /// </summary>
        public string EsiFileName
        {
            get { return this.GetEniSlave().EsiFileName; }
        }

        /// <summary>
        /// Retrieves the product code of the slave.
        /// </summary>
        public uint ProductCode
        {
            get
            {
                return this.GetEniSlave().ProductCode;
            }
        }

        /// <summary>
        /// Retrieves the revision number of the slave.
        /// </summary>
        public uint RevisionNo
        {
            get
            {
                return this.GetEniSlave().RevisionNo;
            }
        }

        /// <summary>
        /// Retrieves the identification value register of the slave.
        /// </summary>
        public ushort IdentificationValueRegister
        {
            get { return this.GetEniSlave().IdentificationValueRegister; }
        }

        /// <summary>
        /// Checks if the slave is an imported safety slave.
        /// </summary>
        /// <returns>True, if the slave is an imported safety slave, otherwise false.</returns>
        public bool IsImportedSafetySlave
        {
            get { return this.GetEniSlave().IsImportedSafetySlave; }
        }

        /// <summary>
        /// Clarifies if the slave has any Ebus port.
        /// </summary>
        /// <returns>True, if the device has at least one Ebus port, otherwise false.</returns>
        public bool HasEbusOutputPorts
        {
            get { return this.Ports.Any(item => item.Type == SlavePort.PortType.EEbus); }
        }

        /// <summary>
        /// List of all slave ports.
        /// </summary>
        public List<SlavePort> Ports
        {
            get { return this.ports; }
            private set { this.ports = value; }
        }

        /// <summary>
        /// Checks if the slave is disabled.
        /// </summary>
        public bool IsDisabled
        {
            get { return this.Device.DisabledSlaves.Any(item => item == this); }
        }

        /// <summary>
        /// Checks if the slave lines are crossed.
        /// </summary>
        public bool IsLineCrossed
        {
            get { return this.isLineCrossed; }
            set { this.isLineCrossed = value; }
        }

        /// <summary>
        /// Checks if the slave is disconnected.
        /// </summary>
        public bool IsDisconnected
        {
            get { return this.Device.UnconnectedSlaves.Any(item => item == this); }
        }

        internal CoreSession GetSlaveCache()
        {
            return this.slaveCache;
        }

        internal void SetSlaveCache(CoreSession cache)
        {
            this.slaveCache = cache;
        }

        #region Constructors

        /// <summary>
        /// Creates a new slave object based on the vendor-, product code and the revision number.
        /// </summary>
        /// <param name="device">Parent device.</param>
        /// <param name="vendorId">Vendor ID.</param>
        /// <param name="productCode">Product code.</param>
        /// <param name="revisionNo">Revision number.</param>
        /// <returns>A new slave object.</returns>
        public static EcSlave CreateSlave(EcDevice device, uint vendorId, uint productCode, uint revisionNo)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.pb()))
                return null;
            return new EcSlave(device, vendorId, productCode, revisionNo);
        }

        /// <summary>
        /// Creates a new slave object for the given ENI slave.
        /// </summary>
        /// <param name="device">Parent device.</param>
        /// <param name="eniSlave">ENI slave.</param>
        /// <returns>A new slave object.</returns>
        internal static EcSlave CreateFromEniSlave(EcDevice device, EcEniSlave eniSlave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.pb())) 
                return null;

            if (eniSlave == null)
                return new EcSlave(device, 0, 0, 0);
            else
                return new EcSlave(device, eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo);
        }

        /// <summary>
        /// Constructs a slave element.
        /// </summary>
        protected EcSlave(EcDevice device, uint vendorId, uint productCode, uint revisionNo)
        {
            // When the assertion fires the constructor returns early and leaves every field null,
            // so any later member access on such an instance fails.
            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.vK()))
                return;

            this.SetCustomProperties(new ConfigStore());
            this.Device = device;
            // Each slave takes the device's next unique id at construction; Deserialize and the
            // copy paths overwrite it afterwards, so a copy never keeps the id of its source.
            this.UniqueId = device.NextUniqueId;
            this.supportedFeatures = new List<EFeature>();

            this.Ports = new List<SlavePort>();

            EngineSession engine = device.Configuration.GetEngine();
            // Every slave owns a private CoreSession as its ENI cache; the ENI slave is created
            // inside this cache, so the cache must be set before CreateEniSlave is called.
            CoreSession cache = new CoreSession(engine, null);
            cache.LanguageTag = engine.GetCore().LanguageTag;
            cache.HideErrors = true;
            this.SetSlaveCache(cache);
            // Must stay last: CreateEniSlave reads Device and the slave cache, both of which are
            // assigned above.
            this.CreateEniSlave(vendorId, productCode, revisionNo);
        }
        #endregion

        #region Overwritten methods of base class

        /// <summary>
        /// See base class.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Type + AppStrings.ResourceStrings.pB() + this.Address + AppStrings.ResourceStrings.Fw();
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <returns></returns>
        public override string ToTreeName()
        {
            return AppStrings.ResourceStrings.Qi() + this.Address.ToString();
        }

        /// <summary>
        /// Convert the relevant data of this instance to a XML serializable data structure.
        /// </summary>
        /// <returns>Data structure to be used to serialize this instance.</returns>
        public override object Serialize()
        {
            // Custom properties are exported as key/value pairs because ConfigSlave has to stay
            // serializable.
            List<EcConfiguration.KeyValue<string, string>> customAttributes = new List<EcConfiguration.KeyValue<string, string>>();
            this.GetCustomProperties().ExportKeyValues(customAttributes);

            return new ConfigSlave()
            {
                UniqueId = this.UniqueId,
                Name = this.Name,
                Type = this.Type,
                Address = this.Address,
                VendorId = this.VendorId,
                ProductCode = this.ProductCode,
                RevisionNo = this.RevisionNo,

                Settings = this.SettingsData.Settings,
                DcSettings2 = this.dcData.Settings2,
                MdpSettings = this.mdpData.Settings,
                SlotModulePairs = this.mdpData.SlotModulePairs,
                Variables = this.variablesData.ConfigVariables,
                AliasVariables = this.variablesData.ConfigAliasList,
                EoeSettings = this.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EEoe) ? this.eoeData.Settings : null,
                AoeSettings = this.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EAoe) ? this.aoeData.Settings : null,
                AoeInitCmds = this.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EAoe) ? this.aoeData.InitCmds : null,
                SoeInitCmds = this.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.ESoe) ? this.soeData.InitCmds : null,
                CoeInitCmds = this.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.ECoe) ? this.coeData.InitCmds : null,
                Pdos = this.pdosData.Pdos,
                SyncUnits = this.pdosData.SyncUnits,

                XmlValues = EcEniEngine.EcEniEngineDefaults.EnableXmlSlaveSupport ? XmlSlaveValues.ToStoredSettings(this.GetXmlValues().GetSettings()) : null,

                PortPhysics = this.PortPhysics,
                CustomProperties = customAttributes,
                EsiCache = this.GetSlaveCache().EsiSlaveCache.GetAsBytes(true)
            };
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="data"></param>
        public override void Deserialize(object data)
        {
            ConfigSlave config = data as ConfigSlave;
            if (config == null)
                return;

            this.UniqueId = config.UniqueId;
            this.GetCustomProperties().LoadFromKeyValues(config.CustomProperties);
            this.GetSlaveCache().EsiSlaveCache.SetAsBytes(config.EsiCache);
            
            // A cache count of zero means the stored ESI cache gave no usable data; the ENI slave
            // is then built from the identity values alone, otherwise it is created from the
            // restored cache.
            if (this.GetSlaveCache().EsiSlaveCache.Get().Count == 0)
            {
                EcEniSlave eniSlave = this.GetSlaveCache().CreateDummySlave(config.VendorId, config.ProductCode, (uint?)config.RevisionNo);
                eniSlave.ParsePortPhysics(config.PortPhysics);
                // A vendor id of zero marks a placeholder slave; it is not added to its ENI
                // document.
                if (eniSlave.VendorId != 0)
                    eniSlave.GetEniDocument().AddSlave(eniSlave, false);
                this.AttachEniSlave(eniSlave);
            }
            else
                this.CreateEniSlave(config.VendorId, config.ProductCode, config.RevisionNo);
            
            // EtherCAT cycle time of master and slaves may be different.
            if (this.GetSlaveCache().GetConfigHandle().GetCycleTimeUs() != Device.SettingsData.CycleTimeUs)
            {
                this.GetSlaveCache().GetConfigHandle().GetMasterSettings().SetCycleTime(Device.SettingsData.Settings.CycleTimeUs);
                this.GetSlaveCache().GetConfigHandle().GetMasterSettings().SetCycleFrequency(Device.SettingsData.Settings.CycleFrequency);
                this.GetSlaveCache().GetConfigHandle().SetMasterSettings(this.GetSlaveCache().GetConfigHandle().GetMasterSettings(), false);
                this.GetSlaveCache().GetConfigHandle().SetDirty(false);
            }

            // Name and Address go through their setters, which skip the write when the value is
            // unchanged and otherwise notify the tree and mark dependencies.
            this.Name = config.Name;
            this.Address = config.Address;
            // Setting PortPhysics rebuilds the Ports list, so it must run before any code below
            // that looks at ports.
            this.PortPhysics = config.PortPhysics;
            this.SettingsData.Write(config.Settings, false);

            if (this.SupportsFeature(EcEniSlave.EFeature.EDc))
            {
                // Older project data carries DcSettings; it is turned into DcSettings2 and the old
                // field is cleared, so the next Serialize writes only the new form.
                if (config.DcSettings != null)
                {
                    // Handle 1 to 2 conversion here and invalidate the old data.
                    config.DcSettings2 = new EcSlaveCfgDc.DcSettings2();
                    config.DcSettings2.OpMode = this.dcData.ConvertOpMode2(config.DcSettings.OpMode);
                    config.DcSettings2.DcActive = config.DcSettings.DcActive;
                    config.DcSettings = null;
                }
                this.dcData.Write2(config.DcSettings2, false);
            }
            
            if (this.SupportsFeature(EcEniSlave.EFeature.EMdp))
            {
                this.mdpData.Settings = config.MdpSettings;
                this.mdpData.UpdateSettings();
                this.mdpData.WriteSlotModulePairs(config.SlotModulePairs, false);
            }
            
            // XML values are restored only when the engine-wide switch is on and the XML values
            // object reports it can accept them; otherwise the stored XML values are ignored.
            if (EcEniEngineDefaults.EnableXmlSlaveSupport)
            {
                if (this.GetXmlValues().IsConfigured())
                    this.GetXmlValues().ApplySettings(XmlSlaveValues.FromStoredSettings(config.XmlValues), false);
            }

            this.pdosData.WritePdos(config.Pdos, false);
            this.pdosData.WriteSyncUnits(config.SyncUnits, false);

            this.variablesData.WriteVariables(config.Variables, false);
            this.variablesData.WriteAliasList(config.AliasVariables, false);

            // Protocol blocks are written only when the slave supports the protocol and the stored
            // data is present; a null block leaves the defaults from Init in place.
            if (this.SupportsFeature(EcEniSlave.EFeature.EEoe) && config.EoeSettings != null)
                this.eoeData.Write(config.EoeSettings, false);

            if (this.SupportsFeature(EcEniSlave.EFeature.EAoe))
            {
                if (config.AoeSettings != null)
                    this.aoeData.Write(config.AoeSettings, false);
                if (config.AoeInitCmds != null)
                    this.aoeData.WriteInitCmds(config.AoeInitCmds, false);
            }

            if (this.SupportsFeature(EcEniSlave.EFeature.ESoe))
            {
                if (config.SoeInitCmds != null)
                    this.soeData.WriteInitCmds(config.SoeInitCmds, false);
            }

            if (this.SupportsFeature(EcEniSlave.EFeature.ECoe))
            {
                if (config.CoeInitCmds != null)
                    this.coeData.WriteInitCmds(config.CoeInitCmds, false);
            }

            // All writes above pass false so each one defers the update; this single call
            // recomputes the dependencies once at the end.
            this.UpdateSlaveDependencies(false);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Builds the default name of a slave.
        /// </summary>
        /// <param name="eniSlave">EcEniSlave object with information about slave</param>
        /// <param name="indivCounter">True if the slave type is part of the default name</param>
        internal static string BuildDefaultName(EcEniSlave eniSlave, bool indivCounter)
        {
            // Without valid ESI information the name is built from vendor id, product code and
            // revision instead of the type, so it stays unique even without a device description.
            if (!eniSlave.IsEsiInfoValid)
                return String.Format(AppStrings.ResourceStrings.vk(), eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo);
            // With the per-type scheme the name holds the address and the type; otherwise it holds
            // only the address.
            if (indivCounter)
                return String.Format(AppStrings.ResourceStrings.vL(), eniSlave.Address, eniSlave.Type);
            return String.Format(AppStrings.ResourceStrings.pa(), eniSlave.Address);
        }


        /// <summary>
        /// Sets a default name and station address for the slave.
        /// </summary>
        public void CreateDefaultSlaveName()
        {
            // Invisible slaves draw addresses from a separate counter and are named from their
            // type.
            if (this.GetEniSlave().SettingsData.Settings.Invisible)
            {
                this.SetStationAddress(Device.NextStationAddressInvisible, true);
                this.SetSlaveName(String.Format(AppStrings.ResourceStrings.vj(), this.GetEniSlave().Type), true);
            }
            else
            {
                this.SetStationAddress(Device.NextStationAddress, true);

                // Get info about whether to be treated with individual name scheme or not
                bool indivCounter = Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gj()].GetAsBoolean(EcEmiProperty.EObject.EValue);

                this.SetSlaveName(BuildDefaultName(this.GetEniSlave(), indivCounter), true);
            }

            // The two setters above skip dependency updates; they are done once here.
            this.UpdateSlaveDependencies(false);
        }

        /// <summary>
        /// Set the station address using the specified argument
        /// </summary>
        /// <param name="stationAddress">station address to set</param>
        /// <param name="skipUpdateDependencies">skip flagging of dependencies</param>
        private void SetStationAddress(uint stationAddress, bool skipUpdateDependencies = false)
        {
            // Writing the same address again is a no-op, so no tree notification and no dependency
            // update happen.
            if (this.GetEniSlave().Address == stationAddress)
                return;

            // If this slave already belongs to the device and another slave uses the address, the
            // change is dropped silently; duplicate station addresses are not allowed within a
            // device.
            if (Device.Children.Any(child => child == this) &&
                Device.Slaves.Any(slave => slave.Address == stationAddress))
            {
                return;
            }

            // Sync unit pairs are keyed by the current address, so they have to be moved before
            // the ENI address changes, or the lookup below finds nothing.
            this.UpdateSyncUnitAddress(stationAddress);
            this.GetEniSlave().Address = stationAddress;

            Device.GetEventNotifier().Notify(NotificationCode.EOnUpdateTree, null);

            this.UpdateSlaveDependencies(skipUpdateDependencies);
        }

        private void SetSlaveName(string name, bool skipUpdateDependencies = false)
        {
            if (this.GetEniSlave().Name == name)
                return;

            this.GetEniSlave().Name = name;

            Device.GetEventNotifier().Notify(NotificationCode.EOnUpdateTree, null);

            this.UpdateSlaveDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Test if the default slave name equals the current slave name.
        /// </summary>
        public bool HasDefaultSlaveName()
        {
            // Get info about whether to be treated with individual name scheme or not
            bool indivCounter = false;

            // An empty feature value is read as false and not parsed, so a missing setting never
            // throws.
            if (!String.IsNullOrEmpty(Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gj()].Value))
                indivCounter = Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gj()].GetAsBoolean(EcEmiProperty.EObject.EValue);

            return MatchesDefaultName(this.GetEniSlave(), indivCounter);
        }

        /// <summary>
        /// Checks whether the name of the specified slave is its default name.
        /// </summary>
        internal static bool MatchesDefaultName(EcEniSlave eniSlave, bool indivCounter)
        {
            if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.vl()))
                return false;
            // Equal only when the name matches the default exactly, address and type included;
            // after an address change the old default name no longer counts as default.
            return eniSlave.Name.Equals(BuildDefaultName(eniSlave, indivCounter));
        }

        /// <summary>
        /// Initializes the slave.
        /// </summary>
        public void Init()
        {
            // Update list of slave ports
            this.Ports.Clear();
            // The public port list is a copy of the ENI ports, rebuilt on every Init; port objects
            // a caller has kept are not updated.
            foreach (EcEniSlave.SlavePort slavePort in this.GetEniSlave().Ports)
                this.Ports.Add(new SlavePort()
                {
                    Index = slavePort.Index,
                    IsOutput = slavePort.IsOutput,
                    Name = (SlavePort.PortName)slavePort.Name,
                    Type = (SlavePort.PortType)slavePort.Type
                });

            // The configuration objects are recreated from the current ENI slave every time, so
            // any edits not written back to the ENI slave are lost.
            this.SettingsData = EcSlaveCfgSettings.Create(this);
            this.dcData = EcSlaveCfgDc.Create(this);
            this.mdpData = EcSlaveCfgMdp.Create(this);
            this.coeData = EcSlaveCfgCoe.Create(this);
            this.eoeData = EcSlaveCfgEoe.Create(this);
            this.soeData = EcSlaveCfgSoe.Create(this);
            this.aoeData = EcSlaveCfgAoe.Create(this);
            this.pdosData = EcSlaveCfgPdo.Create(this);
            this.variablesData = EcSlaveCfgVariables.Create(this);
            if (EcEniEngineDefaults.EnableXmlSlaveSupport)
                this.xmlValues = XmlSlaveValues.Create(this);

            // The root slave skips reading its data back from the ENI slave.
            if (this.IsRootSlave)
                return;
            this.OnUpdateDependency();
        }

        /// <summary>
        /// Creates the ENI slave of this slave based on the given 
        /// vendor-ID, product code and revision number.
        /// </summary>
        /// <param name="vendorId">Vendor-ID.</param>
        /// <param name="productCode">Product code.</param>
        /// <param name="revisionNo">Revision number.</param>
        public void CreateEniSlave(uint vendorId, uint productCode, uint revisionNo)
        {
            EcEniSlave eniSlave = null;
            // A vendor id of zero is taken as "no device description" and the device's default ENI
            // slave is used.
            if (vendorId > 0)
            {
                // A matching ESI file from the project is tried first; only if that yields nothing
                // is the slave built from the identity values in the cache.
                if (Device.GetProjectFile().GetEsiFinder() != null)
                {
                    string eniFilePath = Device.GetProjectFile().GetEsiFinder().GetEsiFileName(Device, vendorId, productCode, revisionNo);
                    if (eniFilePath != null)
                        eniSlave = this.GetSlaveCache().CreateEsiSlaveFromEsiFile(eniFilePath, vendorId, productCode, revisionNo);
                }

                if (eniSlave == null)
                    eniSlave = this.GetSlaveCache().CreateEsiSlave(vendorId, productCode, (uint?)revisionNo);

                eniSlave.GetEniDocument().AddSlave(eniSlave, false);
            }
            else
                eniSlave = Device.GetDefaultEniSlave();

            this.AttachEniSlave(eniSlave);
        }

        /// <summary>
        /// Assign a new ENI slave to this instance.
        /// </summary>
        /// <param name="newEniSlave">The new ENI slave.</param>
        internal void AttachEniSlave(EcEniSlave newEniSlave)
        {
            // The new ENI slave is stored before Init runs through UpdateEniSlave, because Init
            // reads it through GetEniSlave.
            this.eniSlave = newEniSlave;

            if (this.GetEniSlave() != null)
                this.UpdateEniSlave();

            // The cache document is then reset and the attached ENI slaves are loaded back into it
            // in this order.
            this.GetSlaveCache().GetConfigHandle().SetUpdateMode(ConfigHandle.UpdateMode.a);
            this.GetSlaveCache().GetConfigHandle().SetChanged();
            this.GetSlaveCache().GetConfigHandle().SetDirty(false);
            this.GetSlaveCache().GetConfigHandle().SetUpdateMode(ConfigHandle.UpdateMode.A);
            this.GetSlaveCache().GetConfigHandle().AddSlaves(this.GetSlaveCache().GetConfigHandle().GetSlaves(), false);
            this.GetSlaveCache().GetConfigHandle().SetDirty(false);
        }

        /// <summary>
        /// Replaces the ENI slave of this instance by the specified one.
        /// </summary>
        /// <param name="emptySlave">The new ENI slave.</param>
        internal void ReplaceEniSlave(EcEniSlave emptySlave)
        {
            // Slaves hanging below the first cached ENI slave are removed first, so the
            // replacement does not take them over.
            if (this.GetSlaveCache().GetConfigHandle().GetSlaves().Count > 0)
            {
                this.GetSlaveCache().GetConfigHandle().GetSlaves()[0].RemoveSlaves(false);
                this.GetSlaveCache().GetConfigHandle().SetDirty(false);
            }
            
            this.GetSlaveCache().GetConfigHandle().AddSlave(emptySlave, false);
            this.GetSlaveCache().GetConfigHandle().SetChanged();
            this.GetSlaveCache().GetConfigHandle().SetDirty(false);

            // The field is changed only after the cache is updated; UpdateEniSlave then runs Init
            // against the new slave.
            this.eniSlave = emptySlave;
            this.UpdateEniSlave();
        }

        /// <summary>
        /// Replace the ENI slave by a copy of the specified one.
        /// </summary>
        /// <param name="newEniSlave">The new slave.</param>
        internal void DuplicateEniSlave(EcEniSlave newEniSlave)
        {
            // The source document is loaded into this slave's cache first, so the copy gets its
            // own document.
            this.GetSlaveCache().CopyModulesCache(newEniSlave.GetEniDocument().GetSession());

            // The slave is copied within the cache document; its own document is restored afterwards.
            ConfigHandle eniDocument = newEniSlave.GetEniDocument();
            // The source slave is moved into the cache document just for the copy and moved back
            // right after, so the caller's slave stays in its original document.
            ConfigHandle.Attach(newEniSlave, this.GetSlaveCache().GetConfigHandle());
            EcEniSlave copiedSlave = newEniSlave.Copy();
            ConfigHandle.Attach(newEniSlave, eniDocument);

            this.GetSlaveCache().EsiSlaveCache.Set(new List<EcEniSlave>() { copiedSlave });

            this.ReplaceEniSlave(copiedSlave);
        }

        /// <summary>
        /// See Init.
        /// </summary>
        public void UpdateEniSlave()
        {
            this.Init();
        }


        /// <summary>
        /// Create a copy of the ENI slave of the specified slave.
        /// </summary>
        /// <param name="slave">Slave to copy</param>
        /// <returns>A new ENI slave</returns>
        internal EcEniSlave CopyEniSlaveFrom(EcSlave slave)
        {
            // The source's whole ENI document is serialised and loaded into this cache; the
            // returned slave is looked up by identity and comes from this cache, not from the
            // source.
            byte[] xmlData = slave.GetEniSlave().GetEniDocument().GetSession().EsiSlaveCache.GetAsBytes(true);
            this.GetSlaveCache().EsiSlaveCache.SetAsBytes(xmlData);
            return this.GetSlaveCache().CreateEsiSlave(slave.VendorId, slave.ProductCode, (uint?)slave.RevisionNo);
        }

        /// <summary>
        /// See <see cref="EcSlave.Init()"/>
        /// </summary>
        public void OnUpdateDependency()
        {
            // Settings are always read; the protocol blocks are read only for supported features,
            // which matches what Serialize writes.
            this.SettingsData.Read();
            
            if (this.SupportsFeature(EcEniSlave.EFeature.EDc))
                this.dcData.Read();

            if (this.SupportsFeature(EcEniSlave.EFeature.EMdp))
                this.mdpData.Read();

            if (this.SupportsFeature(EcEniSlave.EFeature.ECoe))
                this.coeData.Read();

            if (this.SupportsFeature(EcEniSlave.EFeature.EEoe))
                this.eoeData.Read();

            if (this.SupportsFeature(EcEniSlave.EFeature.ESoe))
                this.soeData.Read();

            if (this.SupportsFeature(EcEniSlave.EFeature.EAoe))
                this.aoeData.Read();

            this.pdosData.Read();
            this.variablesData.Read();

            if (EcEniEngineDefaults.EnableXmlSlaveSupport)
                this.GetXmlValues().Reload();
        }
        
        /// <summary>
        /// Checks if the ESI data of this slave can be reloaded.
        /// </summary>
        /// <returns>True, if the ESI data can be reloaded, otherwise false.</returns>
        public bool CanReloadEsiData()
        {
            // Disabled slaves can never reload ESI data.
            if (this.IsDisabled)
                return false;

            // If the cache holds nothing and no ESI entry exists for this identity, there is
            // nothing to reload from.
            if ((this.GetSlaveCache().EsiSlaveCache.Get().Count == 0) &&
                (EcEniSlave.CreateFromEsiCache(this.GetEniSlave().GetEniDocument(), this.VendorId, this.ProductCode, this.RevisionNo, true) == null))
            {
                return false;
            }
            
            return this.GetSlaveCache().EsiSlaveCache.CanReloadEsiData();
        }

        /// <summary>
        /// Reloads the ESI data of this slave.
        /// </summary>
        /// <param name="resetModulesCache">True if module parameters cache should be reset</param>
        /// <param name="skipUpdateDependencies">skip engine notification; useful for folded operations like paste operations</param>
        public void ReloadEsiData(bool resetModulesCache, bool skipUpdateDependencies = false)
        {
            // With invalid ESI info the slave is replaced by a newly created one in the same place
            // and then given a default name.
            if (!this.GetEniSlave().IsEsiInfoValid)
            {
                // Create a new slave
                EcSlave newSlave = EcSlave.CreateSlave(this.Device, this.VendorId, this.ProductCode, this.RevisionNo);

                EcSlave oldSlave = this.Device.ReplaceSlave(this, newSlave, this.UniqueId, skipUpdateDependencies);
                // A null result means the replacement did not happen, so no renaming is done.
                if (oldSlave == null)
                    return;

                // Get info about whether to be treated with individual name scheme or not
                bool indivCounter = this.Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gj()].GetAsBoolean(EcEmiProperty.EObject.EValue);
                oldSlave.SetSlaveName(EcSlave.BuildDefaultName(oldSlave.GetEniSlave(), indivCounter), skipUpdateDependencies);
                return;
            }
            else if (this.GetEniSlave().IsEsiInfoValid && this.SupportsFeature(EcEniSlave.EFeature.EMdp))
            {
                string eniModuleDeviceFileName = Path.GetFileName(this.GetEniSlave().EsiFileName);
                // A throwaway slave is created only to find which ESI file the identity resolves
                // to now.
                string newModuleDeviceFileNameFromEsi = Path.GetFileName(CreateSlave(this.Device, this.VendorId, this.ProductCode, this.RevisionNo).GetEniSlave().EsiFileName);

                // If the modular device now comes from a different ESI file, the module cache is
                // kept whatever the caller asked for.
                if ((eniModuleDeviceFileName != null) && (newModuleDeviceFileNameFromEsi != null) && !eniModuleDeviceFileName.Equals(newModuleDeviceFileNameFromEsi))
                    resetModulesCache = false;  
            }
            
            this.GetSlaveCache().EsiSlaveCache.ReloadEsiData(resetModulesCache);
            // Replacing the slave with itself rebuilds it from the reloaded cache under the same
            // unique id.
            this.Device.ReplaceSlave(this, this, this.UniqueId, skipUpdateDependencies);
        }

        /// <summary>
        /// Checks if the specified feature is supported for this slave.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns>
        /// True, if the feature is supported, otherwise false.
        /// </returns>
        public bool IsSupported(EFeature feature)
        {
            return this.supportedFeatures.Any(item => item == feature);
        }

        /// <summary>
        /// Sets the specified feature to be supported.
        /// </summary>
        /// <param name="feature">The feature to be supported.</param>
        public void SetSupported(EFeature feature)
        {
            // Duplicate features are added again; IsSupported only checks for presence.
            this.supportedFeatures.Add(feature);
        }

        /// <summary>
        /// Determines if the slave supports the specified service.
        /// </summary>
        /// <param name="feature">The service.</param>
        /// <returns>True, if the service is supported, otherwise false.</returns>
        internal bool SupportsFeature(EcEniSlave.EFeature feature)
        {
            // Before an ENI slave is attached every feature counts as unsupported.
            if (this.GetEniSlave() == null)
                return false;
            
            return this.GetEniSlave().IsSupported(feature);
        }

        /// <summary>
        /// Check whether slave input port is EtherCAT or not.
        /// </summary>
        /// <returns>True, if Input port is EtherCAT, false if it is Ebus or not available.</returns>
        public bool IsInputPortTypeEthernet()
        {
            return this.GetEniSlave().IsInputPortTypeEthernet();
        }

        /// <summary>
        /// Check whether slave input port is EBus or not.
        /// </summary>
        /// <returns>True, if Input port is EBus, false if it is Ethernet or not available.</returns>
        public bool IsInputPortTypeEbus()
        {
            return this.GetEniSlave().IsInputPortTypeEbus();
        }

        /// <summary>
        /// Check whether slave input port is HOT CONNECT or not
        /// </summary>
        /// <returns>True, if Input port is HOTCONNECT, false otherwise.</returns>
        public bool IsInputPortTypeFastHotConnect()
        {
            return this.GetEniSlave().IsInputPortTypeFastHotConnect();
        }

        /// <summary>
        /// Receives the type of the specified port of the slave.
        /// </summary>
        /// <param name="name">Port name</param>
        /// <returns>Port type of the slave.</returns>
        internal EcEniSlave.SlavePort.PortType GetPortTypeByName(SlavePort.PortName name)
        {
            SlavePort hPort = Ports.FirstOrDefault(item => item.Name == name);
            if (hPort == null)
                return EcEniSlave.SlavePort.PortType.EUnused;

            return (EcEniSlave.SlavePort.PortType)hPort.Type;
        }

        #endregion // methods

        #region Obsolete Methods

        /// <summary>
        /// Checks if a new slave object can be appended to this one.
        /// </summary>
        /// <param name="slave">Slave for appending.</param>
        /// <returns>True, if it can be appended, otherwise false.</returns>
        [Obsolete("CanAppendSlave is deprecated, please use CanAppendSlave3 instead.")]
        public bool CanAppendSlave(EcSlave slave)
        {
            return AppendSlaveCore(slave, SlavePort.PortName.EPortUndef, true);
        }

        /// <summary>
        /// Appends the given slave to the current slave object.
        /// </summary>
        /// <param name="slave">Slave to be appended.</param>
        [Obsolete("AppendSlave2 is deprecated, please use AppendSlave3 instead.")]
        public void AppendSlave2(EcSlave slave)
        {
            EcResources.Logger.InternalError.Assert(this.AppendSlaveCore(slave, SlavePort.PortName.EPortUndef, false),
                string.Format(AppStrings.ResourceStrings.aCn(), this.Address, slave.Address));
        }

        /// <summary>
        /// Appends a new slave object to this one or tests whether this is possible.
        /// </summary>
        /// <param name="slave">Slave for appending.</param>
        /// <param name="tryOnly">If true, only tests whether the slave can be appended.</param>
        /// <returns>True, if the slave can be or was appended, otherwise false.</returns>
        [Obsolete("AppendSlave is deprecated, please use AppendSlave3 instead.")]
        public bool AppendSlave(EcSlave slave, bool tryOnly = false)
        {
            return this.AppendSlaveCore(slave, SlavePort.PortName.EPortUndef, tryOnly);
        }

        [Obsolete("InsertSlaveBefore is deprecated, please use InsertSlaveBefore2 instead.")]
        public bool InsertSlaveBefore(EcSlave slave, bool tryOnly = false)
        {
            return InsertSlaveBeforeCore(slave, tryOnly);
        }

        private bool InsertSlaveBeforeCore(EcSlave slave, bool tryOnly)
        {
            EcEniSlave parentSlave = Device.GetEniManager().FindEniSlave(this);
            if (parentSlave == null)
                return false;

            // In test mode nothing is added to the device; only the ENI slave is asked whether the
            // insert would work.
            if (tryOnly)
                return parentSlave.InsertSlaveBefore(slave.GetEniSlave(), true);

            // Adding the slave to the device first is needed so the ENI manager can copy its ENI
            // slave; if a later step fails the slave stays added.
            Device.AddSlave2(slave);

            // After this line it is safe to use the new slave.
            EcEniSlave newSlave = Device.GetEniManager().CopyEniSlave(slave);
            if (newSlave == null)
                return false;

            if (!parentSlave.InsertSlaveBefore(newSlave, false))
                return false;
            
            // The tree is rebuilt from the ENI configuration, so the device tree follows the ENI
            // structure.
            return Device.GetEniManager().BuildTreeFromConfig();
        }

        [Obsolete("CanInsertSlaveBefore is deprecated, please use CanAppendSlaves3 instead.")]
        public bool CanInsertSlaveBefore(EcSlave slave)
        {
            return this.InsertSlaveBeforeCore(slave, true);
        }

        [Obsolete("InsertSlaveBefore2 is deprecated, please use AppendSlave3 instead.")]
        public void InsertSlaveBefore2(EcSlave newSlave)
        {
            EcResources.Logger.InternalError.Assert(this.InsertSlaveBeforeCore(newSlave, false),
                string.Format(AppStrings.ResourceStrings.aCO(), this.Address, newSlave.Address));
        }

        /// <summary>
        /// Cuts the slave indicated by the ID and its children and inserts it into the desired position of the ENI file.
        /// </summary>
        /// <param name="slaveId">ID of the slave which should be moved.</param>
        /// <param name="insert">True, if slave is to be inserted before this, otherwise false if slave will be appended to this.</param>
        /// <returns>True if the slave is cut, otherwise false.</returns>
        [Obsolete("CutSlave is deprecated, please use CutSlaves3 instead.")]
        public bool CutSlave(uint slaveId, bool insert)
        {
            // Get the slave to cut
            EcEniSlave slave = this.Device.GetEniManager().FindEniSlaveByUniqueId(slaveId);
            if (slave == null)
                return false;

            // Cuts the slave and its children
            EcEniSlave newSlave = slave.CutUntilCompatibleOwnChild();

            if (insert)
            {
                EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
                if (eniSlave == null)
                    return false;

                eniSlave.InsertSlaveBefore(newSlave, false);
                return this.Device.GetEniManager().BuildTreeFromConfig();
            }

            uint uniqueId = this.UniqueId;
            // A unique id of zero means this slave has no entry of its own, so the cut branch is
            // attached to the document directly.
            if (uniqueId == 0)
                newSlave.GetEniDocument().AddSlave(newSlave, false);
            else
            {
                EcEniSlave thisSlave = this.Device.GetEniManager().FindEniSlaveByUniqueId(uniqueId);
                if (thisSlave == null)
                    return false;

                EcEniSlave.SlavePort freePort = ConfigHandle.FindAttachPort(thisSlave, newSlave);
                if (freePort == null)
                    return false;

                EcEniSlave.SlavePort thisPort = thisSlave.Ports.FirstOrDefault(item => item.Name == freePort.Name);
                // When the chosen free port does not exist or its type differs from the cut
                // slave's input type, an output port whose type matches the cut slave's port A is
                // used instead.
                if (thisPort == null || (!String.IsNullOrEmpty(newSlave.PortPhysics) && thisPort.Type != newSlave.GetInputPortType()))
                {
                    EcEniSlave.SlavePort inputPort = newSlave.Ports.FirstOrDefault(port => port.Name == EcEniSlave.SlavePort.PortName.EPortA);
                    if (inputPort == null)
                        return false;

                    thisPort = thisSlave.Ports.FirstOrDefault(port => port.IsOutput && port.Type == inputPort.Type);
                    if (thisPort == null)
                        return false;
                }

                newSlave.GetEniDocument().AttachSlave(thisSlave, thisPort, newSlave, false);
            }

            return this.Device.GetEniManager().BuildTreeFromConfig();
        }
        
        /// <summary>
        /// Copies the slave with its children and appends or inserts it at the parent slave.
        /// </summary>
        /// <param name="parentSlave">Slave at the location where to copy to</param>
        /// <param name="slave">Slave whose tree is to be copied</param>
        /// <param name="slaveCount">Maximum number of slaves to copy</param>
        /// <param name="operation">Copy operation</param>
        /// <param name="insert">True, if the tree is to be inserted, otherwise tree is appended.</param>
        /// <param name="parentPort">Port of the parent slave</param>
        /// <returns>True if the slave is copied, otherwise false.</returns>
        [Obsolete("CopySlave is deprecated, please use CopySlaves3 instead.")]
        public static bool CopySlave(EcSlave parentSlave, EcSlave slave, int slaveCount, EcSlave.EOperation operation, bool insert, SlavePort.PortName parentPort = SlavePort.PortName.EPortUndef)
        {
            EcEniSlave eniSlave = slave.Device.GetEniManager().FindEniSlave(slave);
            if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.aCo()))
                return false;

            // Copy the slave with its children.
            EcEniSlave eniNewSlave;

            // Cut, single copy and Ebus copy each have their own branch; every other operation,
            // ECopySubTree included, copies the whole subtree.
            if (operation == EOperation.ECut)
                eniNewSlave = eniSlave.CutUntilCompatibleOwnChild();
            else if (operation == EOperation.ECopySingle)
                eniNewSlave = eniSlave.Copy();
            else if (operation == EOperation.ECopyEbus)
                eniNewSlave = eniSlave.SlaveOpCopyEbus();
            else
                eniNewSlave = eniSlave.SlaveOpCopy();

            int it = 0;
            List<EcSlave> slaves = new List<EcSlave>();
            foreach (EcSlave newSlave in EcSlave.CreateSlaves(slave.Device, eniNewSlave))
            {
                slaves.Add(newSlave);

                // At most slaveCount slaves are taken; for example with slaveCount 3 and five
                // collected slaves only the first three are copied. Values of 0 or less still take
                // one slave.
                if (++it >= slaveCount)
                    break;
            }

            return parentSlave.CopySlaves(slave.Device, slaves, insert, parentPort);
        }

        [Obsolete("CopySlaves is deprecated, please use CopySlaves3 instead.")]
        public bool CopySlaves(EcDevice device, List<EcSlave> children, bool insert, SlavePort.PortName parentPort = SlavePort.PortName.EPortUndef)
        {
            // A connected chain keeps its tree layout when copied; unrelated slaves are appended
            // one after another.
            if (AreSlavesLinked(device, children))
                return CopySlavesByTree(device, children, insert, parentPort);
            else
                return CopySlavesByAppend(device, children, insert, parentPort);
        }

        private bool AreSlavesLinked(EcDevice device, List<EcSlave> slaves)
        {
            int referenceCounter = 0;
            // The first slave is skipped, being the root of the selection. Each other slave counts
            // once if its tree entry points to its ENI parent; the first missing entry stops the
            // count, so the result is true only if all n-1 links exist.
            foreach (EcSlave hChild in slaves)
                if (slaves.IndexOf(hChild) != 0)
                {
                    EcEniSlave eniSlave = device.GetEniManager().FindEniSlave(hChild);
                    if ((eniSlave == null) || (eniSlave.Parent == null))
                        continue;

                    EcSlave parentNode = device.GetEniManager().FindSlaveForEniSlave(eniSlave.Parent);
                    if (parentNode == null)
                        continue;

                    EcTree.Entry treeEntry = device.Tree.Entries.FirstOrDefault(item => item.Src == hChild && item.Dst == parentNode);
                    if (treeEntry == null)
                        break;

                    ++referenceCounter;
                }

            return referenceCounter == slaves.Count - 1;
        }
        
        private bool CopySlavesByTree(EcDevice device, List<EcSlave> slaves, bool insert, SlavePort.PortName initialPort = SlavePort.PortName.EPortUndef)
        {
            // Notifications and process image updates are held back for the whole batch and
            // switched on again at the end, on every return path.
            Device.SetCaching(EcDevice.ECaching.ENoNotifications | EcDevice.ECaching.ENoProcessImageUpdate);
            try
            {

            Dictionary<EcTreeDevice, EcTreeDevice> oldNewMap = new Dictionary<EcTreeDevice, EcTreeDevice>();
            // First pass: all copies are created and mapped before any tree entry is built,
            // because entries may refer to copies that come later in the list.
            foreach (EcSlave oldSlave in slaves)
            {
                // Transfer common state
                object serialized = oldSlave.Serialize();

                EcSlave newSlave = EcSlave.CreateFromEniSlave(Device, null);
                newSlave.Deserialize(serialized);

                Device.AddSlave2(newSlave);
                oldNewMap[oldSlave] = newSlave;

                // The id is changed after AddSlave2, so the copy does not keep the id it got from
                // deserialising its source.
                newSlave.UniqueId = Device.NextUniqueId;
                EcSlave.CopyNameAddress(Device, oldSlave, newSlave);
            }

            foreach (EcSlave oldSlave in slaves)
            {
                EcTree.Entry oldEntry = device.Tree.Entries.FirstOrDefault(item => item.Src == oldSlave);
                if (oldEntry == null)
                    return false;

                // Every non-root slave's entry is copied with both ends mapped to the copies, so
                // the inner shape of the subtree stays the same.
                if (slaves.IndexOf(oldSlave) != 0)
                {
                    // Recreates tree for copy
                    EcTree.Entry newEntry = new EcTree.Entry();
                    newEntry.Dst = oldNewMap[oldEntry.Dst];
                    newEntry.Src = oldNewMap[oldEntry.Src];
                    newEntry.Type = oldEntry.Type;
                    newEntry.TypeData = oldEntry.TypeData;
                    Device.Tree.Entries.Add(newEntry);
                    continue;
                }

                // Slave is root node of copy

                EcEniSlave refSlave = Device.GetEniManager().FindEniSlave(this);
                if (refSlave == null)
                {
                    EcResources.Logger.InternalError.ShowAssertion((string)null);
                    return false;
                }

                EcEniSlave actualNewSlave = oldSlave.Device.GetEniManager().FindEniSlave(oldSlave);
                if (actualNewSlave == null)
                {
                    EcResources.Logger.InternalError.ShowAssertion((string)null);
                    return false;
                }

                // When inserting, the copy goes under the parent of this slave rather than under
                // this slave.
                if (insert && refSlave.Parent != null)
                    refSlave = refSlave.Parent;

                EcEniSlave.SlavePort.PortName newSlavePort = (EcEniSlave.SlavePort.PortName)initialPort;
                if (actualNewSlave.Parent != null && newSlavePort == EcEniSlave.SlavePort.PortName.EPortUndef)
                {
                    EcEniSlave.SlavePort hPort = actualNewSlave.Parent.Ports.FirstOrDefault(port => port.ConnectedSlave == actualNewSlave);
                    if (hPort != null)
                        newSlavePort = hPort.Name;
                    else
                    {
                        // No reference within primary parent -> uses first free port
                        List<EcEniSlave.SlavePort> pps = ConfigHandle.GetCompatiblePorts(refSlave, actualNewSlave, true).ToList();
                        if (pps.Count > 0)
                            newSlavePort = pps[0].Name;
                    }
                }

                List<EcEniSlave.SlavePort> sls = ConfigHandle.GetCompatiblePorts(refSlave, actualNewSlave, false).ToList();
                if (sls.Count == 0)
                {
                    EcResources.Logger.InternalError.ShowAssertion((string)null);
                    return false;
                }

                // A preferred port that is not in the compatible list is dropped and the first
                // compatible port is used.
                if ((newSlavePort != EcEniSlave.SlavePort.PortName.EPortUndef) && sls.All(item => item.Name != newSlavePort))
                    newSlavePort = EcEniSlave.SlavePort.PortName.EPortUndef;

                if (newSlavePort == EcEniSlave.SlavePort.PortName.EPortUndef)
                    newSlavePort = sls[0].Name;

                // Resolve target port
                EcEniSlave.SlavePort thisPort = refSlave.Ports.FirstOrDefault(port => port.Name == newSlavePort);
                if (thisPort == null)
                {
                    EcResources.Logger.InternalError.ShowAssertion((string)null);
                    return false;
                }
                // If the target port is taken, the copy takes over the slot of the connected
                // slave, and that slave is attached again below a free port inside the copied
                // subtree.
                if (thisPort.ConnectedSlave != null)
                {
                    // The port is in use: the copy is inserted before the connected slave
                    EcSlave connectedDevice = Device.GetEniManager().FindSlaveForEniSlave(thisPort.ConnectedSlave);
                    EcTree.Entry connectedEntry = Device.Tree.Entries.FirstOrDefault(item => item.Src == connectedDevice);
                    if (connectedEntry == null)
                    {
                        EcResources.Logger.InternalError.ShowAssertion((string)null);
                        return false;
                    }

                    connectedEntry.Src = oldNewMap[oldSlave];

                    // Get ENI slave where the previously connected slave must be attached
                    List<EcEniSlave> actualRefSlaves = device.GetEniManager().ToDeviceSlaves((IEnumerable<EcSlave>)slaves).ToList();
                    EcEniSlave inputSlave;
                    EcEniSlave.SlavePort.PortName inputSlavePort;
                    // A free output port inside the copy is looked for first in one mode and then
                    // in the other; a port that is already used by the copied slaves does not
                    // count.
                    if (!ConfigHandle.FindSlavePortForConnect((IEnumerable<EcEniSlave>)actualRefSlaves, thisPort.ConnectedSlave, false, out inputSlave, out inputSlavePort))
                    {
                        if (!ConfigHandle.FindSlavePortForConnect((IEnumerable<EcEniSlave>)actualRefSlaves, thisPort.ConnectedSlave, true, out inputSlave, out inputSlavePort))
                        {
                            EcResources.Logger.InternalError.ShowAssertion((string)null);
                            return false;
                        }

                        EcEniSlave.SlavePort sp = inputSlave.Ports.FirstOrDefault(port => port.Name == inputSlavePort);
                        if (sp == null || actualRefSlaves.Any(item => item == sp.ConnectedSlave))
                        {
                            EcResources.Logger.InternalError.ShowAssertion((string)null);
                            return false;
                        }
                    }
                    EcTreeDevice childSlave = oldNewMap[device.GetEniManager().FindSlaveForEniSlave(inputSlave)];

                    Device.Tree.Add(childSlave, connectedDevice, EcTree.PortNameToPort(inputSlavePort));
                }
                else
                {
                    EcSlave refDevice = Device.GetEniManager().FindSlaveForEniSlave(refSlave);
                    Device.Tree.Add(refDevice, oldNewMap[oldSlave], EcTree.PortNameToPort(newSlavePort));
                }
            }

            EcSlave.CopyCyclicTasks(Device, device, slaves, oldNewMap);

            foreach (EcSlave slave in slaves)
            {
                EcSlave newSlave = oldNewMap[slave] as EcSlave;
                if (newSlave == null)
                    return false;
                Device.GetEniManager().MarkSlaveForUpdate(newSlave);
            }

            Device.UpdateDependencies(false);

            return true;
            }
            finally
            {
                Device.SetCaching(EcDevice.ECaching.EOff);
            }
        }

        private bool CopySlavesByAppend(EcDevice device, List<EcSlave> slaves, bool insert, SlavePort.PortName initialPort = SlavePort.PortName.EPortUndef)
        {
            // Only notifications are held back here; process image updates still run, because each
            // append needs current module addresses.
            Device.SetCaching(EcDevice.ECaching.ENoNotifications);
            try
            {

            EcSlave refSlave = this;
            EcDevice refDevice = refSlave.Device;

            // Saves old state of the slave repository
            bool refState = refDevice.GetSlaveRepository().HideErrors;
            refDevice.GetSlaveRepository().HideErrors = true;

            Dictionary<EcTreeDevice, EcTreeDevice> oldNewMap = new Dictionary<EcTreeDevice, EcTreeDevice>();

            foreach (EcSlave oldSlave in slaves)
            {
                bool newBranch = insert;
                bool allowAdd = true;

                if (insert)
                {
                    if (!oldSlave.IsInputPortTypeEbus())
                        allowAdd = false;

                    // The same Ethernet check appears twice, so an Ebus-input slave following an
                    // Ethernet first slave is appended to its copied parent and not put in a new
                    // branch.
                    if ((slaves[0].IsInputPortTypeEthernet() || slaves[0].IsInputPortTypeEthernet()) && 
                            slaves.IndexOf(oldSlave) > 0 && oldSlave.IsInputPortTypeEbus())
                    {
                        newBranch = false;
                        allowAdd = true;
                    }
                }
                
                // Get parent device this slave will be attached to
                if (allowAdd)
                {
                    // If the source parent was copied earlier in this batch, the copy is attached
                    // under the parent's copy, which keeps the chain intact.
                    EcSlave oldSlaveParent = EniDeviceSync.GetParentSlave(oldSlave);
                    if (oldSlaveParent != null && oldNewMap.ContainsKey(oldSlaveParent))
                        refSlave = oldNewMap[oldSlaveParent] as EcSlave;
                }

                EcSlave newSlave;
                if (newBranch)
                {
                    // Inserting before is only tested first; the serialised copy is inserted only
                    // if the test succeeds, otherwise inserting after the reference slave is
                    // tried.
                    if (refSlave.InsertSlaveBeforeCore(oldSlave, true))
                    {
                        // Transfer common state
                        object serialized = oldSlave.Serialize();

                        newSlave = EcSlave.CreateFromEniSlave(refDevice, null);
                        newSlave.Deserialize(serialized);
                        newSlave.UniqueId = refDevice.NextUniqueId;

                        refSlave.InsertSlaveBeforeCore(newSlave, false);
                    }
                    else if (refSlave.IsInsertAfterAllowed())
                    {
                        EcEniSlave refEniSlave = refDevice.GetEniManager().FindEniSlave(refSlave);
                        if (refEniSlave == null)
                        {
                            EcResources.Logger.InternalError.ShowAssertion((string)null);
                            return false;
                        }

                        EcEniSlave oldEniSlave = oldSlave.Device.GetEniManager().FindEniSlave(oldSlave);
                        if (oldEniSlave == null)
                        {
                            EcResources.Logger.InternalError.ShowAssertion((string)null);
                            return false;
                        }

                        EcEniSlave.SlavePort portName = ConfigHandle.FindMatchingPort(refEniSlave, oldEniSlave);
                        if (portName == null)
                        {
                            EcResources.Logger.InternalError.ShowAssertion((string)null);
                            return false;
                        }

                        // Transfer common state
                        object serialized = oldSlave.Serialize();

                        newSlave = EcSlave.CreateFromEniSlave(refDevice, null);
                        newSlave.Deserialize(serialized);
                        newSlave.UniqueId = refDevice.NextUniqueId;

                        refSlave.InsertAfterSlaveCore(newSlave, (SlavePort.PortName)portName.Name, false);
                    }
                    else
                    {
                        EcResources.Logger.InternalError.ShowAssertion((string)null);
                        return false;
                    }
                }
                else
                {
                    EcEniSlave refEniSlave = refDevice.GetEniManager().FindEniSlave(refSlave);
                    if (refEniSlave == null)
                    {
                        EcResources.Logger.InternalError.ShowAssertion((string)null);
                        return false;
                    }

                    EcEniSlave oldEniSlave = oldSlave.Device.GetEniManager().FindEniSlave(oldSlave);
                    if (oldEniSlave == null)
                    {
                        EcResources.Logger.InternalError.ShowAssertion((string)null);
                        return false;
                    }

                    EcEniSlave.SlavePort.PortName oldPort = (EcEniSlave.SlavePort.PortName)initialPort;
                    if (oldEniSlave.Parent != null && oldPort == EcEniSlave.SlavePort.PortName.EPortUndef)
                    {
                        EcEniSlave.SlavePort hOldPort = oldEniSlave.Parent.Ports.FirstOrDefault(port => port.ConnectedSlave == oldEniSlave);
                        if (hOldPort != null)
                            oldPort = hOldPort.Name;
                    }

                    EcEniSlave.SlavePort.PortName insertPort = EcEniSlave.SlavePort.PortName.EPortUndef;
                    // The source port is kept only if it is among the compatible free ports of the
                    // target; otherwise it stays undefined and the append picks one.
                    if ((oldPort != EcEniSlave.SlavePort.PortName.EPortUndef) &&
                            ConfigHandle.GetCompatiblePorts(refEniSlave, oldEniSlave, true).Any(port => port.Name == oldPort))
                        insertPort = oldPort;

                    object serialized = oldSlave.Serialize();
                    newSlave = EcSlave.CreateFromEniSlave(refDevice, null);
                    newSlave.Deserialize(serialized);
                    newSlave.UniqueId = refDevice.NextUniqueId;

                    refSlave.AppendSlaveCore(newSlave, (SlavePort.PortName)insertPort, false);
                }

                CopyNameAddress(refDevice, oldSlave, newSlave);

                // Update dependencies since module addresses would change otherwise
                if (!insert || slaves.IndexOf(oldSlave) == slaves.Count - 1)
                    refDevice.UpdateDependencies(false);

                oldNewMap[oldSlave] = newSlave;
            }

            EcSlave.CopyCyclicTasks(refDevice, device, slaves, oldNewMap);

            foreach (EcSlave slave in slaves)
            {
                EcSlave newSlave = oldNewMap[slave] as EcSlave;
                if (newSlave == null)
                    return false;
                Device.GetEniManager().MarkSlaveForUpdate(newSlave);
            }

            // Restores state
            refDevice.GetSlaveRepository().HideErrors = refState;
            // The repository state is set before and after the final update, so the update cannot
            // leave it changed.
            refDevice.UpdateDependencies(true);
            refDevice.GetSlaveRepository().HideErrors = refState;

            return true;
            }
            finally
            {
                Device.SetCaching(EcDevice.ECaching.EOff);
            }
        }

        /// <summary>
        /// Takes over address and name of the copied slave if they are not used in the device yet.
        /// </summary>
        /// <param name="deviceToWhichNewSlavesBelong">Device where the copying has taken place</param>
        /// <param name="oldSlave">Slave that was copied</param>
        /// <param name="newSlave">Slave that was created by copying operation</param>
        private static void CopyNameAddress(EcDevice deviceToWhichNewSlavesBelong, EcSlave oldSlave, EcSlave newSlave)
        {
            bool hasDefaultName = false;

            // The source address is taken only if no slave in the target device uses it; otherwise
            // the copy keeps its new address.
            if (deviceToWhichNewSlavesBelong.Slaves.All(item => item.Address != oldSlave.Address))
                newSlave.Address = oldSlave.Address;
            else
                hasDefaultName = oldSlave.HasDefaultSlaveName();

            if (!hasDefaultName && deviceToWhichNewSlavesBelong.Slaves.All(item => !item.Name.Equals(oldSlave.Name)))
                newSlave.Name = oldSlave.Name;
        }

        /// <summary>
        /// Checks if the specified slaves can be cut.
        /// </summary>
        /// <param name="slaves">Slaves to be cut</param>
        /// <returns>True, if all slaves can be cut, otherwise false.</returns>
        public bool CanCutSlaves3(List<EcSlave> slaves)
        {
            // A selection made only of disconnected slaves can always be cut, even if some are
            // disabled or the device has imported safety slaves.
            if (slaves.All(item => item.IsDisconnected))
                return true;

            if (slaves.Any(item => item.IsDisabled))
                return false;

            if (Device.ContainsImportedSafetySlaves == true)
                return false;

            return true;
        }

        /// <summary>
        /// Cuts the specified slaves and connects them to this slave.
        /// </summary>
        /// <param name="slaves">Slaves to move</param>
        /// <param name="parentPort">Port of this where the new slaves are to be connected to</param>
        /// <param name="parentSlave2">Slave where the new slaves are connected to</param>
        /// <param name="parentPort2">Port of the second slave where the new slaves are connected to</param>
        /// <returns>True if the slaves are cut, otherwise false.</returns>
        public bool CutSlaves3(List<EcSlave> slaves, SlavePort.PortName parentPort, EcTreeDevice parentSlave2, SlavePort.PortName parentPort2)
        {
            // Slaves can only be moved within one device; moving to another device is refused.
            if (this.Device != slaves[0].Device)
                return false;

            // A snapshot of the tree is kept so a failed disconnect or connect can be undone
            // entirely.
            EcTree tree = (EcTree)this.Device.Tree.Clone();

            EcTree cutSlaveSubTree = this.Device.Tree.DisconnectSlaves(slaves, false, SlavePort.PortName.EPortUndef, EcTree.EntryType.EUnknown);
            if (cutSlaveSubTree == null)
            {
                this.Device.Tree = tree;
                return false;
            }

            if (!this.Device.Tree.ConnectSubTree(this, cutSlaveSubTree, parentPort, parentSlave2, parentPort2))
            {
                this.Device.Tree = tree;
                return false;
            }

            this.Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Checks if the specified slaves can be copied.
        /// </summary>
        /// <param name="slaves">Slaves to copy</param>
        /// <returns>True, if all slaves can be copied, otherwise false.</returns>
        public bool CanCopySlaves3(List<EcSlave> slaves)
        {
            if (slaves.Any(item => item.IsDisabled))
                return false;

            if (Device.ContainsImportedSafetySlaves == true)
                return false;

            return true;
        }

        /// <summary>
        /// Copies the specified slaves and connects the copies to this slave.
        /// </summary>
        /// <param name="slaves">Slaves to copy</param>
        /// <param name="subTree">Tree template to use as base for new connections</param>
        /// <param name="parentPort">Port of this where the new slaves are to be connected to</param>
        /// <param name="parentSlave2">Slave where the new slaves are connected to</param>
        /// <param name="parentPort2">Port of the second slave where the new slaves are connected to</param>
        /// <returns>True if the slaves are copied, otherwise false.</returns>
        public bool CopySlaves3(List<EcSlave> slaves, EcTree subTree, SlavePort.PortName parentPort, EcTreeDevice parentSlave2, SlavePort.PortName parentPort2)
        {
            // The template is cloned because its entries are remapped to the new slaves below; the
            // caller's tree stays as it was.
            EcTree treeCopy = subTree.Clone() as EcTree;
            if (treeCopy == null)
                return false;

            this.Device.SetCaching(EcDevice.ECaching.ENoNotifications | EcDevice.ECaching.ENoProcessImageUpdate);

            // Save sync unit mapping
            List<EcDeviceCfgCyclicTasks.SyncUnitPair> syncUnitUniqueIds = new List<EcDeviceCfgCyclicTasks.SyncUnitPair>();
            // Adding slaves may change the sync unit pairs, so they are copied entry by entry and
            // put back after the copies are added.
            foreach (EcDeviceCfgCyclicTasks.SyncUnitPair syncUnitPair in this.Device.CyclicTasksData.SyncUnitPairs)
            {
                EcDeviceCfgCyclicTasks.SyncUnitPair newSyncUnitPair = new EcDeviceCfgCyclicTasks.SyncUnitPair();
                newSyncUnitPair.SyncUnit = syncUnitPair.SyncUnit;
                newSyncUnitPair.SlaveAddress = syncUnitPair.SlaveAddress;
                newSyncUnitPair.SlaveSu = syncUnitPair.SlaveSu;

                syncUnitUniqueIds.Add(newSyncUnitPair);
            }

            // Copy & connect slaves
            List<EcSlave> newSlaves = new List<EcSlave>();
            Dictionary<EcTreeDevice, EcTreeDevice> actualMapping = new Dictionary<EcTreeDevice, EcTreeDevice>();
            
            // Map new device
            actualMapping[slaves[0].Device] = this.Device;
            
            foreach (EcSlave oldSlave in slaves)
            {
                // Transfer common state
                object serialized = oldSlave.Serialize();

                EcSlave newSlave = EcSlave.CreateFromEniSlave(this.Device, null);
                newSlave.Deserialize(serialized);

                this.Device.AddSlave2(newSlave);
                actualMapping[oldSlave] = newSlave;
                newSlaves.Add(newSlave);

                newSlave.UniqueId = this.Device.NextUniqueId;
                EcSlave.CopyNameAddress(this.Device, oldSlave, newSlave);
            }

            // Restores sync unit mapping
            this.Device.CyclicTasksData.SyncUnitPairs = syncUnitUniqueIds;

            foreach (EcTree.Entry entry in treeCopy.Entries)
            {
                // Every end of every entry must be in the map; an entry pointing to a slave
                // outside the selection throws KeyNotFoundException.
                entry.Dst = actualMapping[entry.Dst];
                entry.Src = actualMapping[entry.Src];
            }

            if (parentSlave2 != null)
                parentSlave2 = actualMapping[parentSlave2];

            if (!this.Device.Tree.ConnectSubTree(this, treeCopy, parentPort, parentSlave2, parentPort2))
            {
                this.Device.SetCaching(EcDevice.ECaching.EOff);
                return false;
            }

            this.Device.UpdateDependencies(false);
            this.Device.SetCaching(EcDevice.ECaching.EOff);


            // Groups and copy links are copied after caching is switched off and the tree is
            // connected, so the new unique ids are already final.
            EcSlave.CopyCyclicTasks(this.Device, slaves[0].Device, slaves, actualMapping);

            foreach (EcSlave newSlave in newSlaves)
                this.Device.GetEniManager().MarkSlaveForUpdate(newSlave);

            return true;
        }

        private static void CopyCyclicTasks(EcDevice newDevice, EcDevice oldDevice, List<EcSlave> slaves, Dictionary<EcTreeDevice, EcTreeDevice> mapping)
        {
            // Copies groups whose members are all copied
            foreach (EcDeviceCfgGroups.Group oldGroup in oldDevice.GroupsData.Groups.ToArray())
            {
                // A group is copied only if every member is in the selection; partly selected
                // groups are skipped.
                if (oldGroup.Members.Count(id => slaves.Any(item => item.UniqueId == id)) != oldGroup.Members.Count)
                    continue;

                EcDeviceCfgGroups.Group newGroup = new EcDeviceCfgGroups.Group();
                newGroup.PinGroup = oldGroup.PinGroup;
                newGroup.PdiInOffset = oldGroup.PdiInOffset;
                newGroup.PdiOutOffset = oldGroup.PdiOutOffset;
                newGroup.HcIdentificationValue = oldGroup.HcIdentificationValue;

                // The group name is taken only when the target device does not have it yet;
                // otherwise the new group keeps its default name.
                if (newDevice.GroupsData.Groups.All(item => !item.Name.Equals(oldGroup.Name)))
                    newGroup.Name = oldGroup.Name;

                uint[] members = oldGroup.Members.ToArray();
                for (int i = 0; i < members.Length; ++i)
                {
                    EcSlave slave = slaves.FirstOrDefault(item => item.UniqueId == members[i]);
                    if (slave != null)
                        newGroup.Members.Add(mapping[slave].UniqueId);
                }

                newDevice.GroupsData.Add(newGroup, true);
            }

            // Copies slave to slave copy links
            foreach (EcSlave oldSlave in slaves)
                foreach (EcDeviceCfgSlaveToSlave.CopyLink copyLink in oldSlave.Device.SlaveToSlaveData.CopyLinks.ToArray())
                    if (copyLink.Src.UniqueId == oldSlave.UniqueId)
                    {
                        EcSlave slave2 = slaves.FirstOrDefault(item => item.UniqueId == copyLink.Dst.UniqueId);
                        if (slave2 != null)
                        {
                            EcDeviceCfgSlaveToSlave.CopyLink newCopyLink = new EcDeviceCfgSlaveToSlave.CopyLink()
                            {
                                Src = new EcDeviceCfgSlaveToSlave.CopyLinkEntry()
                                {
                                    UniqueId = mapping[oldSlave].UniqueId,
                                    BitOffset = copyLink.Src.BitOffset
                                },
                                Dst = new EcDeviceCfgSlaveToSlave.CopyLinkEntry()
                                {
                                    UniqueId = mapping[slave2].UniqueId,
                                    BitOffset = copyLink.Dst.BitOffset
                                },
                                BitSize = copyLink.BitSize,
                                IsReadOnly = copyLink.IsReadOnly
                            };

                            newDevice.SlaveToSlaveData.CopyLinks.Add(newCopyLink);
                        }
                    }
        }

        /// <summary>
        /// Creates a list of EcSlave objects based on a starting ENI slave element. All
        /// children are added recursively.
        /// </summary>
        /// <param name="device">Device used to search the slaves</param>
        /// <param name="eniSlave">Start element for accumulating slave elements based on children.</param>
        /// <returns>List of slaves.</returns>
        internal static IEnumerable<EcSlave> CreateSlaves(EcDevice device, EcEniSlave eniSlave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.vo()))
                return null;
            if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.vP()))
                return null;

            List<EcEniSlave> child = new List<EcEniSlave>();
            eniSlave.CollectChildren(child);
            // Children are found by station address, so ENI slaves without a device slave at that
            // address are left out silently.
            return FindSlavesByAddress(device, child);
        }

        /// <summary>
        /// Checks if slaves can be appended to the slave.
        /// </summary>
        /// <returns>True, if possible to append, otherwise false.</returns>
        [Obsolete("CanAppendSlaves is deprecated, please use CanAppendSlaves3 instead.")]
        public bool CanAppendSlaves()
        {
            EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return false;

            // Check if all hot connect group members are connected and appendable
            if (eniSlave.IsMemberOfHcGroup())
            {
                // For a hot connect group member, appending is refused on the group's last member.
                if (eniSlave.IsLastOfGroup())
                    return false;
            }

            return eniSlave.CanAppendSlaves();
        }

        /// <summary>
        /// Appends the slave to this slave.
        /// </summary>
        /// <param name="slave">Slave to append.</param>
        /// <param name="childPort">Port to use for the new child.</param>
        /// <param name="tryOnly">If true, only tests whether the slave can be appended.</param>
        [Obsolete("AppendSlave is deprecated, please use AppendSlave3 instead.")]
        public bool AppendSlave(EcSlave slave, SlavePort.PortName childPort, bool tryOnly = false)
        {
            return AppendSlaveCore(slave, childPort, tryOnly);
        }

        /// <summary>
        /// Returns the ENI slave associated with this.
        /// </summary>
        /// <returns>The ENI slave associated with this</returns>
        internal EcEniSlave GetOwnEniSlave()
        {
            return this.Device.GetEniManager().FindEniSlave(this);
        }

        /// <summary>
        /// Retrieves the parent slave object of the current slave.
        /// </summary>
        /// <returns>The parent slave.</returns>
        public EcSlave GetParentSlave()
        {
            EcEniSlave eniSlave = this.Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null || eniSlave.Parent == null)
                return null;

            return this.Device.GetEniManager().FindSlaveForEniSlave(eniSlave.Parent);
        }

        /// <summary>
        /// Changes the parent slave of a slave
        /// </summary>
        /// <param name="newParentSlave">New parent slave of this slave</param>
        /// <param name="newParentPort">New parent port</param>
        /// <param name="skipUpdateDependencies">Skip the update of dependencies</param>
        /// <returns>True if the parent was changed, otherwise false.</returns>
        public bool ChangeParentSlave(EcSlave newParentSlave, SlavePort.PortName newParentPort, bool skipUpdateDependencies = false)
        {
            // Refused if the target port already has a child, or, for a root parent, if a master
            // entry already exists.
            if (this.Device.Tree.Entries.FirstOrDefault(item =>
                newParentSlave.IsRootSlave
                    ? item.Type == EcTree.EntryType.EMaster
                    : item.Dst == newParentSlave && item.TypeDataAsUint == EcTree.PortNameToPort(newParentPort)) != null)
            {
                return false;
            }
            
            EcTree.Entry entry = this.Device.Tree.Entries.FirstOrDefault(item =>
                item.Src == this);

            if (entry == null)
                return false;

            entry.Dst = newParentSlave;
            entry.TypeDataAsUint = EcTree.PortNameToPort(newParentPort);
            // Entries under the root slave are master entries; all others are port entries
            // carrying the port number.
            entry.Type = newParentSlave.IsRootSlave ? EcTree.EntryType.EMaster : EcTree.EntryType.ESlave;


            if (!skipUpdateDependencies)
                this.Device.UpdateDependencies(false);
            
            return true;
        }

        /// <summary>
        /// Retrieves the slave connected to the specified port.
        /// </summary>
        /// <returns>The connected slave or null.</returns>
        public EcSlave GetConnectedSlave(SlavePort.PortName portName)
        {
            EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return null;

            EcEniSlave.SlavePort childSlavePort = eniSlave.Ports.FirstOrDefault(item => (int)item.Name == (int)portName);
            if (childSlavePort == null || childSlavePort.ConnectedSlave == null)
                return null;

            return Device.GetEniManager().FindSlaveForEniSlave(childSlavePort.ConnectedSlave);
        }

        /// <summary>
        /// Appends the slave to this slave or tests whether this is possible.
        /// </summary>
        /// <param name="slave">The slave to append.</param>
        /// <param name="childPort">Child Port of Slave</param>
        /// <param name="tryOnly">If true then the slave is not appended, only tested if the append would work.</param>
        /// <returns>True if the append would be or was succesful, otherwise false.</returns>
        internal bool AppendSlaveCore(EcSlave slave, SlavePort.PortName childPort, bool tryOnly)
        {
            EcEniSlave thisENISlave = Device.GetEniManager().FindEniSlave(this);
            if (thisENISlave == null)
                return false;

            // In test mode the slave is neither added nor copied, and only the port capacity of
            // this slave is checked.
            if (tryOnly)
                return thisENISlave.CanAppendSlaves();

            // The slave is added before the ENI copy; if a later step fails it stays in the device
            // without an ENI entry.
            Device.AddSlave2(slave);

            // After this line it is safe to use the new slave.
            EcEniSlave newSlave = Device.GetEniManager().CopyEniSlave(slave);
            if (newSlave == null)
                return false;

            if (!thisENISlave.AppendSlave(newSlave, SlavePort.ToEniPortName(childPort), false))
                return false;
            
            return Device.GetEniManager().BuildTreeFromConfig();
        }

        /// <summary>
        /// Checks if a slave can be appended to this slave.
        /// </summary>
        /// <param name="slave">Slave to append.</param>
        /// <param name="childPort">Child Port of Slave</param>
        /// <returns>True, if the slave can be appended, otherwise false.</returns>
        [Obsolete("CanAppendSlave is deprecated, please use CanAppendSlave3 instead.")]
        public bool CanAppendSlave(EcSlave slave, SlavePort.PortName childPort)
        {
            return AppendSlaveCore(slave, childPort, true);
        }

        /// <summary>
        /// Appends the given slave to the current slave, using the specified child port.
        /// </summary>
        /// <param name="newSlave">Slave to append.</param>
        /// <param name="childPort">Child Port of Slave</param>
        [Obsolete("AppendSlave2 is deprecated, please use AppendSlave3 instead.")]
        public void AppendSlave2(EcSlave newSlave, SlavePort.PortName childPort)
        {
            EcResources.Logger.InternalError.Assert(this.AppendSlaveCore(newSlave, childPort, false),
                string.Format(AppStrings.ResourceStrings.aCP(), this.Address, newSlave.Address));
        }

        [Obsolete("AppendSlave is deprecated, please use AppendSlave3 instead.")]
        internal bool AppendEniSlave(EcEniSlave slave, EcSlave.SlavePort.PortName childPort, bool tryOnly = false)
        {
            return AppendEniSlavesCore(new List<EcEniSlave>() { slave }, childPort, null, tryOnly);
        }

        [Obsolete("AppendSlave is deprecated, please use AppendSlaves3 instead.")]
        internal bool AppendEniSlaves(List<EcEniSlave> slaves, EcSlave.SlavePort.PortName childPort, bool tryOnly = false)
        {
            return AppendEniSlavesCore(slaves, childPort, null, tryOnly);
        }

        [Obsolete("AppendSlaves is deprecated, please use AppendSlaves3 instead.")]
        internal bool AppendEniSlavesWithTemplate(List<EcEniSlave> slaves, EcSlave.SlavePort.PortName childPort, EcDevice.ProjectTemplate projectTemplate, bool tryOnly = false)
        {
            return AppendEniSlavesCore(slaves, childPort, projectTemplate, tryOnly);
        }

        private bool AppendEniSlavesCore(List<EcEniSlave> slaves, EcSlave.SlavePort.PortName childPort, EcDevice.ProjectTemplate projectTemplate, bool tryOnly = false)
        {
            List<uint> newModuleIds = new List<uint>();
            Device.SetCaching(EcDevice.ECaching.ENoNotifications);

            EcEniSlave currentSlave = this.GetEniSlave();
            EcSlave oldSlave = this;
            foreach (EcEniSlave newSlave in slaves)
            {
                EcEniSlave.SlavePort currentSlavePort = newSlave.Ports.FirstOrDefault(port => port.Name == EcEniSlave.SlavePort.PortName.EPortA);
                // Port A of the new slave is its input. If the requested output port is missing or
                // has another type, a compatible port is searched for; if none is found the
                // requested port is kept.
                EcEniSlave.SlavePort thisSlavePort = currentSlave.Ports.FirstOrDefault(port => (int)port.Name == (int)childPort);
                if (currentSlavePort != null)
                {
                    if ((thisSlavePort == null) || (currentSlavePort.Type != thisSlavePort.Type))
                    {
                        // Search for matching slave port
                        EcEniSlave.SlavePort oldSlavePort = ConfigHandle.FindAttachPort(currentSlave, newSlave);
                        if (oldSlavePort != null)
                            childPort = (SlavePort.PortName)oldSlavePort.Name;
                    }
                }

                EcSlave newDevice = EcSlave.CreateSlave(Device, newSlave.VendorId, newSlave.ProductCode, newSlave.RevisionNo);
                oldSlave.AppendSlaveCore(newDevice, childPort, false);

                newModuleIds.Add(newDevice.UniqueId);

                // Set reference to new node for next loop
                oldSlave = newDevice;

                currentSlave = newSlave;
                EcSlave oldParentSlave = oldSlave;

                List<EcEniSlave> containerSlaves;
                List<int> containerPorts;
                // Container devices bring their own children, each placed at the index given by
                // the topology and each chained below the previous one.
                if (Device.GetSlaveTopology().GetProductAddons(newSlave, false, out containerSlaves, out containerPorts))
                {
                    for (int i = 0; i < containerSlaves.Count; ++i)
                    {
                        EcSlave child = EcSlave.CreateSlave(Device, containerSlaves[i].VendorId, containerSlaves[i].ProductCode, containerSlaves[i].RevisionNo);
                        // An error here returns with caching still off.
                        if (!oldParentSlave.InsertSlaveAtIndex(child, containerPorts[i]))
                            return false;

                        newModuleIds.Add(child.UniqueId);
                        oldParentSlave = child;
                    }
                }
            }

            if (projectTemplate != null)
                Device.ProjectTemplateScan(projectTemplate, newModuleIds);

            foreach (uint uniqueId in newModuleIds)
            {
                EcSlave deviceUpdate = Device.Children.FirstOrDefault(item => item.UniqueId == uniqueId) as EcSlave;
                if (deviceUpdate != null)
                    Device.GetEniManager().MarkSlaveForUpdate(deviceUpdate);
            }

            Device.SetCaching(EcDevice.ECaching.EOff);

            // In test mode the slaves are still added; only the dependency update is skipped.
            if (!tryOnly)
                Device.UpdateDependencies(false);

            return true;
        }



        /// <summary>
        /// Checks if a slave can be appended to this slave.
        /// </summary>
        /// <param name="slave">Slave to append.</param>
        /// <param name="childPort">Child Port of Slave</param>
        /// <returns>True, if the slave can be appended, otherwise false.</returns>
        public bool CanAppendSlave3(EcSlave slave, SlavePort.PortName childPort = SlavePort.PortName.EPortUndef)
        {
            if (!this.CanAppendSlaves3())
                return false;

            // With no port given any compatible port is enough; otherwise that exact port must be
            // among the compatible ones.
            List<SlavePort.PortName> devicePorts = Device.GetCompatiblePorts(slave, this, false).ToList();
            if (childPort == SlavePort.PortName.EPortUndef)
                return devicePorts.Count > 0;

            return devicePorts.Any(item => item == childPort);
        }

        /// <summary>
        /// Checks if slaves can be appended to this slave.
        /// </summary>
        /// <returns>True if slaves can be appended, otherwise false.</returns>
        public bool CanAppendSlaves3()
        {
            if (this.IsDisabled)
                return false;
            
            // Check that at least one output port is available 
            return this.Ports.Any(item => item.IsOutput);
        }

        /// <summary>
        /// Appends a new slave to this slave. This method does not modify the source slave object.
        /// </summary>
        /// <param name="slave">Slave to append.</param>
        /// <param name="childPort">Port to use for new child</param>
        /// <param name="skipUpdateDependencies">Skip the update of dependencies</param>
        public bool AppendSlave3(EcSlave slave, SlavePort.PortName childPort = SlavePort.PortName.EPortUndef, bool skipUpdateDependencies = false)
        {
            return this.AppendSlaves3(new List<EcSlave>() { slave }, childPort, skipUpdateDependencies);
        }

        /// <summary>
        /// Appends new slaves to this slave. This method does not modify the source slave objects.
        /// </summary>
        /// <param name="slaves">Slaves to append.</param>
        /// <param name="childPort">Port to use for new child</param>
        /// <param name="skipUpdateDependencies">Skip the update of dependencies</param>
        public bool AppendSlaves3(List<EcSlave> slaves, SlavePort.PortName childPort = SlavePort.PortName.EPortUndef, bool skipUpdateDependencies = false)
        {
            return AppendSlaves3(slaves, childPort, null, skipUpdateDependencies);
        }

        public bool AppendSlaves3(List<EcSlave> slaves, SlavePort.PortName childPort, EcDevice.ProjectTemplate projectTemplate, bool skipUpdateDependencies = false)
        {
            // Copies of the slaves are added; the source objects are not changed.
            List<EcSlave> newSlaves = Device.AddSlaves(slaves);
            if (newSlaves == null)
                return false;

            // Each new slave becomes a single-node subtree, and the auto-connect decides where the
            // chain attaches to this slave.
            EcTree newTree = EcTree.BuildSubTreeOfSingleSlaves(newSlaves);
            if (newTree == null)
                return false;

            if (!Device.Tree.AutoConnectSubTree(this, newTree, childPort, null, SlavePort.PortName.EPortUndef))
                return false;

            if (!skipUpdateDependencies)
                this.Device.UpdateDependencies(false);

            if (projectTemplate != null)
                this.Device.ProjectTemplateScan(projectTemplate, newSlaves.Select(slave => slave.UniqueId).ToList());

            return true;
        }

        /// <summary>
        /// Checks if slaves can be inserted after the slave.
        /// </summary>
        /// <returns>True, if slaves can be inserted, otherwise false.</returns>
        [Obsolete("CanInsertAfterSlaves is deprecated, please use CanAppendSlaves3 instead.")]
        public bool CanInsertAfterSlaves()
        {
            EcEniSlave eniSlave = this.Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return false;

            return eniSlave.CanInsertAfterSlaves();
        }

        /// <summary>
        /// Inserts a slave after the current slave.
        /// </summary>
        /// <param name="slave">Slave to insert.</param>
        /// <param name="childPort">Port to use.</param>
        /// <param name="tryOnly">If true, only tests whether the slave can be inserted.</param>
        [Obsolete("InsertAfterSlave is deprecated, please use AppendSlave3 instead.")]
        public bool InsertAfterSlave(EcSlave slave, SlavePort.PortName childPort, bool tryOnly = false)
        {
            if (childPort == SlavePort.PortName.EPortUndef)
            {
                EcEniSlave eniSlave = this.Device.GetEniManager().FindEniSlave(this);
                if (eniSlave == null)
                    return false;

                EcEniSlave.SlavePort port = ConfigHandle.FindMatchingPort(eniSlave, slave.GetEniSlave());
                if (port == null)
                    return false;

                childPort = (SlavePort.PortName)port.Name;
            }

            return InsertAfterSlaveCore(slave, childPort, tryOnly);
        }

        internal bool InsertAfterSlaveCore(EcSlave slave, SlavePort.PortName childPort, bool tryOnly = false)
        {
            // The slave is added to the device before anything is checked, even in test mode.
            Device.AddSlave2(slave);

            EcEniSlave thisENISlave = Device.GetEniManager().FindEniSlave(this);
            if (thisENISlave == null)
                return false;

            // With no port given, a compatible port is picked before the test, so test mode fails
            // when no compatible port exists.
            if (childPort == SlavePort.PortName.EPortUndef)
            {
                EcEniSlave.SlavePort port = ConfigHandle.FindMatchingPort(thisENISlave, slave.GetEniSlave());
                if (port == null)
                    return false;

                childPort = (SlavePort.PortName)port.Name;
            }

            if (tryOnly)
                return thisENISlave.CanInsertAfterSlaves();
            
            // After this line it is safe to use the new slave.
            EcEniSlave newSlave = Device.GetEniManager().CopyEniSlave(slave);
            if (newSlave == null)
                return false;

            if (!thisENISlave.InsertAfterSlave(newSlave, SlavePort.ToEniPortName(childPort), false))
                return false;
            
            return Device.GetEniManager().BuildTreeFromConfig();
        }
        
        [Obsolete("InsertAfterSlave is deprecated, please use AppendSlave3 instead.")]
        internal bool InsertAfterEniSlave(EcEniSlave slave, SlavePort.PortName childPort)
        {
            return this.InsertAfterEniSlaves(new List<EcEniSlave>() { slave }, childPort, null);
        }

        /// <summary>
        /// Checks if slaves can be inserted after the current slave.
        /// </summary>
        /// <returns>True if the insert is possible, otherwise false.</returns>
        [Obsolete("CanInsertAfterSlave is deprecated, please use CanAppendSlaves3 instead.")]
        internal bool CanInsertAfterLegacy()
        {
            return this.IsInsertAfterAllowed();
        }

        internal bool IsInsertAfterAllowed()
        {
            EcEniSlave eniSlave = this.Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return false;

            return eniSlave.CanInsertAfterSlaves();
        }

        /// <summary>
        /// Inserts the given slave after the current slave using the specified port.
        /// </summary>
        /// <param name="newSlave">Slave to insert.</param>
        /// <param name="childPort">Child Port of Slave</param>
        [Obsolete("InsertAfterSlave2 is deprecated, please use AppendSlave3 instead.")]
        public void InsertAfterSlave2(EcSlave newSlave, SlavePort.PortName childPort)
        {
            EcResources.Logger.InternalError.Assert(this.InsertAfterSlaveCore(newSlave, childPort, false),
                string.Format(AppStrings.ResourceStrings.aCp(), this.Address, newSlave.Address));
        }

        /// <summary>
        /// Places a slave at the specified position of the children of this slave.
        /// </summary>
        internal bool InsertSlaveAtIndex(EcSlave slave, int position)
        {
            Device.AddSlave2(slave);

            EcEniSlave oldParent = Device.GetEniManager().FindEniSlave(this);
            if (oldParent == null)
                return false;

            EcEniSlave newInputSlave = Device.GetEniManager().CopyEniSlave(slave);
            if (newInputSlave == null)
                return false;

            // The new slave goes at the given child position, and the document is refreshed before
            // the tree is rebuilt.
            oldParent.GetEniDocument().AttachSlaveAt(oldParent, newInputSlave, position);
            oldParent.GetEniDocument().SetChanged();
            
            return Device.GetEniManager().BuildTreeFromConfig();
        }

        /// <summary>
        /// Inserts the new slaves after this slave using the specified port for the first one.
        /// </summary>
        /// <param name="newSlaves">Slaves to insert</param>
        /// <param name="childPort">Port of the first slave</param>
        /// <param name="projectTemplate">Project template to scan, may be null</param>
        /// <returns>TRUE if the slaves were successfully inserted; FALSE for any error.</returns>
        [Obsolete("InsertAfterSlaves is deprecated, please use AppendSlaves3 instead.")]
        internal bool InsertAfterEniSlaves(List<EcEniSlave> newSlaves, SlavePort.PortName childPort, EcDevice.ProjectTemplate projectTemplate = null)
        {
            Device.SetCaching(EcDevice.ECaching.ENoNotifications);

            List<uint> newModuleIds = new List<uint>();
            EcSlave lastInsertedSlave = this;
            for (int i = 0; i < newSlaves.Count; ++i)
            {
                EcEniSlave newSlave = newSlaves[i];
                // Only the first slave uses the given port; the following slaves let a port be
                // picked.
                SlavePort.PortName comPort = (i == 0 ? childPort : SlavePort.PortName.EPortUndef);

                EcSlave newParent = EcSlave.CreateSlave(Device, newSlave.VendorId, newSlave.ProductCode, newSlave.RevisionNo);
                // InsertAfterSlave2 only asserts on failure and does not stop the loop, so the
                // chain continues even if one insert fails.
                lastInsertedSlave.InsertAfterSlave2(newParent, comPort);

                newModuleIds.Add(newParent.UniqueId);

                // Set reference to new node for next loop
                lastInsertedSlave = newParent;
                
                List<EcEniSlave> containerSlaves;
                List<int> containerPorts;
                if (Device.GetSlaveTopology().GetProductAddons(newSlave, true, out containerSlaves, out containerPorts))
                {
                    EcSlave oldParent = newParent;
                    for (int j = 0; j < containerSlaves.Count; ++j)
                    {
                        EcSlave child = EcSlave.CreateSlave(Device, containerSlaves[j].VendorId, containerSlaves[j].ProductCode, containerSlaves[j].RevisionNo);
                        if (!oldParent.InsertSlaveAtIndex(child, containerPorts[j]))
                            return false;

                        newModuleIds.Add(child.UniqueId);
                        
                        oldParent = child;
                    }
                }
            }
            
            if (projectTemplate != null)
                Device.ProjectTemplateScan(projectTemplate, newModuleIds);
            
            foreach (uint hConstUniqueId in newModuleIds)
            {
                EcSlave deviceUpdate = Device.Children.FirstOrDefault(item => item.UniqueId == hConstUniqueId) as EcSlave;
                if (deviceUpdate != null)
                    Device.GetEniManager().MarkSlaveForUpdate(deviceUpdate);
            }
            
            Device.SetCaching(EcDevice.ECaching.EOff);
            Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Retrieves a list of slaves that are only connected to this slave. These slaves can be removed with this slave.
        /// </summary>
        /// <returns>The list of slaves in an IEnumerable object.</returns>
        [Obsolete("GetSlaveToRemove is deprecated, please do not use it.")]
        public IEnumerable<EcSlave> GetSlaveToRemove()
        {
            EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return null;
            return Device.GetEniManager().ToDeviceSlaves(eniSlave.GetSlaveToRemove());
        }

        /// <summary>
        /// Retrieves a list of slaves that are only connected to this slave. These slaves can be removed with this slave.
        /// </summary>
        /// <returns>True if the list could be retrieved, otherwise false.</returns>
        [Obsolete("GetSlavesToRemove3 is deprecated, please do not use it.")]
        public bool GetSlavesToRemove3(out List<EcSlave> slaves)
        {
            slaves = null;

            EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return false;

            IEnumerable<EcSlave> ecSlaves = Device.GetEniManager().ToDeviceSlaves(eniSlave.GetSlaveToRemove());
            if (ecSlaves == null)
                return false;

            slaves = new List<EcSlave>();
            slaves.AddRange(ecSlaves);

            return true;
        }

        /// <summary>
        /// Helper method to find the slaves of a device for a given list of ENI slaves
        /// </summary>
        private static IEnumerable<EcSlave> FindSlavesByAddress(EcDevice device, IEnumerable<EcEniSlave> eniSlaves)
        {
            if (eniSlaves == null)
                return null;

            List<EcSlave> slaves = new List<EcSlave>();
            foreach (EcEniSlave eniSlave in eniSlaves)
            {
                // Slaves are matched by station address, so duplicate addresses would return the
                // first match.
                EcSlave slave = device.Slaves.FirstOrDefault(item => item.Address == eniSlave.Address);
                if (slave != null)
                    slaves.Add(slave);
            }

            return slaves;
        }

        /// <summary>
        /// Moves the current slave and its children to the specified slave.
        /// </summary>
        /// <param name="dst">The slave where the current slave is to be inserted.</param>
        /// <param name="insert">True, if slaves are inserted before given device, otherwise false, if they are appended.</param>
        /// <param name="skipUpdateDependencies">skip dependency updates which is useful for bulk operations</param>
        /// <returns>True if the slaves are moved, otherwise false.</returns>
        public bool MoveSlave(EcSlave dst, bool insert, bool skipUpdateDependencies = false)
        {
            // The moved object is the device slave of the cut ENI slave; if none matches, the move
            // does not happen.
            EcSlave slave = this.CutUntilCompatibleOwnChild();
            if (slave == null)
                return false;

            if (!(insert ? dst.GetEniSlave().InsertSlaveBefore(slave.GetEniSlave(), false) :
                dst.GetEniSlave().AppendSlave(slave.GetEniSlave(), EcEniSlave.SlavePort.PortName.EPortUndef, false)))
            {
                return false;
            }

            // The moved slave and its target are sent with the move notification in that order.
            this.Device.GetEventNotifier().Notify(NotificationCode.EOnMoveSlave, new List<EcSlave>() { this, dst });

            if (!skipUpdateDependencies)
                this.Device.UpdateDependencies(false);

            return true;
        }

        /// <summary>
        /// Cuts the slave until its compatible own child.
        /// </summary>
        /// <returns>The slave of the cut ENI slave or null.</returns>
        public EcSlave CutUntilCompatibleOwnChild()
        {
            EcEniSlave cutSlave = this.GetEniSlave().CutUntilCompatibleOwnChild();
            return Device.Slaves.FirstOrDefault(item => item.GetEniSlave() == cutSlave);
        }

        /// <summary>
        /// Checks if the copy ebus operation is possible.
        /// </summary>
        /// <returns>True, if the Ebus copy is possible, otherwise false.</returns>
        public bool IsCopyEbusAllowed()
        {
            return this.GetEniSlave().IsCopyEbusAllowed();
        }

        /// <summary>
        /// Checks if the hot connect slave is changeable.
        /// </summary>
        /// <returns>True, if the slave is changeable, otherwise false.</returns>
        public bool IsHotConnectChangable()
        {
            EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return false;

            return eniSlave.IsHotConnectChangable();
        }
        
        /// <summary>
        /// Checks if the hotconnect slave is the head one of a floating group.
        /// </summary>
        /// <returns>True, if the slave is head of a group, other wise false.</returns>
        [Obsolete("IsHeadOfFloatingHcGroup is deprecated, please use IsHeadOfDetachedHcGroup instead.")]
        public bool IsHeadOfFloatingHcGroup()
        {
            EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return false;

            return eniSlave.IsHeadOfFloatingHcGroup();
        }

        /// <summary>
        /// Checks if the hotconnect slave can be removed or not
        /// </summary>
        /// <returns>Removal allowed = true; not allowed = false</returns>
        [Obsolete("IsHcRemovalAllowed is deprecated, please use CanRemove instead.")]
        public bool IsHcRemovalAllowed()
        {
            EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return false;

            return eniSlave.IsHcRemovalAllowed();
        }
        
        /// <summary>
        /// Selects the slaves starting from this slave up to the next group.
        /// </summary>
        /// <returns>The selected slaves.</returns>
        [Obsolete("SelectUntilNextGroup is deprecated, please use CanCreateGroup instead.")]
        public IEnumerable<EcSlave> SelectUntilNextGroup()
        {
            EcEniSlave eniSlave = Device.GetEniManager().FindEniSlave(this);
            if (eniSlave == null)
                return null;

            return FindSlavesByAddress(Device, eniSlave.SelectUntilNextGroup());
        }

        /// <summary>
        /// Enumerates all children of the slave.
        /// </summary>
        /// <returns>Number of slaves located</returns>
        public int EnumerateChildren()
        {
            return this.GetEniSlave().EnumerateChildren();
        }

        /// <summary>
        /// Converts AL status code to literal.
        /// </summary>
        /// <param name="alStatusCode">AL Status code value to convert</param>
        /// <returns>Literal representing the data value</returns>
        public static string ConvertAlStatusCodeToString(uint alStatusCode)
        {
            // The table is loaded on first use and kept for every later call. A missing resource
            // stream returns null and leaves the table unset, so it is tried again next time.
            if (alStatusCodeTable == null)
            {
                Dictionary<uint, string> alStatusCodes = new Dictionary<uint, string>();

                Stream xmlStream = EcResourcesHelper.GetEmbeddedResourceStream(AppStrings.ResourceStrings.iA(), AppStrings.ResourceStrings.aAP());
                if (xmlStream == null)
                    return null;

                try
                {
                    using (XmlReader xmlReader = XmlReader.Create(xmlStream))
                    {
                        xmlReader.MoveToContent();
                        // Each element adds its code and text; empty texts are skipped and the
                        // first text for a code wins.
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                uint nodeNumber = (uint)ValueConverter.ParseUnsigned(xmlReader.GetAttribute(AppStrings.ResourceStrings.aAp()), false);
                                string nodeContent = xmlReader.GetAttribute(AppStrings.ResourceStrings.aAQ());
                                if (String.IsNullOrEmpty(nodeContent) == false && alStatusCodes.ContainsKey(nodeNumber) == false)
                                    alStatusCodes[nodeNumber] = nodeContent.Trim();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore and use the entries read so far
                }

                alStatusCodeTable = alStatusCodes;
            }
            // Codes not in the table fall back to a formatted number string.
            string out_str = String.Format(AppStrings.ResourceStrings.Ux(), alStatusCode);
            if (alStatusCodeTable != null && alStatusCodeTable.ContainsKey(alStatusCode))
                out_str = alStatusCodeTable[alStatusCode];

            return out_str;
        }

        /// <summary>
        /// Updates all slave dependencies.
        /// </summary>
        /// <param name="skipUpdateDependencies">If true the engine dependencies are not recalculated.</param>
        public bool UpdateSlaveDependencies(bool skipUpdateDependencies)
        {
            // The slave is always marked and the document refreshed, even when the update itself
            // is skipped.
            Device.GetEniManager().MarkSlaveForUpdate(this);
            this.GetEniSlave().GetEniDocument().SetChanged();

            if (skipUpdateDependencies)
                return true;

            this.GetEniSlave().GetEniDocument().SetDirty(false);
            
            this.OnUpdateDependency();

            // A slave that is not a child of the device gets no update notification and returns
            // false.
            if (Device.Children.All(child => (child != this)))
                return false;
            Device.GetEventNotifier().Flush();
            return true;
        }


        /// <summary>
        /// Sets the new station address in the sync unit pairs.
        /// </summary>
        /// <param name="newStationAddress"></param>
        private void UpdateSyncUnitAddress(uint newStationAddress)
        {
            // The list is taken before the address changes, because it is matched on the current
            // address.
            List<EcDeviceCfgCyclicTasks.SyncUnitPair> getSyncUnitPairsOfSlave =
                Device.CyclicTasksData.SyncUnitPairs.Where(item => item.SlaveAddress == this.Address).ToList();

            // No match found
            if (getSyncUnitPairsOfSlave.Count == 0)
                return;

            foreach (EcDeviceCfgCyclicTasks.SyncUnitPair syncUnitPair in getSyncUnitPairsOfSlave)
                syncUnitPair.SlaveAddress = newStationAddress;

            Device.CyclicTasksData.Write(Device.CyclicTasksData.MasterSyncUnits, Device.CyclicTasksData.SyncUnitPairs, true);
        }

        #endregion // publics

        #region Internal methods

        /// <summary>
        /// Gets the next power supply slave, searching backwards from this slave.
        /// </summary>
        /// <returns>Power device.</returns>
        internal EcEniSlave FindPowerSupplySlave()
        {
            // The configuration is walked backwards; from this slave's address onwards the first
            // slave with its own power supply is returned, which may be this slave itself.
            IEnumerable<EcEniSlave> list = Device.GetEniManager().GetConfigSynced().GetAllSlaves().Reverse();

            // Gets the reference slave
            bool refDeviceFound = false;
            foreach (EcEniSlave eniSlave in list)
            {
                if (eniSlave.Address == this.Address)
                    refDeviceFound = true;

                if (refDeviceFound && eniSlave.SettingsData.Settings.PowerSupplyUs)
                    return eniSlave;
            }


            return null;
        }

        /// <summary>
        /// Collects the slaves that have the address of the specified slave and the following slaves without own power supply.
        /// </summary>
        /// <param name="eniSlave">Slave to check.</param>
        /// <returns>The list of slaves that belong to this slave.</returns>
        internal List<EcEniSlave> CollectSameAddressChain(EcEniSlave eniSlave)
        {
            List<EcEniSlave> containers = new List<EcEniSlave>();
            // Starts at the first slave with the given address and keeps adding the following
            // slaves that support the feature and have no own power supply; the first one that
            // fails ends the chain.
            foreach (EcEniSlave eniDeviceIterator in Device.GetEniManager().GetConfigSynced().GetAllSlaves())
            {
                if (eniDeviceIterator.Address == eniSlave.Address)
                    containers.Add(eniDeviceIterator);
                else if (containers.Count >= 1)
                {
                    if (eniDeviceIterator.SettingsData.Settings.EtherCatpSupported == true && eniDeviceIterator.SettingsData.Settings.PowerSupplyUs == false)
                        containers.Add(eniDeviceIterator);
                    else
                        return containers;
                }
            }

            return containers;
        }
        #endregion // internals

        #region Defs

        #region ConfigSlave

        /// <summary>
        /// Stores the configuration data of the EtherCAT slave.
        /// </summary>
        [Serializable]
        public class ConfigSlave
        {
            public uint UniqueId { get; set; }
            public string Name { get; set; }
            public uint Address { get; set; }
            public string Type { get; set; }
            public uint VendorId { get; set; }
            public uint ProductCode { get; set; }
            public uint RevisionNo { get; set; }
            public string PortPhysics { get; set; }

            public EcSlaveCfgSettings.SlaveSettings Settings { get; set; }
            public EcSlaveCfgEoe.EoeSettings EoeSettings { get; set; }
            public EcSlaveCfgAoe.AoeSettings AoeSettings { get; set; }
            public List<EcSlaveCfgAoe.InitCmd> AoeInitCmds { get; set; }
            public List<EcSlaveCfgCoe.InitCmd> CoeInitCmds { get; set; }
            public List<EcSlaveCfgSoe.InitCmd> SoeInitCmds { get; set; }
            public List<EcSlaveCfgPdo.Pdo> Pdos { get; set; }
            public List<EcSlaveCfgPdo.SyncUnit> SyncUnits { get; set; }
            public List<EcConfiguration.KeyValue<string, string>> XmlValues { get; set; }

            public EcSlaveCfgDc.DcSettings DcSettings { get; set; }
            public EcSlaveCfgDc.DcSettings2 DcSettings2 { get; set; }

            public EcSlaveCfgMdp.MdpSettings MdpSettings { get; set; }
            public List<EcSlaveCfgMdp.SlotModule> SlotModulePairs { get; set; }

            public List<EcSlaveCfgVariables.ConfigVariable> Variables { get; set; }
            public List<EcSlaveCfgVariables.ConfigAliasVariable> AliasVariables { get; set; }

            public List<EcConfiguration.KeyValue<string, string>> CustomProperties { get; set; }
            public byte[] EsiCache { get; set; }

            /// <summary>
            /// See base class.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return this.Type + AppStrings.ResourceStrings.pB() + this.Address + AppStrings.ResourceStrings.Fw();
            }
        }
        #endregion

        #region SlavePort

        /// <summary>
        /// Defines a slave port in an EtherCAT network.
        /// </summary>
        public class SlavePort
        {
            /// <summary>
            /// Enumerates the port names of an EtherCAT slave.
            /// </summary>
            public enum PortName
            {
                /// <summary>
                /// Port values start at 10 and the backplane is 187; they are cast directly to the
                /// ENI port names, so the numbers must stay equal to those in EcEniSlave.
                /// </summary>
                EPortUndef = -1,
                EPortA = 10,
                EPortB = 11,
                EPortC = 12,
                EPortD = 13,
                EPortBackplane = 187
            }

            /// <summary>
            /// Enumerates the port types of an EtherCAT slave.
            /// </summary>
            public enum PortType
            {
                EUnused = 0,
                EEbus = 1,
                EEthernet = 2,
                EBackplane = 3,
                EHotConnect = 4
            }

            /// <summary>
            /// Retrieves/sets the port name (A, B, C, D, K/Backplane).
            /// </summary>
            public PortName Name { get; set; }

            /// <summary>
            /// Retrieves/sets the port type (Unused, Ebus, Ethernet, Backplane, HotConnect).
            /// </summary>
            public PortType Type { get; set; }

            /// <summary>
            /// Port position of the slave (0/1/2/3)
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// True, if the port is an output port, otherwise false if the port is an input port.
            /// </summary>
            public bool IsOutput { get; set; }

            /// <summary>
            /// Maps the public port names into the ENI equivalents.
            /// </summary>
            /// <param name="name"><see cref="EcSlave.SlavePort.PortName"/></param>
            /// <returns>The ENI port name.</returns>
            internal static EcEniSlave.SlavePort.PortName ToEniPortName(PortName name)
            {
                if (name == PortName.EPortA)
                    return EcEniSlave.SlavePort.PortName.EPortA;
                if (name == PortName.EPortB)
                    return EcEniSlave.SlavePort.PortName.EPortB;
                if (name == PortName.EPortC)
                    return EcEniSlave.SlavePort.PortName.EPortC;
                if (name == PortName.EPortD)
                    return EcEniSlave.SlavePort.PortName.EPortD;
                if (name == PortName.EPortBackplane)
                    return EcEniSlave.SlavePort.PortName.EPortBackplane;
                
                // Any unmapped name, undefined included, becomes the ENI undefined port.
                return EcEniSlave.SlavePort.PortName.EPortUndef;
            }


            /// <summary>
            /// Retrieves the short name of the specified port name.
            /// </summary>
            /// <param name="name"><see cref="EcSlave.SlavePort.PortName"/></param>
            /// <returns>A string representing the specified port name.</returns>
            public static string GetPortShortName(PortName name)
            {
                switch (name)
                {
                    case PortName.EPortA: return AppStrings.ResourceStrings.KW();
                    case PortName.EPortB: return AppStrings.ResourceStrings.Kw();
                    case PortName.EPortC: return AppStrings.ResourceStrings.KX();
                    case PortName.EPortD: return AppStrings.ResourceStrings.Kx();
                    case PortName.EPortBackplane: return AppStrings.ResourceStrings.PV();
                    default: return AppStrings.ResourceStrings.KY();
                }
            }

            /// <summary>
            /// Returns the port name for the specified port short name.
            /// </summary>
            /// <param name="name">Short name for port</param>
            /// <returns>The port name</returns>
            public static PortName ParsePortShortName(string name)
            {
                if (EcResources.Logger.InternalError.AssertArgument(name != null, AppStrings.ResourceStrings.aEt()))
                    return PortName.EPortUndef;
                if (name.Equals(AppStrings.ResourceStrings.KW()))
                    return PortName.EPortA;
                if (name.Equals(AppStrings.ResourceStrings.Kw()))
                    return PortName.EPortB;
                if (name.Equals(AppStrings.ResourceStrings.KX()))
                    return PortName.EPortC;
                if (name.Equals(AppStrings.ResourceStrings.Kx()))
                    return PortName.EPortD;
                if (name.Equals(AppStrings.ResourceStrings.PV()))
                    return PortName.EPortBackplane;
                return PortName.EPortUndef;
            }
        }
        #endregion

        public enum EFeature
        {
            ECoeOnlineOd = 0,
            EAoeOnline = 1,
            EBootstrapOnline = 2,
            EFoeOnline = 3,
            ECoeSdoInfoOnlineSupported = 4,
            ECoeSdoInfoOnlineNotSupported = 5,
            EDcOnline = 6
        }

        /// <summary>
        /// Operations on slaves.
        /// </summary>
        public enum EOperation
        {
            EUnknown = 0,
            ECut,
            ECopySingle,
            ECopyEbus,
            ECopySubTree,
        }

        #endregion
    }
}
