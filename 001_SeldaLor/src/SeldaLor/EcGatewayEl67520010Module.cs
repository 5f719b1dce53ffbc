/*
 * The module type of the EL6752-0010 gateway, which stores only its id, its name and the index of
 * its catalog device. The catalog device and PDOs are reattached later, when the gateway's
 * Deserialize walks the tree.
 */
namespace SeldaLor {
    using System.Xml;

    using EcResources.Properties;

    using EcEniEngine;

    public class EcGatewayEl67520010Module : EcGatewayEl6752BaseModule {

        #region Constructor (also Initializing of Gateway)
        /// <summary>
        /// Constructor. Will be called by automated initializing.
        /// </summary>
        /// <param name="gateway"></param>
        public EcGatewayEl67520010Module(EcGatewayEl67520010 gateway) : base(gateway) {
            this.Name = Strings.EcGatewayEl67520010Module_Name;
        }
        #endregion

        #region Serialize()
        /// <summary>
        /// Returns a serialized object.
        /// </summary>
        /// <returns></returns>
        public override object Serialize() {
            // ModuleIndex comes only from an El6752CatalogDevice. Any other or missing catalog
            // device writes 0, which restores as the parent slave's first catalog device.
            return new El67520010ConfigModule {
                UniqueId = this.UniqueId,
                Name = this.Name,
                ModuleIndex = (this.CatalogDevice is EcEniGatewayEl6752Base.El6752CatalogDevice) ? (this.CatalogDevice as EcEniGatewayEl6752Base.El6752CatalogDevice).ModuleIndex : 0
            };
        }
        #endregion

        #region Deserialize(object data)
        /// <summary>
        /// Deserializes an object into the gateway.
        /// </summary>
        /// <param name="data"></param>
        public override void Deserialize(object data) {
            var cfg = data as El67520010ConfigModule;

            if (cfg == null) {
                return;
            }

            // Unless the gateway's ENI gateway is an EL6752_0010 one, nothing is restored and the
            // module keeps its constructor name.
            if (!(this.Gateway.EniGateway is EcEniGatewayEl67520010)) {  // it exists if above condition succeeds
                return;
            }

            this.UniqueId = cfg.UniqueId;
            this.Name = cfg.Name;
        }
        #endregion

        #region EcGatewayEl67520010Module
        public class El67520010ConfigModule {
            public uint UniqueId { get; set; }
            public string Name { get; set; }
            public uint ModuleIndex { get; set; }
        }
        #endregion
    }
}
