/*
 * The module type for the plain EL6752 gateway, mirroring the 0010 module. It stores only its id,
 * its name and its catalog ModuleIndex in an El6752ConfigModule, and restores only the id and
 * name.
 */
namespace SeldaLor {
    using System.Xml;

    using EcResources.Properties;

    using EcEniEngine;

    public class EcGatewayEl6752Module : EcGatewayEl6752BaseModule {

        #region Constructor (also Initializing of Gateway)
        /// <summary>
        /// Constructor. Will be called by automated initializing.
        /// </summary>
        /// <param name="gateway"></param>
        public EcGatewayEl6752Module(EcGatewayEl6752 gateway) : base(gateway) {
            this.Name = Strings.EcGatewayEl67520010Module_Name;
        }
        #endregion

        #region Serialize()
        /// <summary>
        /// Returns a serialized object.
        /// </summary>
        /// <returns></returns>
        public override object Serialize() {
            // ModuleIndex falls back to 0 when the catalog device is missing or isn't an
            // El6752CatalogDevice.
            return new El6752ConfigModule {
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
            var cfg = data as El6752ConfigModule;

            if (cfg == null) {
                return;
            }

            // Restores nothing unless the gateway's ENI gateway is an EL6752 one; the catalog
            // device is not set here.
            if (!(this.Gateway.EniGateway is EcEniGatewayEl6752)) {  // it exists if above condition succeeds
                return;
            }

            this.UniqueId = cfg.UniqueId;
            this.Name = cfg.Name;
        }
        #endregion

        #region El6752ConfigModule
        /// <summary>
        /// The stored form; its fields match El67520010ConfigModule.
        /// </summary>
        public class El6752ConfigModule {
            public uint UniqueId { get; set; }
            public string Name { get; set; }
            public uint ModuleIndex { get; set; }
        }
        #endregion
    }
}
