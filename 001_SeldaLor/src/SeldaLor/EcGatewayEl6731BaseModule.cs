using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SeldaLor
{
    /// <summary>
    /// EtherCAT Box Module: EL6731-0010 Base class
    /// </summary>
    public class EcGatewayEl6731BaseModule : EcGatewaySlave
    {
        /*************/
        /* variables */
        /*************/
        /// <summary>
        /// List of parameters for the module after some modifications 
        /// (i.e configuration changes)
        /// </summary>
        public List<EcEniEngine.EcEniGatewayEl6731BaseSlave.El6731SlavePrmData> PrmData
        {
            get;
            set;
        }

        /*************/
        /*	details  */
        /*************/
        /// <summary>
        /// Constructor of EcGatewayEl6731BaseModule class
        /// </summary>
        /// <param name="gateway">The gateway of module</param>
        protected EcGatewayEl6731BaseModule(EcGatewayEl6731Base gateway)
            : base(gateway)
        {
            Name = EcResources.LangResources.TreeEL6731Module;
            PrmData = new List<EcEniEngine.EcEniGatewayEl6731BaseSlave.El6731SlavePrmData>();
        }

        /// <summary>
        /// Override method to deliver a suitable string
        /// </summary>
        /// <returns>Modified string</returns>
        public override String ToString()
        {
            if (CatalogDevice == null)
            {
                return Name;
            }
            else
            {
                return CatalogDevice.Name;
            }
        }

        /// <summary>
        /// Helper method to generate the tree name
        /// (i.e. for uniqueness with gateway number and slave's name)
        /// </summary>
        /// <returns>Modified tree name with gateway number and slave's name</returns>
        public override String ToTreeName()
        {
            // the type: the gateway's name should have a fixed order
            return EcResources.LangResources.TreeGateway + UniqueId + EcResources.LangResources.TextAccessSplitter + ((CatalogDevice != null) ? CatalogDevice.Name : Name);
        }

        /// <summary>
        /// Reads the Od entries
        /// </summary>
        /// <returns>OD entries or null</returns>
        public override List<EcEniEngine.EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            // The engine's process image device is the source; this wrapper holds no OD entries of
            // its own.
            EcEniEngine.EcEniGatewayDevice engineDevice = Gateway.GetProcessImageDevice(this);
            if (engineDevice != null)
            {
                return engineDevice.ReadOdEntries();
            }

            // Null means the gateway has no process image device for this module.
            return null;
        }

        /// <summary>
        /// Write the Od entries and update the slave & parameters afterwards
        /// </summary>
        /// <param name="entries">OD entries</param>        
        /// <param name="skipUpdateDependencies">If true let the device and its slaves which depend on this device remain untouched</param>
        /// <returns>True if Od entries were written successfully or false</returns>
        public override bool WriteOdEntries(List<EcEniEngine.EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // Only the El6731 module engine type can take the write; any other device type returns
            // false with nothing written.
            EcEniEngine.EcEniGatewayEl6731Module engineModule = Gateway.GetProcessImageDevice(this) as EcEniEngine.EcEniGatewayEl6731Module;
            if (engineModule == null)
            {
                return false;
            }

            // write Od entries
            if (!engineModule.WriteOdEntries(entries))
            {
                return false;
            }

            // The module takes the engine's list itself, not a copy, so the wrapper and the engine
            // hold the same entries.
            PrmData = engineModule.PrmData;
            // Dependencies are updated only after a successful write, and the result of that
            // update becomes the return value.
            return Gateway.UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Method to read the members of parent
        /// and set while converting it to consume processimage data
        /// </summary>
        /// <param name="parentSlave">the parent slave node of module</param>
        /// <param name="configPrmData">the configured prm data</param>
        public void LoadCatalogData(EcGatewayEl6731BaseSlave parentSlave, string[] configPrmData = null)
        {
            // Without an El6731 catalog device no prm data or PDOs are produced.
            EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice device = CatalogDevice as EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice;
            if (device == null)
            {
                return;
            }

            // generate from gsd
            if (parentSlave.GsdContent != null)
            {
                // PrmData is rebuilt from the slave's file only when the parent has one; otherwise
                // the old values are kept.
                PrmData.Clear();
                PrmData.AddRange(EcEniEngine.EcEniGatewayEl6731Base.GetPrmDataOfModule(parentSlave.GsdContent, device));
                // copy values only if both array sizes are equal
                if (configPrmData != null && PrmData.Count == configPrmData.Length)
                {
                    // Values are copied by position, and only when the counts match, so a list
                    // saved for a different module layout is not applied.
                    for (int i = 0; i < PrmData.Count; i++)
                    {
                        PrmData[i].Value = configPrmData[i];
                    }
                }
            }
            // call the base converting methods
            List<EcEniEngine.EcEniSlavePdo.Pdo> engPdos = EcEniEngine.EcEniGatewayEl6731Base.GetPdosOfModule(parentSlave.Gateway.Slave.EniSlave, parentSlave.Name, device);
            foreach (EcEniEngine.EcEniSlavePdo.Pdo dataPdo in engPdos)
            {
                Pdos.Add(SeldaLor.EcSlaveCfgPdo.ConvertPdo(dataPdo));
            }
        }
    }

    /// <summary>
    /// EtherCAT Box Module: EL6731
    /// </summary>
    public class EcGatewayEl6731Module : EcGatewayEl6731BaseModule
    {
        /// <summary>
        /// Class that helps serialize the EL6731 module
        /// </summary>
        public class El6731ConfigModule
        {
            /// <summary>
            /// Mandatory unique id
            /// </summary>
            public uint UniqueId { get; set; }
            /// <summary>
            /// Name of the module
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Unique module index
            /// </summary>
            public uint ModuleIndex { get; set; }
            /// <summary>
            /// List with configured prm data
            /// </summary>
            public string[] PrmDataValuesAsString { get; set; }
        }

        /*************/
        /*	details  */
        /*************/
        /// <summary>
        /// Constructor of EcGatewayEl6731Module class
        /// </summary>
        /// <param name="gateway">The gateway of module</param>
        public EcGatewayEl6731Module(EcGatewayEl6731 gateway)
            : base(gateway)
        {
            Name = EcResources.LangResources.NewEl6731Module;
        }

        /// <summary>
        /// Serialize the module
        /// </summary>
        /// <returns>Serialized object instance</returns>
        public override object Serialize()
        {
            // Unlike the EL6731-0010 module, this type also stores its prm data values. Note that
            // Deserialize below never restores them.
            El6731ConfigModule data = new El6731ConfigModule();
            data.UniqueId = UniqueId;
            data.Name = Name;
            // module index
            EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice device = CatalogDevice as EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice;
            if (device != null)
            {
                data.ModuleIndex = device.ModuleIndex;
            }

            // prm data values
            data.PrmDataValuesAsString = PrmData
                .Select((prm) => prm.Value)
                .ToArray();
            return data;
        }

        /// <summary>
        /// Deserialize the module
        /// </summary>
        /// <param name="data">Serialized object instance</param>
        public override void Deserialize(object data)
        {
            El6731ConfigModule module = data as El6731ConfigModule;
            if (module == null)
            {
                return;
            }
            // make sure gateway engine instance is correct
            if (!(Gateway.EniGateway is EcEniEngine.EcEniGatewayEl6731))
            {
                // Data saved for a different gateway kind is ignored.
                return;
            }

            // unique id
            UniqueId = module.UniqueId;
            // name
            Name = module.Name;
        }
    }

    /// <summary>
    /// EtherCAT Box Module: EL6731-0010 Base class
    /// </summary>
    public class EcGatewayEl6731BaseSlave : EcGatewaySlave
    {
        /// <summary>
        /// Settings e.g. for Gateway Firmware
        /// </summary>
        public class El6731SlaveSettings
        {
            /// <summary>
            /// Station number for Bus Gateway
            /// </summary>
            public ushort StationNo { get; set; }
            /// <summary>
            /// GSD file content
            /// </summary>
            public string GsdFile { get; set; }
            /// <summary>
            /// Ident number
            /// </summary>
            public uint IdentNo { get; set; }
            /// <summary>
            /// Max. length for diagnostics
            /// </summary>
            public byte MaxDiagDataLength { get; set; }
            /// <summary>
            /// Max. length for module data and I/O
            /// </summary>
            public byte MaxChannelDataLength { get; set; }
            /// <summary>
            /// Timeout for C1 communication
            /// </summary>
            public ushort C1Timeout { get; set; }
            /// <summary>
            /// GSD file content with parameters
            /// </summary>
            public byte[] GsdContent { get; set; }
            /// <summary>
            /// Number of bits by which automatically created 
            /// input objects should be shifted.
            /// </summary>
            public sbyte ChangeOfDpInputs { get; set; }
        }

        /*************/
        /* variables */
        /*************/
        /// <summary>
        /// Settings of the slave
        /// </summary>
        public El6731SlaveSettings Settings
        {
            get;
            set;
        }

        /// <summary>
        /// List of modules belonging to the slave
        /// </summary>
        public List<EcEniEngine.EcEniGatewayEl6731BaseSlave.El6731SlaveModule> Modules
        {
            get;
            set;
        }

        /// <summary>
        /// List of modules read from catalog (i.e. with id name and so on)
        /// </summary>
        public List<EcEniEngine.EcEniGateway.CatalogDevice> CatalogDevices
        {
            get;
            set;
        }

        /// <summary>
        /// List of parameters for the slave after some modifications 
        /// (i.e configuration changes)
        /// </summary>
        public List<EcEniEngine.EcEniGatewayEl6731BaseSlave.El6731SlavePrmData> PrmData
        {
            get;
            set;
        }

        /// <summary>
        /// Content of the GSD file of the slave
        /// </summary>
        public EcEniEngine.EcGsdFile GsdContent
        {
            get;
            set;
        }

        /// <summary>
        /// Checks whether the catalog device is the primary variant
        /// </summary>
        /// <returns>True if the catalog device id matches the primary variant</returns>
        internal bool IsPrimaryVariant()
        {
            // Both variant checks are false while no catalog device is set.
            return CatalogDevice != null && CatalogDevice.Id.Equals(EcResources.LangResources.DeviceIdPrimaryVariant);
        }

        /// <summary>
        /// Checks whether the catalog device is the secondary variant (slave without GSD file)
        /// </summary>
        /// <returns>True if the catalog device id matches the secondary variant</returns>
        internal bool IsSecondaryVariant()
        {
            return CatalogDevice != null && CatalogDevice.Id.Equals(EcResources.LangResources.DeviceIdSecondaryVariant);
        }

        /*************/
        /*	details  */
        /*************/
        /// <summary>
        /// Constructor of EcGatewayEl6731BaseSlave class
        /// </summary>
        /// <param name="gateway">The gateway of slave</param>
        protected EcGatewayEl6731BaseSlave(EcGatewayEl6731Base gateway)
            : base(gateway)
        {
            Name = EcResources.LangResources.TreeEL6731Slave;
            Settings = new El6731SlaveSettings();
            Modules = new List<EcEniEngine.EcEniGatewayEl6731BaseSlave.El6731SlaveModule>();
            PrmData = new List<EcEniEngine.EcEniGatewayEl6731BaseSlave.El6731SlavePrmData>();
            CatalogDevices = new List<EcEniEngine.EcEniGateway.CatalogDevice>();
        }

        /// <summary>
        /// Override method to deliver a suitable string
        /// </summary>
        /// <returns>Modified string</returns>
        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Helper method to generate the tree name
        /// (i.e. for uniqueness with gateway number and slave's name)
        /// </summary>
        /// <returns>Modified tree name with gateway number and slave's name</returns>
        public override String ToTreeName()
        {
            // the type: the gateway's name should have a fixed order
            return EcResources.LangResources.TreeEL6731 + UniqueId + EcResources.LangResources.TextAccessSplitter + Name;
        }

        /// <summary>
        /// Reads the Od entries
        /// </summary>
        /// <returns>OD entries or null</returns>
        public override List<EcEniEngine.EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            EcEniEngine.EcEniGatewayDevice engineDevice = Gateway.GetProcessImageDevice(this);
            if (engineDevice != null)
            {
                return engineDevice.ReadOdEntries();
            }

            return null;
        }

        /// <summary>
        /// Write the Od entries and update the slave & parameters afterwards
        /// </summary>
        /// <param name="entries">OD entries</param>        
        /// <param name="skipUpdateDependencies">If true let the device and its slaves which depend on this device remain untouched</param>
        /// <returns>True if Od entries were written successfully or false</returns>
        public override bool WriteOdEntries(List<EcEniEngine.EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // Only the El6731 slave engine type is accepted; on any other type nothing is written
            // and the result is false.
            EcEniEngine.EcEniGatewayEl6731BaseSlave engineSlave = Gateway.GetProcessImageDevice(this) as EcEniEngine.EcEniGatewayEl6731BaseSlave;
            if (engineSlave == null)
            {
                return false;
            }

            // write Od entries
            if (!engineSlave.WriteOdEntries(entries))
            {
                return false;
            }

            // update members
            Settings.StationNo = engineSlave.Settings.StationNo;
            // Each field is copied one by one into the existing Settings object instead of
            // replacing it, so any reference already held to Settings stays current.
            Settings.GsdFile = engineSlave.Settings.GsdFile;
            Settings.IdentNo = engineSlave.Settings.IdentNo;
            Settings.MaxDiagDataLength = engineSlave.Settings.MaxDiagDataLength;
            Settings.MaxChannelDataLength = engineSlave.Settings.MaxChannelDataLength;
            Settings.C1Timeout = engineSlave.Settings.C1Timeout;
            Settings.GsdContent = engineSlave.Settings.GsdContent;
            Settings.ChangeOfDpInputs = engineSlave.Settings.ChangeOfDpInputs;
            // Prm data and the parsed file are shared by reference with the engine slave.
            PrmData = engineSlave.PrmData;
            GsdContent = engineSlave.GsdContent;
            // Dependent devices are refreshed only after every member has been copied, so they see
            // the new settings.
            return Gateway.UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Override method to get the supported od actions
        /// </summary>
        /// <returns>OD action array or null</returns>
        public override EcEniEngine.EcEniGatewayDevice.OdAction[] GetOdActions()
        {
            EcEniEngine.EcEniGatewayEl6731BaseSlave gwSlave = Gateway.GetProcessImageDevice(this) as EcEniEngine.EcEniGatewayEl6731BaseSlave;
            if (gwSlave == null)
            {
                return null;
            }

            // read and return them
            return gwSlave.GetOdActions();
        }

        /// <summary>
        /// Read collection of modules from catalog (i.e. read out catalog item)
        /// </summary>
        public void LoadCatalogData()
        {
            // catalog device
            if (CatalogDevice == null)
            {
                // When no device is set, the first catalog device of the EL6731-0010 group is
                // used, which can still be null if that group is empty.
                CatalogDevice = Gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => device.Group.Name.Equals(EcResources.LangResources.DeviceGroupEl67310010));
            }

            // The secondary variant has no device file, so fixed defaults and generated modules
            // take its place. PrmData and GsdContent are left untouched here.
            if (IsSecondaryVariant())
            {
                // standard settings for groups
                Settings.IdentNo = 0x95Fu;
                Settings.MaxDiagDataLength = 244;
                Settings.MaxChannelDataLength = 240;
                Settings.C1Timeout = 1000;

                // Modules are cleared before generating them, so repeated loads do not duplicate
                // entries.
                Modules.Clear();
                // add all modules for this group
                EcEniEngine.EcEniGatewayEl67310010.GenerateModulesOfNoGsdSlave(Name,Modules);
                CatalogDevices = EcEniEngine.EcEniGatewayEl6731Base.CreateCatalogModulesOfSlave(Name, Modules);
                return;
            }

            // A slave with no device file content keeps its current modules and settings.
            if (Settings.GsdContent == null)
            {
                return;
            }

            // create gsd instance
            EcEniEngine.EcGsdFile gsdFile;
            string resultString;
            if (!EcEniEngine.EcGsdFile.Parse(Settings.GsdContent, out gsdFile, out resultString))
            {
                // A file that fails to parse is reported through the engine, and all existing
                // settings, modules and prm data stay as they were.
                Gateway.Slave.EniSlave.Device.AppInstance.EniEngine.Notify(EcEniEngine.EcEniEngineCode.EcEcatGatewayModuleAddSlaveCannotLoadGsdFile,
                    Gateway.Slave.Name, EcResources.LangResources.ErrorOccured, resultString);
                return;
            }

            Settings.IdentNo = gsdFile.IdentNumber;
            Settings.MaxDiagDataLength = gsdFile.MaxDiagDataLen;
            // The maximum channel data length is taken from the file's initiate PDU length.
            Settings.MaxChannelDataLength = gsdFile.MaxInitiatePduLength;
            // A response timeout of 0 in the file falls back to 1000, the same default the
            // secondary variant uses.
            Settings.C1Timeout = (gsdFile.C1ResponseTimeout > 0) ? gsdFile.C1ResponseTimeout : (ushort)1000;
            Modules.Clear();

            // add all modules from the gsd
            foreach (EcEniEngine.EcGsdFile.Module gsdModule in gsdFile.Modules)
            {
                EcEniEngine.EcEniGatewayEl6731BaseSlave.El6731SlaveModuleGsd el6731GsdModule = new EcEniEngine.EcEniGatewayEl6731BaseSlave.El6731SlaveModuleGsd();
                el6731GsdModule.Id = gsdModule.ModuleReference;
                el6731GsdModule.Name = gsdModule.Name;
                el6731GsdModule.Config = gsdModule.Config;
                Modules.Add(el6731GsdModule);
            }
            // Prm data is replaced with the file's initial values. Saved values are applied
            // afterwards by Deserialize.
            PrmData.Clear();
            // read out initial prm data values from the gsd
            PrmData.AddRange(EcEniEngine.EcEniGatewayEl6731Base.GetPrmDataOfSlave(gsdFile));
            CatalogDevices = EcEniEngine.EcEniGatewayEl6731Base.CreateCatalogModulesOfSlave(Name, Modules);
            // The parsed file is stored last, after the modules and catalog entries built from it
            // exist. Modules read it back through parentSlave.GsdContent.
            GsdContent = gsdFile;
        }
    }
}
