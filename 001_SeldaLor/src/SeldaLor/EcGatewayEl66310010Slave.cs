/*
 * Maps one EL663x gateway slave to and from a plain config record. Serialize stores the unique id,
 * the catalog device's module and submodule ident numbers, and the name. Deserialize reads those
 * back and finds the matching catalog device by packing the two ident numbers into one value. A
 * catalog device of the EL66310010 type must be set before Serialize or LoadCatalogData is called,
 * since both read it without a null check.
 */
using System;
using System.Linq;
using EcEniEngine;


namespace SeldaLor
{
    public class EcGatewayEl66310010Slave : EcGatewaySlave
    {
        public EcEniGatewayEl66310010.El66310010CatalogDevice El66310010CatalogDevice
        {
            get
            {
                // The as-cast gives null when no catalog device is set or it is another type, so
                // ToString and ToTreeName fall back to Name.
                return (CatalogDevice as EcEniGatewayEl66310010.El66310010CatalogDevice);
            }
        }

        public EcGatewayEl66310010Slave(EcGatewayEl66310010 gateway)
            : base(gateway)
        {
            Name = "EL663x";
        }

        public override string ToString()
        {
            return (El66310010CatalogDevice != null ? El66310010CatalogDevice.Name : Name);
        }

        public override string ToTreeName()
        {
            return "(" + UniqueId + ") " + (El66310010CatalogDevice != null ? El66310010CatalogDevice.Name : Name);
        }

        public override object Serialize()
        {
            return new El66310010ConfigSlave
            {
                UniqueId = this.UniqueId,
                Type = El66310010CatalogDevice.ModuleIdentNumber,
                SubType = El66310010CatalogDevice.SubModuleIdentNumber,
                Name = Name,
            };
        }

        public override void Deserialize(object data)
        {
            El66310010ConfigSlave serData = data as El66310010ConfigSlave;
            // Wrong data types or a non-EL66310010 gateway leave the slave unchanged.
            if (serData == null) return;

            EcEniGatewayEl66310010 gateway = Gateway.EniGateway as EcEniGatewayEl66310010;
            if (gateway == null) return;
          
            UniqueId = serData.UniqueId;
            uint type = serData.Type;
            uint subtype = serData.SubType;
            Name = serData.Name;

            // search catalog device fitting to module number
            uint moduleNumber = ((type << 16) | subtype);
            // Example: type 1 and subtype 2 give (1 << 16) | 2 = 65538, which must equal the
            // device Id parsed as a decimal number; no match sets CatalogDevice to null.
            CatalogDevice = gateway.GetCatalogDevices().FirstOrDefault(device => uint.Parse(device.Id) == moduleNumber);
        }

        public void LoadCatalogData(EcEniSlave slave)
        {
            // adding the pdos from the catalog device to the list of pdos
            foreach (EcEniSlavePdo.Pdo pdo in EcEniGatewayEl66310010Slave.GetPdosOfModule(slave, El66310010CatalogDevice))
            {
                // Appends to the existing Pdos, so calling this twice duplicates entries.
                Pdos.Add(EcSlaveCfgPdo.ConvertPdo(pdo));
            }
        }

        /// <summary>
        /// Holds only the fields Serialize writes and Deserialize reads.
        /// </summary>
        public class El66310010ConfigSlave
        {
            private uint uniqueId;

            public uint UniqueId
            {
                get { return uniqueId; }
                set { uniqueId = value; }
            }
            private uint type;

            public uint Type
            {
                get { return type; }
                set { type = value; }
            }
            private uint subtype;

            public uint SubType
            {
                get { return subtype; }
                set { subtype = value; }
            }


            private string name;

            public string Name
            {
                get { return name; }
                set { name = value; }
            }
        }
    }
}
