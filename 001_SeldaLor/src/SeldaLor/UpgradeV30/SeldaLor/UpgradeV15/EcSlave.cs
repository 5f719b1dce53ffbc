using System;
using System.Collections.Generic;
using System.Linq;
using Topology;
using App.Outline;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    /// <summary>
    /// A class representing an ethernetCAT slave. 
    /// </summary>
    public class EcSlave : IDisposable
    {
        #region properties

        /// <summary>
        /// The associated Ecat slave of this slave instance.
        /// </summary>
        private global::EcEniEngine.EcEniSlave ecatSlave_;

        /// <summary>
        /// Gets the associated Ecat slave of this slave instance.
        /// </summary>
        /// <returns>The associated Ecat slave.</returns>
        internal global::EcEniEngine.EcEniSlave GetEniSlave()
        {
            return ecatSlave_;
        }
        
        /// <summary>
        /// Gets the associated device of this slave.
        /// </summary>
        /// <value>The associated device.</value>
        public EcDevice Device { get; set; }

        /// <summary>
        /// Gets the custom properties for this slave. Properties can be serialized to xml.
        /// </summary>
        /// <value>A list of custom properties.</value>
        public EcCustomPropertyList CustomProperties { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this instance refer to copy link slave, which means its representing only a template slave.
        /// Only if it is added to the device, the template can be instantiated.
        /// </summary>
        /// <value>
        ///     <c>true</c> if property specfies a template slave; otherwise, <c>false</c>.
        /// </value>
        public bool LinkedCopyLinkSlave
        {
            get { return ecatSlave_ != null ? ecatSlave_.LinkedCopyLinkSlave : false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a sub device.
        /// If true, it is already defined in the ETHERCAT instance.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is sub device; otherwise, <c>false</c>.
        /// </value>
        public bool IsSubDevice
        {
            get { return ecatSlave_ != null ? ecatSlave_.IsSubDevice : false; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is hot connect group master.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is root slave; otherwise, <c>false</c>.
        /// </value>
        public bool IsRootSlave { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is first slave after master.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is first slave after master; otherwise, <c>false</c>.
        /// </value>
        public bool IsFirstSlave { get { return Device.FirstSlave == this; } }
        
        /// <summary>
        /// Gets the features of a slave.
        /// </summary>
        /// <value>A list of features.</value>
        private List<EFeature> supportedFeatures_ { get; set; }

        /// <summary>
        /// Gets the distributed clocks data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The distributed clocks data configuration.</value>
        public EcSlaveCfgDc DcData { get; private set; }

        /// <summary>
        /// Gets the mapping data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The mapping configuration data.</value>
        public EcSlaveCfgMdp MdpData { get; private set; }
        
        /// <summary>
        /// Gets the coe data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The coe configuration data.</value>
        public EcSlaveCfgCoe CoeData { get; private set; }
        
        /// <summary>
        /// Gets the eoe data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The eoe configuration data.</value>
        public EcSlaveCfgEoe EoeData { get; private set; }
        
        /// <summary>
        /// Gets the soe data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The soe configuration data.</value>
        public EcSlaveCfgSoe SoeData { get; private set; }
        
        /// <summary>
        /// Gets the aoe data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The aoe configuration data.</value>
        public EcSlaveCfgAoe AoeData { get; private set; }

        /// <summary>
        /// Gets the settings data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The settings configuration data.</value>
        public EcSlaveCfgSettings SettingsData { get; private set; }
        
        /// <summary>
        /// Gets the pdos data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The pdos configuration data.</value>
        public EcSlaveCfgPdo PdosData { get; private set; }

        /// <summary>
        /// Gets the variables data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The variables configuration data.</value>
        public EcSlaveCfgVariables VariablesData { get; private set; }

        /// <summary>
        /// Gets the xml slave data which wraps the cfgxml configuration data for this slave.
        /// </summary>
        /// <value>The xml slave configuration data.</value>
        public EcSlaveCfgXml XmlSlaveData { get; private set; }
        
        /// <summary>
        /// Gets the parent of this slave, if the value is null, this slave is the first from master.
        /// </summary>
        /// <value>The parent of this slave or null.</value>
        public EcSlave Parent
        {
            get
            {
                // The parent is the slave on port A; with no port A, or nothing connected to it,
                // there is none.
                SlavePort port = Ports.FirstOrDefault(item => item.Name == SlavePort.PortName.EPortA);
                if (port == null)
                    return null;
                return port.ConnectedSlave;
            }
        }

        /// <summary>
        /// Gets the name and device address of this slave.
        /// </summary>
        /// <value>Name and address.</value>
        public string DisplayName
        {
            get
            {
                // Invisible slaves are shown by name only, others by name and address.
                if (SettingsData.Settings.Invisible == true)
                    return string.Format(AppStrings.ResourceStrings.NameToDisplayForInvisibleSlave(), Name);
                else
                    return string.Format(AppStrings.ResourceStrings.NameToDisplay(), Name, Address);
            }
        }
        
        /// <summary>
        /// Gets or sets the name of this slave instance. This is the name listed in the ETHERCAT_CONFIG.xml. If you change the name, the XML is updated.
        /// </summary>
        /// <value>Name of the ecat slave.</value>
        public string Name
        {
            get { return ecatSlave_.Name; }
            set 
            {
                if (ecatSlave_.Name != value)
                {
                    // The name getter reads ecatSlave_, so the new value shows only after the
                    // change record is applied by UpdateDependencies.
                    Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code120, new object[] { UniqueSlaveId, value });
                    Device.UpdateDependencies(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the description of this slave instance. This is what you see in the "Description" tag in the ETHERCAT_CONFIG.xml
        /// </summary>
        /// <value>Description of the ecat slave.</value>
        public string Description
        {
            get { return ecatSlave_.Description; }
        }

        /// <summary>
        /// Gets the hardware type of the slave.
        /// </summary>
        /// <value>Hardware type of the slave.</value>
        public string Type
        {
            get { return ecatSlave_.Type; }
        }

        /// <summary>
        /// Gets the unique slave identifier used for all the update interfaces provided by this class.
        /// </summary>
        /// <value>The unique slave identifier.</value>
        public uint UniqueSlaveId { get; set; }

        /// <summary>
        /// Gets or sets the current bus address of this slave.
        /// </summary>
        /// <value>Ethercat address of the slave.</value>
        public uint Address
        {
            get { return ecatSlave_.Address; }
            set 
            { 
                if (ecatSlave_.Address != value)
                {
                    // do not blindly assign the slave address to the local ECAT address if this is out of range
                    UInt32 iCmdRegionStartAddress = Device.Emi.MasterGrp[AppStrings.ResourceStrings.CmdRegionStartAddress()].GetAsUint32(EcEmiProperty.EObject.EValue);
                    UInt32 iNumOfSlaveAddressesForLocalDevice = Device.Emi.MasterGrp[AppStrings.ResourceStrings.NumOfSlaveAddressesForLocalDevice()].GetAsUint32(EcEmiProperty.EObject.EValue);
                    // A local address range counts only when its size is above 0; an address at or
                    // past start plus size, e.g. 1000 + 16 = 1016 or more, is ignored without a
                    // record.
                    if ((iNumOfSlaveAddressesForLocalDevice > 0u) && (value >= iCmdRegionStartAddress + iNumOfSlaveAddressesForLocalDevice))
                        return;

                    // The address is not set here directly; it is changed through the change log
                    // and the update that follows.
                    Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code121, new object[] { UniqueSlaveId, value });
                    Device.UpdateDependencies(false);
                }
            }
        }
        
        /// <summary>
        /// Gets the etg vendor id of the slave hardware.
        /// </summary>
        /// <value>The vendor id of the slave hardware.</value>
        public uint VendorId
        {
            get { return ecatSlave_.VendorId; }
        }

        /// <summary>
        /// Gets the name of the hw vendor.
        /// </summary>
        /// <value>The name of the hw vendor.</value>
        public string VendorName
        {
            get { return ecatSlave_.VendorName; }
        }

        /// <summary>
        /// Gets the name of the ESI file the slave is generated from.
        /// </summary>
        /// <value>The ESI file name.</value>
        public string EsiFileName
        {
            get { return ecatSlave_.EsiFileName; }
        }

        /// <summary>
        /// Gets the product code of the slave hardware..
        /// </summary>
        /// <value>The product code of the slave hardware.</value>
        public uint ProductCode
        {
            get { return ecatSlave_.ProductCode; }
        }
        
        /// <summary>
        /// Gets the revision number of slave in hex format.
        /// </summary>
        /// <value>The Revision Number as hex value..</value>
        public uint RevisionNo
        {
            get { return ecatSlave_.RevisionNo; }
        }

        /// <summary>
        /// Gets the 16 bit value when the mailbox EEPROM ID register is read.
        /// </summary>
        /// <value>The mailbox EEPROM ID register value. </value>
        public ushort IdentificationValueRegister
        {
            get { return ecatSlave_.IdentificationValueRegister; }
        }

        /// <summary>
        /// Gets a value indicating whether a safety slave was imported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is imported safety slave]; otherwise, <c>false</c>.
        /// </value>
        public bool IsImportedSafetySlave
        {
            get { return ecatSlave_.IsImportedSafetySlave; }
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance has ebus output ports.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has ebus output ports; otherwise, <c>false</c>.
        /// </value>
        public bool HasEbusOutputPorts
        {
            get { return Ports.Any(p => p.Type == SlavePort.PortType.EEbus); }
        }     
                  
        /// <summary>
        /// Gets the a collection of parent links between the ethercat slaves, it contains the list of
        /// possible parent slaves where the current slave can be linked to.
        /// </summary>
        /// <returns>List of ParentLink items.</returns>
        internal IList<global::EcEniEngine.EcEniSlave.ParentLink> GetParentLinks()
        { return ecatSlave_.ParentLinks; }

        /// <summary>
        /// Gets the selected parent link.
        /// </summary>
        /// <returns>The ParentLink item which is currently selected.</returns>
        internal global::EcEniEngine.EcEniSlave.ParentLink GetSelectedParentLink() { return ecatSlave_.SelectedParentLink; }

        public List<SlavePort> Ports { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this slave is disabled.
        /// (refer to EcDevice.DisabledSlave)
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisabled 
        {
            get { return Device.DisabledSlaves.Any(IsMemberOf); }
        }
        #endregion

        /// <summary>
        /// Creats a slave which is initialized by the ecat device with the given configured vendor and product code.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ecatSlave">The ecat slave.</param>
        /// <param name="slaveId">set the given slave id, if null next free id is used.</param>
        internal EcSlave(EcDevice device, global::EcEniEngine.EcEniSlave ecatSlave, UInt32? slaveId)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.SlaveDeviceIsNull()))
                return;

            CustomProperties = new EcCustomPropertyList();

            Device = device;
            // An explicit id is used even if another slave holds it; only null draws the next free
            // id.
            UniqueSlaveId = (slaveId.HasValue) ? slaveId.Value : device.NextUniqueSlaveId;
            supportedFeatures_ = new List<EFeature>();
            Ports = new List<SlavePort>();
            // ReloadFromEni runs Init, which needs Ports, Device and the feature list set first.
            ReloadFromEni(ecatSlave);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>  
        /// Dispose(bool disposing) executes in two distinct scenarios.  
        /// If disposing equals true, the method has been called directly  
        /// or indirectly by a user's code. Managed and unmanaged resources  
        /// can be disposed.  
        /// If disposing equals false, the method has been called by the  
        /// runtime from inside the finalizer and you should not reference  
        /// other objects. Only unmanaged resources can be disposed.  
        /// </summary>  
        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals true, dispose all managed   
            // and unmanaged resources.  
            if (disposing)
            {
                Device = null;
            }
        }
        /// <summary>
        /// Creates a slave by resolving its information from its device description (esi).
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="vendorId">The vendor id of the slave hardware.</param>
        /// <param name="productCode">The product code of the slave hardware.</param>
        /// <param name="revisionNo">The revision number of the slave hardware.</param>
        public static EcSlave CreateSlave(EcDevice device, uint vendorId, uint productCode, UInt32? revisionNo)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.DeviceIsNull()))
                return null;

            //get esi information to create new slave
            global::EcEniEngine.EcEniSlave ecatSlave = device.GetEniEngine().FindEsiSlave(vendorId, productCode, revisionNo);

            return CreateFromEni(device, ecatSlave, null);
        }

        /// <summary>
        /// Creates the slave.
        /// </summary>
        /// <param name="device">The device instance.</param>
        /// <param name="ecatSlave">The slave instance which carries all base information about the device description of this slave.</param>
        /// <param name="slaveId">Set the given slave id, if null next free id is used.</param>
        /// <returns></returns>
        internal static EcSlave CreateFromEni(EcDevice device, global::EcEniEngine.EcEniSlave ecatSlave, UInt32? slaveId = null)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.DeviceIsNull()))
                return null;

            return new EcSlave(device, ecatSlave, slaveId);
        }

        /// <summary>
        /// Gets a default name of the slave.
        /// </summary>
        /// <remarks>Should only be used internally by EcSlave.cs, EcDevice.cs.</remarks>
        static internal string DescribeEniSlave(global::EcEniEngine.EcEniSlave ecatSlave, bool isSubDevice)
        {
            if (!ecatSlave.IsEsiInfoValid)
                return string.Format(AppStrings.ResourceStrings.DefaultSlaveNameWithoutEsi(), ecatSlave.VendorId, ecatSlave.ProductCode, ecatSlave.RevisionNo);
            else if (isSubDevice)
                return string.Format(AppStrings.ResourceStrings.DefaultSlaveName(), ecatSlave.Address, ecatSlave.Type);
            else
                return string.Format(AppStrings.ResourceStrings.DefaultSlaveNameMinimal(), ecatSlave.Address);
        }

        /// <summary>
        /// Determines whether the slave has a default slave name for defined address and it's name.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the slave has a default slave name; otherwise, <c>false</c>.
        /// </returns>
        public bool HasDefaultSlaveName()
        {
            bool isSubDevice = false;
            // The sub device flag is read only when the feature has a value; an empty value counts
            // as false.
            if (!String.IsNullOrEmpty(Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.SubDeviceFeature()].Value))
                isSubDevice = Device.Emi.FeaturesGrp[AppStrings.ResourceStrings.SubDeviceFeature()].GetAsBoolean(EcEmiProperty.EObject.EValue);
            return IsDefaultName(ecatSlave_, isSubDevice);
        }

        /// <summary>
        /// Determines whether the specified ecat slave has default slave name.
        /// </summary>
        /// <remarks>Should only be used internally by EcSlave.cs, EcDevice.cs.</remarks>
        static internal bool IsDefaultName(global::EcEniEngine.EcEniSlave ecatSlave, bool isSubDevice)
        {
            if (EcResources.Logger.InternalError.AssertArgument(ecatSlave != null, AppStrings.ResourceStrings.EcatSlaveIsNull()))
                return false;

            // A name counts as default only when it exactly matches the text DescribeEniSlave
            // builds now, so changed format strings make old default names count as custom.
            return ecatSlave.Name.Equals(DescribeEniSlave(ecatSlave, isSubDevice));
        }

        /// <summary>
        /// Parses the current ports physics for this slave and re-initializes the slave data.
        /// </summary>
        /// <param name="physicsString">The string represenation of one slave physics.</param>
        public void ParsePortPhysics(string physicsString)
        {
            // Init must follow so ports and configuration data match the new physics.
            ecatSlave_.ParsePortPhysics(physicsString);
            // amend slave ports information
            this.Init();
        }

        /// <summary>
        /// Sets the name of the slave.
        /// </summary>
        /// <remarks>Should only be used internally by EcSlave.cs, EcDevice.cs.</remarks>
        internal void SendNameChange(string name)
        {
            Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code120, new object[] { UniqueSlaveId, name });
        }

        /// <summary>
        /// String representation.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return (Type + AppStrings.ResourceStrings.ToStringAt() + Address + AppStrings.ResourceStrings.ToStringEnd());
        }
        
        /// <summary>
        /// Initializes all interface data provides for the ethercat slave. The reference
        /// of interface classes will not change it's only the data that is updated.
        /// </summary>
        public void Init()
        {
            // Ports are rebuilt from the ecat slave, so ConnectedSlave on earlier port objects is
            // lost and Parent stays null until the connections are set again.
            Ports.Clear();

            foreach (var port in ecatSlave_.Ports)
            {
                Ports.Add(new SlavePort() { Index = port.Index, IsOutput = port.IsOutput, Name = (SlavePort.PortName)port.Name, Type = (SlavePort.PortType)port.Type });
            }

            SettingsData = EcSlaveCfgSettings.Create(this);
            DcData = EcSlaveCfgDc.Create(this);
            MdpData = EcSlaveCfgMdp.Create(this);
            CoeData = EcSlaveCfgCoe.Create(this);
            EoeData = EcSlaveCfgEoe.Create(this);
            SoeData = EcSlaveCfgSoe.Create(this);
            AoeData = EcSlaveCfgAoe.Create(this);
            PdosData = EcSlaveCfgPdo.Create(this);
            VariablesData = EcSlaveCfgVariables.Create(this);

            // XmlSlaveData is created and read only under the same flag; if the flag is off it may
            // be null.
            if (global::EcEniEngine.EcEniEngineDefaults.EnableXmlSlaveSupport)
                XmlSlaveData = EcSlaveCfgXml.Create(this);

            // root device will update the data after slaves changed first time
            if (IsRootSlave)
                return;

            OnUpdateDependency();
        }

        /// <summary>
        /// Associates the internal EcatSlave and re-initializes the slave data.
        /// </summary>
        /// <param name="ecatSlave">The esi slave object.</param>
        internal void ReloadFromEni(global::EcEniEngine.EcEniSlave ecatSlave)
        {
            ecatSlave_ = ecatSlave;
          
            Init();
        }

        /// <summary>
        /// Should be called to recreate the settings data from configuration, e.g. if something has changed in the slave representation. 
        /// </summary>
        public void OnUpdateDependency()
        {
            // Settings, PDOs and variables are always read; the protocol data is read only when
            // the ecat slave supports that feature, as Create runs regardless.
            SettingsData.Read();
            if (HasFeature(global::EcEniEngine.EcEniSlave.EFeature.EDc))
              DcData.Read();
            if (HasFeature(global::EcEniEngine.EcEniSlave.EFeature.EMdp))
              MdpData.Read();
            if (HasFeature(global::EcEniEngine.EcEniSlave.EFeature.ECoe))
              CoeData.Read();
            if (HasFeature(global::EcEniEngine.EcEniSlave.EFeature.EEoe))
              EoeData.Read();
            if (HasFeature(global::EcEniEngine.EcEniSlave.EFeature.ESoe))
              SoeData.Read();
            if (HasFeature(global::EcEniEngine.EcEniSlave.EFeature.EAoe))
              AoeData.Read();

            PdosData.Read();
            VariablesData.Read();

            if (global::EcEniEngine.EcEniEngineDefaults.EnableXmlSlaveSupport)
                XmlSlaveData.Read();
        }

        #region operations

        /// <summary>
        /// Determines whether the specified feature is supported.
        /// </summary>
        /// <param name="feature">The e feature item.</param>
        /// <returns>True if slave has feature, otherwise false.</returns>
        public bool IsSupported(EFeature feature)
        {
            return supportedFeatures_.Any(f => f == feature);
        }

        /// <summary>
        /// Sets the given feature support for the slave. 
        /// </summary>
        /// <param name="feature">The ECAT feature</param>
        public void SetSupported(EFeature feature)
        {
            // A feature added twice is stored twice; IsSupported only checks for presence.
            supportedFeatures_.Add(feature);
        }

        /// <summary>
        /// Determines whether the associated ecat slave supports the given feature.
        /// </summary>
        /// <param name="feature">The ecat slave feature.</param>
        /// <returns>True if the ecat slave has the feature, false if not or if no ecat slave is associated.</returns>
        internal bool HasFeature(global::EcEniEngine.EcEniSlave.EFeature feature)
        {
            // No ecat slave means no feature, so OnUpdateDependency then reads only the
            // unconditional data.
            if (ecatSlave_ == null)
                return false;
            return ecatSlave_.IsSupported(feature);
        }

        /// <summary>
        /// Set the parent link between two slaves.
        /// </summary>
        /// <param name="link">The parent link instance.</param>
        internal void ApplyParentLink(global::EcEniEngine.EcEniSlave.ParentLink link)
        {
            // The parent is given by address and port, not by unique id.
            Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code119, new object[] { UniqueSlaveId, link.Slave.Address, (UInt32)link.PortName });
            Device.UpdateDependencies(false);
        }

        /// <summary>
        /// Set the parent link between two slaves.
        /// </summary>
        /// <param name="parentSlave">The parent slave instance.</param>
        /// <param name="parentPort">The parent port instance.</param>
        public void OpChangePreviousSlave(EcSlave parentSlave, SlavePort parentPort)
        {
            Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code119, new object[] { UniqueSlaveId, parentSlave.Address, (UInt32)parentPort.Name });
            Device.UpdateDependencies(false);
        }

        /// <summary>
        /// Determines whether the input port (Fieldbus Input) is of type Ethernet (acc. ESC).
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the input port of this slave is of type Ethernet otherwise, <c>false</c>.
        /// </returns>
        public bool IsInputPortTypeEthernet()
        {
            return ecatSlave_.IsInputPortTypeEthernet();
        }

        /// <summary>
        /// Determines whether the input port (Fieldbus Input) is ebus (acc. ESC).
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the input port of this slave is of type Ebus otherwise, <c>false</c>.
        /// </returns>
        public bool IsInputPortTypeEbus()
        {
            return ecatSlave_.IsInputPortTypeEbus();
        }

        /// <summary>
        /// Determines whether this instance is input port type fast hot connect.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is input port type fast hot connect; otherwise, <c>false</c>.
        /// </returns>
        public bool IsInputPortTypeFastHotConnect()
        {
            return ecatSlave_.IsInputPortTypeFastHotConnect();
        }
        #region port type stuff

        /// <summary>
        /// Returns the port type for the given port.
        /// </summary>
        /// <returns>the ethercat port type.</returns>
        internal global::EcEniEngine.EcEniSlave.SlavePort.PortType PortType(SlavePort.PortName name)
        {
            var port = Ports.FirstOrDefault(p => p.Name == name);
            if (port == null)
                return global::EcEniEngine.EcEniSlave.SlavePort.PortType.EUnused;
            return (global::EcEniEngine.EcEniSlave.SlavePort.PortType)port.Type;
        } 
        #endregion
        #endregion

        #region operations
        #region slave operations
        /// <summary>
        /// <para>Appends EtherCAT slave to slave. </para>
        /// 
        /// <para>If a target slave can be attached, the device is updated
        /// (<see cref="EcDevice.UpdateDependencies"/>).</para>
        /// </summary>
        /// <param name="slave">A pointer to the slave</param>
        /// <param name="tryOnly">True is slave is only checked for insert, false if is is directly inserted</param>
        /// <returns>True if slave added, false on failure</returns>
        public bool AppendSlave(EcSlave slave, bool tryOnly = false)
        {
            // A trial run asks the ecat slave without writing a record; a real run records the
            // append at an undefined port.
            if (tryOnly)
                return ecatSlave_.AppendSlave(slave.ecatSlave_, global::EcEniEngine.EcEniSlave.SlavePort.PortName.EPortUndef, true);
            return AppendSlave(slave, SlavePort.PortName.EPortUndef);
        }

        /// <summary>
        /// Inserts EtherCAT slave before slave.
        /// If a target slave can be inserted, the device is updated (<see cref="EcDevice.UpdateDependencies"/>).
        /// </summary>
        /// <param name="slave">A pointer to the slave.</param>
        /// <param name="tryOnly">True is slave is only checked for insert, false if is is directly inserted</param>
        /// <returns>True if slave inserted, false on failure</returns>
        public bool InsertSlaveBefore(EcSlave slave, bool tryOnly = false)
        {
            if (tryOnly)
                return ecatSlave_.InsertSlaveBefore(slave.ecatSlave_, true);
            // The record holds the new slave's id and identity; the device applies it when
            // updating.
            Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code12, new object[] { UniqueSlaveId, slave.UniqueSlaveId, slave.ecatSlave_.VendorId, slave.ecatSlave_.ProductCode, slave.ecatSlave_.RevisionNo });
            Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Enables the slave and its disabled children.
        /// </summary>
        /// <param name="tryOnly">True if only check if slave can be enabled, false if called enable is sent.</param>
        /// <returns>True if the slave can be or was enabled.</returns>
        public bool EnableSlave(bool tryOnly = false)
        {
            if (tryOnly)
            {
                // Enabling requires some other slave this one can attach to, and that this slave
                // heads a disabled group.
                if (Device.Slaves.FirstOrDefault(IsCompatibleOther) == null)
                    return false;

                // slave can only be enabled if it is disabled
                return Device.DisabledSlaves.FirstOrDefault(IsHeadOf) != null;
            }

            Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code18, new object[] { UniqueSlaveId });
            Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Disables the slave and its children.
        /// </summary>
        /// <param name="tryOnly">True if only check if slave can be disabled, false if device is disabled.</param>
        /// <returns>True if the slave can be or was disabled.</returns>
        public bool DisableSlave(bool tryOnly = false)
        {
            if (tryOnly)
            {
                //slave can be disabled, if it is not disabled
                if (Device.DisabledSlaves.Any(IsMemberOf) == true)
                    return false;

                var tochildren = ecatSlave_.GetSlaveToRemove().ToList();
                // Disabling is refused when it would remove all slaves, e.g. 3 slaves with 3 to
                // remove leaves 0.
                if (Device.Slaves.Count - tochildren.Count <= 0)
                    return false;

                // prevent disable within hc module boundaries
                if (ecatSlave_.IsHeadOfFloatingHcGroup() == true)
                    return false;

                ConfigHandle.EniGroup parenthc = ecatSlave_.GetOwnGroup();
                // Within a hot connect group, disabling is allowed only when the group has one
                // slave or the whole group would go.
                if (parenthc == null || parenthc.GetSlaveCount() == 1 || parenthc.GetSlaveCount() == tochildren.Count)
                    return true;

                return false;
            }

            // The parent id 0 stands for no parent, the same as for the root.
            UInt32 parentId = (Parent != null) ? Parent.UniqueSlaveId : 0;
            Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code17, new object[] { UniqueSlaveId, parentId });
            Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Cuts the target slave and inserts it before or after the source slave.
        /// </summary>
        /// <param name="slaveId">A target slave instance.</param>
        /// <param name="insert">True if slave inserted, false if appended.</param>
        /// <returns>True if cut done, false on failure.</returns>
        public bool CutSlave(UInt32 slaveId, bool insert)
        {
            // The update after the record rebuilds the topology from the log.
            Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code14, new object[] { UniqueSlaveId, slaveId, insert });
            //call update to update the topology, topology needs it's own update method
            Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Copies an ethercat slave and inserts it before or after target slave. This method can copy single slaves, slaves of fieldbus and slaves of fieldbus subtree.
        /// </summary>
        /// <param name="parentSlave">A slave instance target is inserted to or appended.</param>
        /// <param name="slave">A pointer to the slave to copy.</param>
        /// <param name="deviceNr">The DeviceNr of Source slave.</param>
        /// <param name="slaveId">The SlaveId of Source slave.</param>
        /// <param name="slaveCount">The SlaveCount of Source slave.</param>
        /// <param name="operation">The operation for EThernet slaves.</param>
        /// <param name="insert">A true indicates insert the Slave before the TargetSlave, false indicates appending the Slave to the TargetSlave.</param>
        /// <param name="configFile">The copy slave token file data.</param>
        /// <param name="parentPort">Target port used for inserting or appending slaves</param>
        /// <returns>True if copy done, false on failure.</returns>
        public static bool CopySlave(EcSlave parentSlave, EcSlave slave, int deviceNr, UInt32 slaveId, int slaveCount, EOperation operation, bool insert, byte[] configFile, SlavePort.PortName parentPort = SlavePort.PortName.EPortUndef)
        {
            if (EcResources.Logger.InternalError.AssertArgument(parentSlave != null, AppStrings.ResourceStrings.TargetSlaveIsNull()))
                return false;

            if (EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.SlaveIsNull()))
                return false;

            if (EcResources.Logger.InternalError.AssertArgument(slave.ecatSlave_ != null, AppStrings.ResourceStrings.SourceEcatSlaveIsNull()))
                return false;

            global::EcEniEngine.EcEniSlave oper;

            if (operation == EOperation.ECut)
            {
                oper = slave.ecatSlave_.CutUntilCompatibleOwnChild();
            }
            else if (operation == EOperation.ECopySingle)
            {
                oper = slave.ecatSlave_.Copy();
            }
            else if (operation == EOperation.ECopyEbus)
            {
                oper = slave.ecatSlave_.SlaveOpCopyEbus();
            }
            else  // ECopySubTree
            {
                oper = slave.ecatSlave_.SlaveOpCopy();
            }
            int sccount = 0;
            List<EcSlave> SlaveV15List = new List<EcSlave>();
            foreach (var slavev15 in GetSlavesOf(slave.Device, oper))
            {
                SlaveV15List.Add(slavev15);
                // At most slaveCount slaves are taken from the operation result; a count of 0
                // still takes the first slave.
                if (++sccount >= slaveCount)
                    break;
            }

            return CopySlaves(parentSlave, slave.Device, SlaveV15List, deviceNr, insert, configFile, parentPort);
        }

        /// <summary>
        /// Copies a token file with ethercat slaves and inserts it before or after slave. This method can copy single slaves, slaves of fieldbus and slaves of fieldbus subtree.
        /// </summary>
        /// <param name="parentSlave">A slave instance target is inserted to or appended.</param>
        /// <param name="device">The source device instance.</param>
        /// <param name="children">List of slaves to copy.</param>
        /// <param name="deviceNr">The device nr of source slaves.</param>
        /// <param name="insert">A true indicates insert the slave before the target one, false indicates appending the slave to the target one.</param>
        /// <param name="configFile">The config file token data.</param>
        /// <param name="parentPort">Target port used for inserting or appending slaves</param>
        /// <returns>True if copy done, false on failure.</returns>
        public static bool CopySlaves(EcSlave parentSlave, EcDevice device, List<EcSlave> children, int deviceNr, bool insert, byte[] configFile, SlavePort.PortName parentPort = SlavePort.PortName.EPortUndef)
        {
            if (EcResources.Logger.InternalError.AssertArgument(parentSlave != null, AppStrings.ResourceStrings.ParentSlaveIsNull()))
                return false;

            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.SourceDeviceIsNull()))
                return false;

            // The copy-record scan reads children[0], so the list must hold at least one slave; an
            // empty list throws here.
            List<ChangeLog.ChangeRecord> copyRecords = children[0].Device.GetChangeLog().Commands.Where(r => r.Operation == ChangeLog.ChangeKind.Code13 || r.Operation == ChangeLog.ChangeKind.Code27).ToList();
            // If any child already has a CopySlave or StoreRecordKind record in its own change
            // log, the copy is stored as a record (ethernetOperation false); otherwise each
            // configuration is copied directly.
            bool hasCopyRecordInList = children.Any(s => copyRecords.Any(r => s.Device.GetChangeLog().GetGroupId(r) == s.UniqueSlaveId));
            if (hasCopyRecordInList == true)
                return CopySlavesInternal(parentSlave, device, children, deviceNr, insert, configFile, false, parentPort);
            else
                return CopySlavesInternal(parentSlave, device, children, deviceNr, insert, configFile, true, parentPort);
        }
        
        #region slave operation subMethods
        /// <summary>
        /// Copy/Cut subslaves into the network.
        /// </summary>
        /// <param name="parentSlave">The parent slave instance.</param>
        /// <param name="sourceDevice">The source device instance.</param>
        /// <param name="children">The list of children to be copied/cut.</param>
        /// <param name="deviceIdx">The configuration index which is used for slave cfg copy/cut.</param>
        /// <param name="insert">if set to <c>true</c> [insert].</param>
        /// <param name="configFile">The configuration file token byte array.</param>
        /// <param name="ethernetOperation">If true, the configuration of each slave is copied directly; otherwise a copy record is written.</param>
        /// <param name="parentPort">The parent port.</param>
        /// <returns>True on success, false if something failed.</returns>
        internal static bool CopySlavesInternal(EcSlave parentSlave, EcDevice sourceDevice, List<EcSlave> children, int deviceIdx, bool insert, byte[] configFile, bool ethernetOperation, SlavePort.PortName parentPort = SlavePort.PortName.EPortUndef)
        {
            EcDevice targetDevice = parentSlave.Device;
            bool updateDependenciesState = targetDevice.GetEniSlaveLocator().IsLocked();
            // The update lock is raised for the whole loop so the per-slave UpdateDependencies
            // calls run under it; the state held before is restored at the end.
            targetDevice.GetEniSlaveLocator().SetLocked(true);

            // parentId starts at the target slave and is only replaced by a mapped parent when a
            // child's own parent was copied earlier in this loop, so a chain keeps its shape in
            // the target.
            UInt32 parentId = parentSlave.UniqueSlaveId;
            Dictionary<EcSlave, UInt32> slaveIdMap = new Dictionary<EcSlave, uint>();
            foreach (EcSlave slave in children)
            {
                bool bInsert = insert;
                bool config1to1 = true;
                // On insert, a slave whose input port is not E-Bus is not configured one to one;
                // when the first child has an Ethernet input, later E-Bus children are appended to
                // their copied parent instead of inserted.
                if (insert)
                {
                    if (!slave.IsInputPortTypeEbus())
                        config1to1 = false;

                    if (children[0].IsInputPortTypeEthernet())
                    {
                        if (children.IndexOf(slave) > 0)
                        {
                            if (slave.IsInputPortTypeEbus())
                            {
                                bInsert = false;
                                config1to1 = true;
                            }
                        }
                    }
                }

                // slaveIdMap is filled at the end of each pass, so a parent is found only if it
                // precedes its child in the list; children must be ordered parent first.
                if (config1to1 && (slave.Parent != null) && slaveIdMap.ContainsKey(slave.Parent))
                    parentId = slaveIdMap[slave.Parent];

                var copyPortName = SlavePort.PortName.EPortUndef;
                // With no explicit target port, each copy keeps the port its source hangs on at
                // its source parent, so the same branch is rebuilt.
                if (parentPort == SlavePort.PortName.EPortUndef && (slave.Parent != null))
                {
                    var copyFromSourcePort = slave.Parent.Ports.FirstOrDefault(p => p.ConnectedSlave == slave);
                    if (copyFromSourcePort != null)
                        copyPortName = copyFromSourcePort.Name;
                }

                UInt32 typePropertyId = 0;
                // A configuration store id is only needed when copying between devices; 0 means
                // the source is this same device, and CopyConfig then looks the slave up locally.
                if (targetDevice != sourceDevice)
                    typePropertyId = targetDevice.GetConfigurationStore().AddOrGetId(configFile);

                // The new id is read before any record is written, so all records of this pass
                // refer to the same new slave.
                var newSlaveId = targetDevice.NextUniqueSlaveId;
                if (ethernetOperation)
                {
                    // A failed configuration copy returns at once without restoring the update
                    // lock or committing; records already written for earlier children stay in the
                    // log.
                    if (!CopyConfig(targetDevice, parentId, slave.UniqueSlaveId, newSlaveId, bInsert, deviceIdx, typePropertyId))
                        return false;

                    CopyReferenceOperations(slave, targetDevice, newSlaveId, true);
                }
                else
                {
                    targetDevice.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code27, new object[] { parentId, slave.UniqueSlaveId, newSlaveId, bInsert, deviceIdx, typePropertyId, (UInt32)copyPortName });
                }

                // slave name must also be copied, if the name attribute was set in the ETM
                bool copyName = false;
                // The source address is reused only if no target slave has it yet; if it is taken,
                // the name is copied only when it is a default name.
                if (targetDevice.Slaves.All(s => s.Address != slave.Address))
                {
                    targetDevice.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code121, new object[] { newSlaveId, slave.Address });
                }
                else
                    copyName = slave.HasDefaultSlaveName();

                // A name is copied only when no target slave already uses it, so copies never
                // duplicate names.
                if (!copyName)
                {
                    if (targetDevice.Slaves.All(s => !s.Name.Equals(slave.Name)))
                        targetDevice.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code120, new object[] { newSlaveId, slave.Name });
                }

                // Only the first child is attached to the explicit parent port; the others follow
                // their copied parents.
                if (parentPort != SlavePort.PortName.EPortUndef && (children.IndexOf(slave) == 0))
                {
                    targetDevice.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code119, new object[] { newSlaveId, parentSlave.Address, (UInt32)parentPort });
                }

                slave.CustomProperties.SerializeToXml(newSlaveId, targetDevice.GetEniDocument().GetGeneralProperties());

                // When inserting, dependencies are updated only after the last child; when
                // appending, after every child, since later children may need the earlier ones
                // present.
                if (!insert || children.IndexOf(slave) == (children.Count - 1))
                {
                    targetDevice.UpdateDependencies(false);
                }

                slaveIdMap[slave] = newSlaveId;
            }

            // Groups and copy links are rebuilt only after every child has a new id in slaveIdMap,
            // because they refer to several children at once.
            if (ethernetOperation)
            {
                RecreateCopyLinks(targetDevice, children, slaveIdMap, true);
            }

            // The lock is restored before the final update so that UpdateDependencies(true) can
            // take effect.
            targetDevice.GetEniSlaveLocator().SetLocked(updateDependenciesState);
            targetDevice.UpdateDependencies(true);

            targetDevice.GetEniSlaveLocator().SetLocked(updateDependenciesState);
            // Configuration entries added by AddOrGetId that no copy ended up using are dropped
            // before the commit.
            EcDevice.ConfigurationStore.CleanUnusedEntries(targetDevice);
            
            DeviceCommitter.RemoveUnreferencedPdoPairs(targetDevice);
            return true;
        }

        /// <summary>
        /// Copies the config for a given sub-slave from external configuration.
        /// </summary>
        /// <param name="device">The target device instance to create the slave.</param>
        /// <param name="targetSlaveId">The target slave id where to insert/append from source slave.</param>
        /// <param name="sourceSlaveId">The source slave id from which the config will be copied.</param>
        /// <param name="newSlaveId">The new slave id which is target slave id.</param>
        /// <param name="insert">insert == true inserts the copied slave before the target slave, insert == false appends the copied slave after the target slave.</param>
        /// <param name="configIndex">The config file index.</param>
        /// <param name="configTypePropertyId">The config file type property id.</param>
        /// <returns>true if the copy succeeded, false on failure.</returns>
        private static bool CopyConfig(EcDevice device, uint targetSlaveId, uint sourceSlaveId, uint newSlaveId, bool insert, int configIndex, uint configTypePropertyId)
        {            
            var sourcePortName = SlavePort.PortName.EPortUndef;
            global::EcEniEngine.EcEniSlave sourceParentSlave;
            EcSlave targetSlave;

            // A non-zero id means the source lives in a stored external configuration; its ESI
            // data is imported and its slave resolved or appended in this device's configured
            // slaves before it can be attached.
            if (configTypePropertyId != 0)
            {
                EcConfiguration sourceCfg = device.GetConfigurationStore().LoadConfiguration(configTypePropertyId);
                if (sourceCfg == null)
                    return false;
                EcSlave sourceSlave = sourceCfg.Devices[configIndex].Slaves.FirstOrDefault(s => s.UniqueSlaveId == sourceSlaveId);
                if (sourceSlave == null)
                    return false;
                if (sourceSlave.Parent != null)
                {
                    var sourceParentPort = sourceSlave.Parent.Ports.FirstOrDefault(p => p.ConnectedSlave == sourceSlave);
                    if (sourceParentPort != null)
                        sourcePortName = sourceParentPort.Name;
                }

                device.GetEniEngine().CopyModulesCache(sourceSlave.Device.GetEniEngine());
                global::EcEniEngine.EcEniSlave sourceEniSlave = sourceSlave.Device.GetEniEngine().EsiSlaveCache.FindOrgEsiSlave(sourceSlave.ecatSlave_);
                // A UniqueId of 0 marks a slave not yet in the configured list, so it is appended
                // by vendor, product and revision first.
                if (sourceEniSlave.UniqueId == 0)
                    device.GetEniEngine().EsiSlaveCache.FindEsiSlave(sourceEniSlave.VendorId, sourceEniSlave.ProductCode, sourceEniSlave.RevisionNo, true);
                global::EcEniEngine.EcEniSlave sourceParentCfgSlave = device.GetEniEngine().EsiSlaveCache.FindEsiSlaveByContent(sourceEniSlave);

                // If the slave still cannot be found, a copy with its copy links reset is appended
                // under a fresh unique id.
                if (sourceParentCfgSlave == null)
                {
                    var uniqueId = device.GetEniEngine().EsiSlaveCache.NextUniqueId;
                    var copyParentSlave = sourceEniSlave.Copy();
                    copyParentSlave.ResetCopyLinks();
                    sourceParentCfgSlave = device.GetEniEngine().EsiSlaveCache.Add(uniqueId, copyParentSlave);
                }
                sourceParentSlave = sourceParentCfgSlave;
            }
            else
            {
                EcSlave esis = device.Slaves.FirstOrDefault(s => s.UniqueSlaveId == sourceSlaveId);
                if (esis == null)
                    return false;
                sourceParentSlave = esis.ecatSlave_;
            }

            // Target id 0 stands for the root slave, matching the 0u written for the root in the
            // change records.
            targetSlave = (targetSlaveId == 0) ? device.RootSlave : device.Slaves.FirstOrDefault(s => s.UniqueSlaveId == targetSlaveId);
            if (targetSlave == null)
                return false;

            if (insert)
            {
                // Insert is tried before the target first; if that is refused, the copy is
                // inserted after it at the attach port, and if no port fits nothing is recorded,
                // yet true is still returned.
                if (targetSlave.ecatSlave_.InsertSlaveBefore(sourceParentSlave, true))
                {
                    EOperationStackHelper(device, sourceParentSlave, ChangeLog.ChangeKind.Code12, new object[] { targetSlave.IsRootSlave ? 0u : targetSlave.UniqueSlaveId, newSlaveId, sourceParentSlave.VendorId, sourceParentSlave.ProductCode, sourceParentSlave.RevisionNo });
                }
                else
                {
                    var parentPort = ConfigHandle.FindAttachPort(targetSlave.ecatSlave_, sourceParentSlave);
                    if (parentPort != null)
                    {
                        EOperationStackHelper(device, sourceParentSlave, ChangeLog.ChangeKind.Code10, new object[] { targetSlave.IsRootSlave ? 0u : targetSlave.UniqueSlaveId, (UInt32)parentPort.Name, newSlaveId, sourceParentSlave.VendorId, sourceParentSlave.ProductCode, sourceParentSlave.RevisionNo });
                    }
                }
            }
            else
            {
                var parentPortName = SlavePort.PortName.EPortUndef;
                // When appending, the source port is kept only if it is among the target's
                // compatible ports; otherwise the port stays undefined.
                if (sourcePortName != SlavePort.PortName.EPortUndef && ConfigHandle.GetCompatiblePorts(targetSlave.ecatSlave_, sourceParentSlave, true).Any(p => (int)p.Name == (int)sourcePortName))
                {
                    parentPortName = sourcePortName;
                }
                EOperationStackHelper(device, sourceParentSlave, ChangeLog.ChangeKind.Code8, new object[] { targetSlave.IsRootSlave ? 0u : targetSlave.UniqueSlaveId, (UInt32)parentPortName, newSlaveId, sourceParentSlave.VendorId, sourceParentSlave.ProductCode, sourceParentSlave.RevisionNo });
            }
            device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Creates a change log entry for the given kind depending on the given parameters
        /// </summary>
        /// <param name="device">The device instance the change log entry is needed</param>
        /// <param name="consistSlave">The operation source slave</param>
        /// <param name="kind">The change kind</param>
        /// <param name="operation">The change data</param>
        private static void EOperationStackHelper(EcDevice device, global::EcEniEngine.EcEniSlave consistSlave, ChangeLog.ChangeKind kind, object[] operation)
        {
            // A slave with UniqueId 0 is recorded under the kind given; otherwise the kind is
            // swapped for its counterpart (One to Nine, Two to Seven, Five to Eight) and the
            // unique id is added as the last data item. Any other kind with a non-zero id throws
            // KeyNotFoundException.
            if (consistSlave.UniqueId == 0)
            {
                device.GetChangeLog().AddValues(kind, operation);
            }
            else
            {
                var kindMapping = new Dictionary<ChangeLog.ChangeKind, ChangeLog.ChangeKind>() { { ChangeLog.ChangeKind.Code8, ChangeLog.ChangeKind.Code31 }, { ChangeLog.ChangeKind.Code10, ChangeLog.ChangeKind.Code32 }, { ChangeLog.ChangeKind.Code12, ChangeLog.ChangeKind.Code36 } };
                List<object> opList = operation.ToList();
                opList.Add(consistSlave.UniqueId);
                device.GetChangeLog().AddValues(kindMapping[kind], opList.ToArray());
            }
        }

        /// <summary>
        /// Re-creates the hot connect groups and copy links of the copied slaves in the target device.
        /// </summary>
        /// <param name="targetDevice">The target instance</param>
        /// <param name="children">The list of copied slaves</param>
        /// <param name="slaveIdMap">The map of slave id to unique new id</param>
        /// <param name="update">If false the device dependencies are updated afterwards.</param>
        private static void RecreateCopyLinks(EcDevice targetDevice, List<EcSlave> children, Dictionary<EcSlave, UInt32> slaveIdMap, bool update = false)
        {
            // Records are collected in a copy of the log and written back once at the end, and
            // only if at least one group or link was added.
            var list = targetDevice.GetChangeLog().Commands.ToList();
            var groupAdded = false;
            foreach (EcSlave slave in children)
            {
                if (slave.ecatSlave_.IsHeadOfGroup())
                {
                    ConfigHandle.EniGroup ecatSlave = slave.ecatSlave_.GetOwnGroup();
                    if (ecatSlave != null)
                    {
                        EcDeviceCfgGroups.Group hcGroup = EcDeviceCfgGroups.BuildGroup(slave.Device, ecatSlave);
                        // A group is recreated only if every member was copied; its member ids are
                        // then swapped for the new ids, e.g. members {4,7} copied to 12 and 13
                        // become {12,13}.
                        bool updateGroup = hcGroup.Members.Count(m => children.Any(ch => ch.UniqueSlaveId == m)) == hcGroup.Members.Count;
                        if (updateGroup)
                        {
                            UInt32[] newMembers = hcGroup.Members.ToArray();
                            for (int index = 0; index < newMembers.Length; ++index)
                            {
                                EcSlave mapSlave = children.FirstOrDefault(ch => ch.UniqueSlaveId == newMembers[index]);
                                if (mapSlave != null)
                                    hcGroup.Members[index] = slaveIdMap[mapSlave];
                            }
                            list.Add(ChangeLog.CreateEntry(ChangeLog.ChangeKind.Code3, hcGroup));
                            groupAdded = true;
                        }
                    }
                }
            }
            foreach (EcSlave slave in children)
            {
                // A copy link is recreated only when both ends were copied; links to slaves
                // outside the list are dropped.
                foreach (var link in slave.Device.SlaveToSlaveData.CopyLinks)
                {
                    if (link.Src.PhysAddress == slave.Address)
                    {
                        var mapOther = children.FirstOrDefault(ch => ch.Address == link.Dst.PhysAddress);
                        if (mapOther != null)
                        {
                            UInt32 src = slaveIdMap[slave];
                            UInt32 dst = slaveIdMap[mapOther];
                            UInt32 srcBitOffset = link.Src.BitOffset;
                            UInt32 dstBitOffset = link.Dst.BitOffset;
                            UInt32 bitSize = link.BitSize;
                            bool isReadOnlyFromSlaveToSlave = link.IsReadOnly;
                            list.Add(ChangeLog.CreateEntry(ChangeLog.ChangeKind.Code34, new object[] { src, dst, srcBitOffset, dstBitOffset, bitSize, isReadOnlyFromSlaveToSlave }));
                            groupAdded = true;
                        }
                    }
                }
            }
            if (!groupAdded)
                return;
            targetDevice.GetChangeLog().Commands = list;
            if (!update)
                targetDevice.UpdateDependencies(false);
        }

        /// <summary>
        /// Change kinds up to this value describe the topology and are not copied with a slave.
        /// </summary>
        private const int LastTopologyChangeKind = 101;

        /// <summary>
        /// Copies the change log entries of the source slave to the new slave id in the target device.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="newId">The new id.</param>
        /// <param name="update">if set to <c>true</c> [update].</param>
        private static void CopyReferenceOperations(EcSlave source, EcDevice target, UInt32 newId, bool update = false)
        {
            var oplist = target.GetChangeLog().Commands.ToList();
            var copyOp = new List<ChangeLog.ChangeRecord>();
            foreach (var op in source.Device.GetChangeLog().Commands)
            {
                // Only slave-specific records past LastTopologyChangeKind are carried over;
                // parent, name, address and remove records are left out because the copy writes
                // its own.
                if ((int)op.Operation > LastTopologyChangeKind
                    && op.Operation != ChangeLog.ChangeKind.Code119
                    && op.Operation != ChangeLog.ChangeKind.Code120
                    && op.Operation != ChangeLog.ChangeKind.Code121
                    && op.Operation != ChangeLog.ChangeKind.Code122
                    && source.Device.GetChangeLog().GetGroupId(op) == source.UniqueSlaveId)
                    copyOp.Add(op);
            }
            if (copyOp.Count > 0)
            {
                foreach (var op in copyOp)
                {
                    var data = source.Device.GetChangeLog().GetValues(op);
                    // The first data item is taken to be the slave id and is replaced by the new
                    // id; the other items are kept as they are.
                    if (data.Length >= 1)
                    {
                        object[] newData = new object[data.Length];
                        for (int i = 0; i < data.Length; i++)
                            newData[i] = data[i];
                        // Record data with no items has no slave id to replace and is skipped.
                        newData[0] = newId;
                        oplist.Add(ChangeLog.CreateEntry(op.Operation, newData));
                    }
                }
                target.GetChangeLog().Commands = oplist;
                if (!update)
                    target.UpdateDependencies(false);
            }
        }

        #endregion
        #endregion

        #region append slaves

        /// <summary>
        /// Gets a list of the device slaves for the given ecat slave and its children.
        /// </summary>
        /// <param name="device">The device which holds the slaves.</param>
        /// <param name="slave">The ecat slave.</param>
        /// <returns></returns>
        static internal IEnumerable<EcSlave> GetSlavesOf(EcDevice device, global::EcEniEngine.EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.ChildrenDeviceIsNull()))
                return null;
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.ChildrenSlaveIsNull()))
                return null;

            List<global::EcEniEngine.EcEniSlave> children = new List<global::EcEniEngine.EcEniSlave>();

            // collect children ethercat slaves from child slaves.
            slave.CollectChildren(children);

            return MapToSlaves(device, children);
        }

        /// <summary>
        /// Determines whether this slave can append slaves.
        /// </summary>
        /// <returns>
        ///     True if this instance can append slaves; otherwise, false.
        /// </returns>
        public bool CanAppendSlaves()
        {
            return ecatSlave_.CanAppendSlaves();
        }

        /// <summary>
        /// Appends the given slave at the given port from parent slave. This methods does not check if the given slave is compatible with the parent.
        /// This method does update the device representation correctly.
        /// </summary>
        /// <param name="slave">The slave instance to append.</param>
        /// <param name="childPort">The port name of the parent slave where the the child slave is attached to.</param>
        /// <returns>True if succeeded, false else.</returns>
        public bool AppendSlave(EcSlave slave, SlavePort.PortName childPort)
        {
            Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code8, new object[] { IsRootSlave ? 0u : UniqueSlaveId, (uint)childPort, slave.UniqueSlaveId, slave.ecatSlave_.VendorId, slave.ecatSlave_.ProductCode, slave.ecatSlave_.RevisionNo });
            Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Appends the given slave to this instance.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <param name="childPort">The port name of the parent slave where the the child slave is attached to.</param>
        /// <param name="tryOnly">If true, the device dependencies are not updated.</param>
        /// <returns>
        ///   <c>True</c> if succeeded; otherwise, <c>false</c>.
        /// </returns>
        internal bool AppendEniSlave(global::EcEniEngine.EcEniSlave slave, SlavePort.PortName childPort, bool tryOnly = false)
        {
            return AppendEniSlaves(new List<global::EcEniEngine.EcEniSlave> { slave }, childPort, tryOnly);
        }

        /// <summary>
        /// Appends the given slave list one by one.
        /// </summary>
        /// <param name="slaves">The slaves.</param>
        /// <param name="childPort">The port name of the parent slave where the the child slaves are attached to.</param>
        /// <param name="tryOnly">If true, the device dependencies are not updated.</param>
        /// <returns>
        ///     True if succeeded; otherwise, false.
        /// </returns>
        internal bool AppendEniSlaves(List<global::EcEniEngine.EcEniSlave> slaves, SlavePort.PortName childPort, bool tryOnly = false)
        {
            return AppendEniSlavesWithTemplate(slaves, childPort, null, tryOnly);
        }

        /// <summary>
        /// Appends the given slave list one by one.
        /// </summary>
        /// <param name="slaves">The slaves.</param>
        /// <param name="childPort">The port name of the parent slave where the the child slaves are attached to.</param>
        /// <param name="deviceTemplate">The device template instance.</param>
        /// <param name="tryOnly">If true, the device dependencies are not updated.</param>
        /// <returns>
        ///     True if succeeded; otherwise, false.
        /// </returns>
        internal bool AppendEniSlavesWithTemplate(List<global::EcEniEngine.EcEniSlave> slaves, SlavePort.PortName childPort, EcDevice.ProjectTemplate deviceTemplate, bool tryOnly = false)
        {
            global::EcEniEngine.EcEniSlave existingSlave = ecatSlave_;
            UInt32 parentSlaveId = IsRootSlave ? 0 : UniqueSlaveId;
            foreach (var slave in slaves)
            {
                UInt32 slaveId = Device.NextUniqueSlaveId;
                // When port A of the new slave differs in type from the chosen parent port, a
                // matching parent port is looked up; if none is found the given port is kept.
                var ebusPort = slave.Ports.FirstOrDefault(p => p.Name == global::EcEniEngine.EcEniSlave.SlavePort.PortName.EPortA);
                var parentPort = existingSlave.Ports.FirstOrDefault(h => (int)h.Name == (int)childPort);
                if (ebusPort != null && parentPort != null)
                {
                    if (ebusPort.Type != parentPort.Type)
                    {
                        var accepted = ConfigHandle.FindMatchingPort(existingSlave, slave);
                        if (accepted != null)
                            childPort = (SlavePort.PortName)accepted.Name;
                    }
                }

                Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code8, new object[] { parentSlaveId, (UInt32)childPort, slaveId, slave.VendorId, slave.ProductCode, slave.RevisionNo });
                // Each new slave becomes the parent of the next, so the list forms a chain;
                // add-ons are chained after it, but the next slave still hangs on the main slave.
                parentSlaveId = slaveId;
                existingSlave = slave;

                List<global::EcEniEngine.EcEniSlave> addon;
                List<Int32> addonportlist;
                if (Device.GetEniSlaveLocator().GetProductAddons(slave, false, out addon, out addonportlist))
                {
                    for (int i = 0; i < addon.Count; i++)
                    {
                        UInt32 addonslaveId = Device.NextUniqueSlaveId;
                        Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code20, new object[] { parentSlaveId, addonportlist[i], addonslaveId, addon[i].VendorId, addon[i].ProductCode, addon[i].RevisionNo });
                        // Add-ons chain one after another behind their product.
                        parentSlaveId = addonslaveId;
                    }
                }
            }
            if (!tryOnly)
                Device.UpdateDependencies(false);

            return true;
        }

        #endregion

        #region insert slaves
        /// <summary>
        /// Determines whether this instance can insert after slaves.
        /// </summary>
        /// <returns>
        ///     True if this instance can insert after slaves; otherwise, false.
        /// </returns>
        public bool CanInsertAfterSlaves()
        {
            return ecatSlave_.CanInsertAfterSlaves();
        }

        /// <summary>
        /// Inserts the given slave after this slave at the given port.
        /// </summary>
        /// <param name="slave">The slave to insert.</param>
        /// <param name="childPort">The port where the insert is done at.</param>
        /// <returns>True if inserted, false if failed.</returns>
        public bool InsertAfterSlave(EcSlave slave, SlavePort.PortName childPort)
        {
            Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code10, new object[] { IsRootSlave ? 0u : UniqueSlaveId, (uint)childPort, slave.UniqueSlaveId, slave.ecatSlave_.VendorId, slave.ecatSlave_.ProductCode, slave.ecatSlave_.RevisionNo });
            Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Inserts the given slave after this instance.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <param name="plugPort">The port number for plugging in.</param>
        /// <returns>
        ///   <c>True</c> if succeeded; otherwise, <c>false</c>.
        /// </returns>
        internal bool InsertAfterEniSlave(global::EcEniEngine.EcEniSlave slave, SlavePort.PortName plugPort)
        {
            return InsertAfterEniSlaves(new List<global::EcEniEngine.EcEniSlave> { slave }, plugPort, null);
        }

        /// <summary>
        /// Inserts the given list of slaves after the current one with attachment to the current slaves plugPort.
        /// </summary>
        /// <param name="slaves">The slaves to insert.</param>
        /// <param name="plugPort">The port where the insert is done at.</param>
        /// <param name="deviceTemplate">The device template instance.</param>
        /// <returns>True if succeeded, false on failure.</returns>
        internal bool InsertAfterEniSlaves(List<global::EcEniEngine.EcEniSlave> slaves, SlavePort.PortName plugPort, EcDevice.ProjectTemplate deviceTemplate = null)
        {
            UInt32 parentSlaveId = IsRootSlave ? 0 : UniqueSlaveId;
            for (int i = 0; i < slaves.Count; i++)
            {
                var slave = slaves[i];
                // insert plugport for first slave in list
                SlavePort.PortName port = (SlavePort.PortName)(i == 0 ? (int)plugPort : -1);

                UInt32 slaveId = Device.NextUniqueSlaveId;
                Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code10, new object[] { parentSlaveId, (UInt32)port, slaveId, slave.VendorId, slave.ProductCode, slave.RevisionNo });
                parentSlaveId = slaveId;
                // insert addon entries
                List<global::EcEniEngine.EcEniSlave> addon;
                List<Int32> addonportlist;
                if (Device.GetEniSlaveLocator().GetProductAddons(slave, true, out addon, out addonportlist))
                {
                    // Add-ons hang off the slave just inserted and chain behind each other, while
                    // the next slave in the list attaches to the main slave.
                    UInt32 addonParentId = slaveId;
                    for (int addonindex = 0; addonindex < addon.Count; addonindex++)
                    {
                        UInt32 addonslaveId = Device.NextUniqueSlaveId;
                        Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code20, new object[] { addonParentId, addonportlist[addonindex], addonslaveId, addon[addonindex].VendorId, addon[addonindex].ProductCode, addon[addonindex].RevisionNo });
                        addonParentId = addonslaveId;
                    }
                }
            }

            Device.UpdateDependencies(false);
            return true;
        }
        #endregion

        #region hc support methods

        /// <summary>
        /// Gets a collection of slaves which will be removed if direct child is removed.
        /// </summary>
        /// <returns>List of effected slaves or null.</returns>
        public IEnumerable<EcSlave> GetSlaveToRemove()
        {
            return MapToSlaves(Device, ecatSlave_.GetSlaveToRemove());
        }

        /// <summary>
        /// Maps the given ecat slaves to the slaves of the device by their address.
        /// </summary>
        /// <remarks>Should only be used internally by EcSlave.cs.</remarks>
        /// <param name="device">The device.Must not be null.</param>
        /// <param name="children">The children.</param>
        /// <returns>
        ///     List of slave's which are in list, null if no children are given.
        /// </returns>
        static private IEnumerable<EcSlave> MapToSlaves(EcDevice device, IEnumerable<global::EcEniEngine.EcEniSlave> children)
        {
            // A null list stays null; ecat slaves with no device slave at the same address are
            // skipped, not mapped to null.
            if (children == null)
                return null;

            List<EcSlave> slaves = new List<EcSlave>();
            foreach (var child in children)
            {
                // Mapping is by address, so two slaves sharing an address map to the first one.
                var slave = device.Slaves.FirstOrDefault(s => s.ecatSlave_.Address == child.Address);
                if (slave != null)
                    slaves.Add(slave);
            }

            return slaves;
        }

        /// <summary>
        /// Clones the children slaves which start at the cutting point until the last compatible slave in child tree.
        /// </summary>
        /// <returns>The device slave of the first created copy, or null.</returns>
        public EcSlave CutUntilCompatibleOwnChild()
        {
            global::EcEniEngine.EcEniSlave firstSlaveCopyCreated = ecatSlave_.CutUntilCompatibleOwnChild();
            // Returns null when no device slave wraps the created copy, which may be the case
            // until the device is updated.
            return Device.Slaves.FirstOrDefault(s => s.ecatSlave_ == firstSlaveCopyCreated);
        }

        /// <summary>
        /// Determines whether this instance is copy ebus allowed.
        /// </summary>
        /// <returns>
        ///     True if this instance is copy ebus allowed; otherwise, false.
        /// </returns>
        public bool IsCopyEbusAllowed()
        {
            return ecatSlave_.IsCopyEbusAllowed();
        }

        /// <summary>
        /// Determines whether hc region can be removed.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if hc region can be removed; otherwise, <c>false</c>.
        /// </returns>
        public bool IsHcRemovalAllowed()
        {
            return ecatSlave_.IsHcRemovalAllowed();
        }

        /// <summary>
        /// Selects from head slave until the next group head or last slave of platform.
        /// </summary>
        /// <returns>
        /// An IEnumerable object from the root slave to last slave of ebus platform.
        /// </returns>
        public IEnumerable<EcSlave> SelectUntilNextGroup()
        {
            return MapToSlaves(Device, ecatSlave_.SelectUntilNextGroup());
        }

        /// <summary>
        /// Determines whether hc group can be built from a selected slaves between either two group heads or a group head and end of the compatible ebus platform.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is hc group allowed; otherwise, <c>false</c>.
        /// </returns>
        public bool IsHcGroupAllowed()
        {
            return ecatSlave_.IsHcGroupAllowed();
        }

        #endregion

        #region recpartition operation

        /// <summary>
        /// This method readjusts the measurement task grouping.
        /// </summary>
        public int EnumerateChildren()
        {
            return ecatSlave_.EnumerateChildren();
        }

        #endregion

        #region private functions

        /// <summary>
        /// Ensures that this instance is a member of the specified disabled slave.
        /// </summary>
        /// <param name="slaveInfo">The list of disabled children.</param>
        /// <returns>True if contains slave, false else.</returns>
        private bool IsMemberOf(EcDevice.DisabledSlave slaveInfo)
        {
            return slaveInfo.Members.Contains(this);
        }

        /// <summary>
        /// Ensures that the other slave is not this instance BUT compatible.
        /// </summary>
        /// <param name="other">The other slave.</param>
        /// <returns>True if the other slave is compatible, false else.</returns>
        private bool IsCompatibleOther(EcSlave other)
        {
            // FindAttachPort is given the other slave first, as the parent this slave would attach
            // to.
            return other != this && ConfigHandle.FindAttachPort(other.ecatSlave_, ecatSlave_) != null;
        }

        /// <summary>
        /// Ensures that this instance is the head of the specified disabled slave.
        /// </summary>
        /// <param name="slaveInfo">The list of disabled children.</param>
        /// <returns>True if this is the head slave, false else.</returns>
        private bool IsHeadOf(EcDevice.DisabledSlave slaveInfo)
        {
            return slaveInfo.Head == this;
        }

        #endregion

        #endregion

        #region public types

        /// <summary>
        /// Represents a bus coupler port from the slave including its name, type, index and connected slave if available.
        /// </summary>
        public class SlavePort
        {
            /// <summary>
            /// The known port names.
            /// </summary>
            public enum PortName
            {
                /// <summary>
                /// Undefined port.
                /// </summary>
                EPortUndef = -1,
                /// <summary>
                /// A port (acc. firmware equals to 10)
                /// </summary>
                EPortA = 10,
                /// <summary>
                /// B port (acc. firmware equals to 11)
                /// </summary>
                EPortB = 11,
                /// <summary>
                /// C port (acc. firmware equals to 12)
                /// </summary>
                EPortC = 12,
                /// <summary>
                /// D port (acc. firmware equals to 13)
                /// </summary>
                EPortD = 13,
                /// <summary>
                /// Backplane port.
                /// </summary>
                EPortBackplane = 187,
            }
            /// <summary>
            /// The known port types.
            /// </summary>
            public enum PortType
            {
                /// <summary>
                /// Port is unused (acc. firmware equals to 0)
                /// </summary>
                EUnused = 0,
                /// <summary>
                /// Port is type EBus (E-Bus) (acc. firmware equals to 1)
                /// </summary>
                EEbus = 1,
                /// <summary>
                /// Port is type Ethernet (acc. firmware equals to 2)
                /// </summary>
                EEthernet,
                /// <summary>
                /// Port is type backplane
                /// </summary>
                EBackplane,
                /// <summary>
                /// Port is type hot connect
                /// </summary>
                EHotConnect,
            }

            /// <summary>
            /// Gets or sets the name of the port from <see cref="T:EcSlave.PortName"/>.
            /// </summary>
            /// <value>
            /// An int value from <see cref="T:EcSlave.PortName"/>.
            /// </value>
            public PortName Name { get; set; }

            /// <summary>
            /// Gets or sets the type of the port from <see cref="T:EcSlave.PortType"/>.
            /// </summary>
            /// <value>
            /// An int value from <see cref="T:EcSlave.PortType"/>.
            /// </value>
            public PortType Type { get; set; }

            /// <summary>
            /// Gets or sets the index of the port.
            /// </summary>
            /// <value>
            /// The port index number.
            /// </value>
            public int Index { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the port is an output port.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is output; otherwise, <c>false</c>.
            /// </value>
            public bool IsOutput { get; set; }

            /// <summary>
            /// Gets or sets the connected slave.
            /// </summary>
            /// <value>
            /// The slave instance which is attached to this port.
            /// </value>
            public EcSlave ConnectedSlave { get; set; }
            #region port naming helpers

            /// <summary>
            /// Converts the port name to the port name of the ecat slave.
            /// </summary>
            /// <param name="name">The port name.</param>
            /// <returns>The converted port name.</returns>
            static internal global::EcEniEngine.EcEniSlave.SlavePort.PortName ToEniPortName(PortName name)
            {
                // Port names with no match, including EPortUndef, map to the undefined port.
                switch (name)
                {
                    case PortName.EPortA:
                        return global::EcEniEngine.EcEniSlave.SlavePort.PortName.EPortA;
                    case PortName.EPortB:
                        return global::EcEniEngine.EcEniSlave.SlavePort.PortName.EPortB;
                    case PortName.EPortC:
                        return global::EcEniEngine.EcEniSlave.SlavePort.PortName.EPortC;
                    case PortName.EPortD:
                        return global::EcEniEngine.EcEniSlave.SlavePort.PortName.EPortD;
                    case PortName.EPortBackplane:
                        return global::EcEniEngine.EcEniSlave.SlavePort.PortName.EPortBackplane;
                }
                return global::EcEniEngine.EcEniSlave.SlavePort.PortName.EPortUndef;
            }

            /// <summary>
            /// Gets the name of the port.
            /// </summary>
            /// <param name="name">The port position.</param>
            /// <returns>The external name of the port.</returns>
            static public string GetPortShortName(PortName name)
            {
                switch (name)
                {
                    case PortName.EPortA:
                        return AppStrings.ResourceStrings.PortPositionStringA();
                    case PortName.EPortB:
                        return AppStrings.ResourceStrings.PortPositionStringB();
                    case PortName.EPortC:
                        return AppStrings.ResourceStrings.PortPositionStringC();
                    case PortName.EPortD:
                        return AppStrings.ResourceStrings.PortPositionStringD();
                    case PortName.EPortBackplane:
                        return AppStrings.ResourceStrings.PortPositionStringBackplane();
                }
                return AppStrings.ResourceStrings.PortPositionStringUndefined();
            }
            /// <summary>
            /// Parses the name of the port from its external name.
            /// </summary>
            /// <param name="name">A string with the external name of the port.</param>
            /// <returns>The port from <see cref="T:EcSlave.PortName"/>.</returns>
            static public PortName ParsePortShortName(string name)
            {
                // Matching is exact and case-sensitive against the resource strings; any other
                // text gives EPortUndef.
                if (name.Equals(AppStrings.ResourceStrings.PortPositionStringA()))
                    return PortName.EPortA;
                else if (name.Equals(AppStrings.ResourceStrings.PortPositionStringB()))
                    return PortName.EPortB;
                else if (name.Equals(AppStrings.ResourceStrings.PortPositionStringC()))
                    return PortName.EPortC;
                else if (name.Equals(AppStrings.ResourceStrings.PortPositionStringD()))
                    return PortName.EPortD;
                else if (name.Equals(AppStrings.ResourceStrings.PortPositionStringBackplane()))
                    return PortName.EPortBackplane;
                else
                    return PortName.EPortUndef;
            }
            #endregion
        }

        /// <summary>
        /// Represents an ethercat feature a slave can have.
        /// </summary>
        public enum EFeature
        {
            /// <summary>
            /// Coe online object dictionary support.
            /// </summary>
            ECoeOnlineOd,
            /// <summary>
            /// Aoe online support.
            /// </summary>
            EAoeOnline,
            /// <summary>
            /// Bootstrap online support.
            /// </summary>
            EBootstrapOnline,
            /// <summary>
            /// Foe online support.
            /// </summary>
            EFoeOnline,
            /// <summary>
            /// Coe SDO Information online support.
            /// </summary>
            ECoeSdoInfoOnlineSupported,
            /// <summary>
            /// Coe SDO Information online not supported.
            /// </summary>
            ECoeSdoInfoOnlineNotSupported,
            /// <summary>
            /// Distributed clocks supported.
            /// </summary>
            EDcOnline
        }

        /// <summary>
        /// Represents the different rearrangements slaves can have.
        /// </summary>
        public enum EOperation
        {
            /// <summary>
            /// Operation is unknown.
            /// </summary>
            EUnknown,
            /// <summary>
            /// Cuts a slave and all its actually connected fb/ebus children from its parent.
            /// </summary>
            ECut,
            /// <summary>
            /// Copies a slave w/o fb/ebus children.
            /// </summary>
            ECopySingle,
            /// <summary>
            /// Copies a slave with fb/ebus tree.
            /// </summary>
            ECopyEbus,
            /// <summary>
            /// Copies a sub tree which contains at least one ethernet slaves and its fb children.
            /// </summary>
            ECopySubTree
        }

        #endregion
    }
}
