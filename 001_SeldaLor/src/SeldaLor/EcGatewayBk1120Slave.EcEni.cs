/*
 * Gives the BK1120 slave its display names, converts it to and from a Bk1120ConfigSlave record,
 * and copies PDOs from the engine's slave model. Deserialize restores the catalog link by packing
 * the stored type and subtype into one product code and matching that code against catalog device
 * ids.
 */
using System;
using System.Linq;
using EcEniEngine;

namespace SeldaLor
{
    public partial class EcGatewayBk1120Slave : EcGatewaySlave
    {
        public EcGatewayBk1120Slave(EcGatewayBk1120 gateway)
            : base(gateway)
        {
            Name = "BK1120";
        }

        public override string ToString()
        {
            if (Bk1120CatalogDevice == null)
            {
                return Name;
            }
            return Bk1120CatalogDevice.Name;
        }
        public override string ToTreeName()
        {
            // Example: UniqueId 3 with no catalog device gives "Slave_3_BK1120".
            return "Slave_" + UniqueId + "_" + (Bk1120CatalogDevice != null ? Bk1120CatalogDevice.Name : Name);
        }
        public override object Serialize()
        {
            // Without a catalog device, Type and SubType are stored as 0.
            var rs = new Bk1120ConfigSlave()
            {
                UniqueId = this.UniqueId,
                Type = this.Bk1120CatalogDevice?.TerminalType ?? 0,
                SubType = this.Bk1120CatalogDevice?.TerminalSubType ?? 0,
                Name = Name,
            };
            return rs;
        }
        public override void Deserialize(object data)
        {
            var configData = data as Bk1120ConfigSlave;
            // A record of another type, or a gateway that is not EcEniGatewayBk1120, leaves the
            // slave unchanged.
            if (configData == null)
            {
                return;
            }

            var gw = Gateway.EniGateway as EcEniGatewayBk1120;
            if (gw == null)
            {
                return;
            }

            UniqueId = configData.UniqueId;
            var Type = (configData.Type);
            var SubType = (configData.SubType);
            Name = configData.Name;

            // Type fills the upper 16 bits and SubType the lower ones; for example, Type 2 and
            // SubType 5 give 131077 (0x20005).
            var productCode = (Type << 16) | (SubType);
            // Catalog ids are parsed as decimal uints, so an id that is not a valid number throws;
            // with no match, CatalogDevice becomes null.
            CatalogDevice = gw.GetCatalogDevices().FirstOrDefault(h => uint.Parse(h.Id) == productCode);
        }
        public void LoadCatalogData(EcEniEngine.EcEniSlave slave)
        {
            // Converted PDOs are appended to the existing Pdos list rather than replacing it.
            var pdos = EcEniEngine.EcEniGatewayBk1120Slave.GetPdosOfModule(slave, Bk1120CatalogDevice);
            foreach (var pdo in pdos)
            {
                Pdos.Add(EcSlaveCfgPdo.ConvertPdo(pdo));
            }
        }
    }
}
