using System;
using System.Linq;
using System.Xml;

namespace SeldaLor
{
    /// <summary>
    /// EtherCAT Box Module: EL6731-0010
    /// </summary>
    public class EcGatewayEl67310010Module : EcGatewayEl6731BaseModule
    {
        /// <summary>
        /// Class that helps serialize the EL6731-0010 module
        /// </summary>
        public class El67310010ConfigModule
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
        }

        /*************/
        /*	details  */
        /*************/
        /// <summary>
        /// Constructor of EcGatewayEl67310010Module class
        /// </summary>
        /// <param name="gateway">The gateway of module</param>
        public EcGatewayEl67310010Module(EcGatewayEl67310010 gateway)
            : base(gateway)
        {
            Name = EcResources.LangResources.NewEl67310010Module;
        }

        /// <summary>
        /// Serialize the module
        /// </summary>
        /// <returns>Serialized object instance</returns>
        public override object Serialize()
        {
            // Only the unique id, the name and the catalog module index are stored; this module
            // type writes no prm data values.
            El67310010ConfigModule data = new El67310010ConfigModule();
            data.UniqueId = UniqueId;
            data.Name = Name;
            // module index
            EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice device = CatalogDevice as EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice;
            if (device != null)
            {
                // Without an El6731 catalog device the module index stays 0 in the saved data.
                data.ModuleIndex = device.ModuleIndex;
            }
            return data;
        }

        /// <summary>
        /// Deserialize the module
        /// </summary>
        /// <param name="data">Serialized object instance</param>
        public override void Deserialize(object data)
        {
            // Any object of another type, including null, is ignored and leaves the module
            // unchanged.
            El67310010ConfigModule module = data as El67310010ConfigModule;
            if (module == null)
            {
                return;
            }
            // make sure gateway engine instance is correct
            if (!(Gateway.EniGateway is EcEniEngine.EcEniGatewayEl67310010))
            {
                // Data saved for a different gateway kind is dropped, so the module keeps its
                // constructor defaults.
                return;
            }

            // unique id
            UniqueId = module.UniqueId;
            // name
            Name = module.Name;
        }
    }

    /// <summary>
    /// EtherCAT Box Module: EL6731-0010
    /// </summary>
    public class EcGatewayEl67310010Slave : EcGatewayEl6731BaseSlave
    {
        /*************/
        /*	details  */
        /*************/
        /// <summary>
        /// Constructor of EcGatewayEl67310010Slave class
        /// </summary>
        /// <param name="gateway">The gateway of slave</param>
        public EcGatewayEl67310010Slave(EcGatewayEl67310010 gateway)
            : base(gateway)
        {
            Name = EcResources.LangResources.NewEl67310010Slave;
        }

        /// <summary>
        /// Serialize the slave
        /// </summary>
        /// <returns>Serialized object instance</returns>
        public override object Serialize()
        {
            // The saved form is always the V2 layout; El67310010ConfigSlave is only declared, and
            // neither method here reads or writes it.
            El67310010ConfigSlaveV2 slave = new El67310010ConfigSlaveV2();
            // unique id
            slave.UniqueId = UniqueId;
            // name
            slave.Name = Name;
            // settings
            slave.Settings = Settings;

            // uint.Parse throws when the catalog id is not a decimal number, so such a device
            // cannot be saved. Without a catalog device the module id stays 0.
            if(CatalogDevice != null)
                slave.ModuleId = uint.Parse(CatalogDevice.Id);

            // prm data values
            slave.PrmDataValuesAsString = PrmData
                .Select((prm) => prm.Value)
                .ToArray();
            return slave;
        }

        /// <summary>
        /// Deserialize the slave
        /// </summary>
        /// <param name="data">Serialized object instance</param>
        public override void Deserialize(object data)
        {
            // Only the V2 layout is accepted; any other object, including null, leaves the slave
            // as it is.
            El67310010ConfigSlaveV2 slave = data as El67310010ConfigSlaveV2;
            if (slave == null)
            {
                return;
            }
            // make sure gateway engine instance is correct
            if (!(Gateway.EniGateway is EcEniEngine.EcEniGatewayEl67310010))
            {
                // A slave saved for a different gateway kind is ignored, so its settings never
                // reach an incompatible engine.
                return;
            }

            // unique id
            UniqueId = slave.UniqueId;
            // name
            Name = slave.Name;
            // settings
            Settings = slave.Settings;
            
            // catalog device
            CatalogDevice = Gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => device.Group.Name.Equals(EcResources.LangResources.DeviceGroupEl67310010)
            && device.Id.Equals(slave.ModuleId.ToString()));

            // load catalog data
            LoadCatalogData();

            // check if we have serialized prm data
            if (slave.PrmDataValuesAsString != null && PrmData.Count == slave.PrmDataValuesAsString.Length)
            {
                // This runs only after LoadCatalogData has rebuilt PrmData from the file. Saved
                // values are then copied by position, and only when the counts match, so a changed
                // file falls back to its own defaults.
                for (int i = 0; i < PrmData.Count; i++)
                {
                    PrmData[i].Value = slave.PrmDataValuesAsString[i];
                }
            }
        }

        

        /// <summary>
        /// Class that helps serialize the EL6731-0010 module
        /// </summary>
        public class El67310010ConfigSlave
        {
            /// <summary>
            /// Mandatory unique id
            /// </summary>
            public uint UniqueId { get; set; }
            /// <summary>
            /// Type of the gateway
            /// </summary>
            public uint Type { get; set; }
            /// <summary>
            /// Sub type of the gateway
            /// </summary>
            public uint SubType { get; set; }
            /// <summary>
            /// Name of the module
            /// </summary>
            public string Name { get; set; }
        }

        /// <summary>
        /// Class that helps serialize the EL6731-0010 module
        /// </summary>
        public class El67310010ConfigSlaveV2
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
            /// Type of the gateway
            /// </summary>
            public EcGatewayEl6731BaseSlave.El6731SlaveSettings Settings { get; set; }
            /// <summary>
            /// Device/Module Id
            /// </summary>
            public uint ModuleId { get; set; }
            /// <summary>
            /// Array with prm data values
            /// </summary>
            public string[] PrmDataValuesAsString { get; set; }
        }
    }
}
