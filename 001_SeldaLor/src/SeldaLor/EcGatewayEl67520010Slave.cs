/*
 * The slave type of the EL6752-0010 gateway. Its constructor sets default identity values, and
 * Serialize and Deserialize carry its id, name, settings and startup entries through an
 * El67520010ConfigSlave, which the gateway files under its Slaves list.
 */
namespace SeldaLor {
    using System.Collections.Generic;
    using System.Xml;

    using EcResources.Properties;

    using EcEniEngine;

    public class EcGatewayEl67520010Slave : EcGatewayEl6752BaseSlave {

        #region Constructor (also Initializing of Gateway)
        /// <summary>
        /// Constructor. Will be called by automated initializing.
        /// </summary>
        /// <param name="gateway"></param>
        public EcGatewayEl67520010Slave(EcGatewayEl67520010 gateway) : base(gateway) {
            this.Name = Strings.EcGatewayEl67520010Slave_Name;
            // These are fixed identity defaults; Deserialize replaces the whole Settings object,
            // so restored slaves use the stored values instead.
            this.Settings.VendorId = 0x6C;
            this.Settings.DeviceType = 0x0C;
            this.Settings.ProductCode = 0x1A60;
            this.Settings.Revision = 0x11;
        }
        #endregion

        #region Serialize()
        /// <summary>
        /// Returns a serialized object.
        /// </summary>
        /// <returns></returns>
        public override object Serialize() {
            // The gateway's Serialize sorts this result into its Slaves list by type.
            return new El67520010ConfigSlave {
                UniqueId = UniqueId,
                Name = Name,
                Settings = Settings,
                Startups = Startups
            };
        }
        #endregion

        #region Deserialize(object data)
        /// <summary>
        /// Deserializes an object into the gateway.
        /// </summary>
        /// <param name="data"></param>
        public override void Deserialize(object data) {
            var cfg = data as El67520010ConfigSlave;

            if (cfg == null) {
                return;
            }

            // With any other ENI gateway type, the slave is left as constructed.
            if (!(this.Gateway.EniGateway is EcEniGatewayEl67520010)) {  // it exists if above condition succeeds
                return;
            }

            this.UniqueId = cfg.UniqueId;
            this.Name = cfg.Name;
            this.Settings = cfg.Settings;
            this.Startups = cfg.Startups;

            // Catalog data is reloaded only after the stored settings and startups are in place.
            this.LoadCatalogData();
        }
        #endregion

        #region El67520010ConfigSlave
        public class El67520010ConfigSlave {
            public uint UniqueId { get; set; }
            public string Name { get; set; }
            public EcGatewayEl6752BaseSlave.El6752SlaveSettings Settings { get; set; }
            public List<EcGatewayEl6752BaseSlave.El6752SlaveStartup> Startups { get; set; }
        }
        #endregion
    }
}
