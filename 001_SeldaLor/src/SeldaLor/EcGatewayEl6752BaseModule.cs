/*
 * A shared base for EL6752 modules. Display names prefer the catalog device's name over the
 * module's own. LoadCatalogData fills the module's PDO list from the ENI description of its parent
 * slave, and callers pass that slave after setting CatalogDevice.
 */
namespace SeldaLor {
    using System.Xml;

    using EcResources.Properties;

    using EcEniEngine;

    public class EcGatewayEl6752BaseModule : EcGatewaySlave {

        #region Constructor (also Initializing of Gateway)
        /// <summary>
        /// Constructor. Will be called by automated initializing.
        /// </summary>
        /// <param name="gateway"></param>
        public EcGatewayEl6752BaseModule(EcGatewayEl6752Base gateway) : base(gateway) {
            this.Name = Strings.EcGatewayModule_Name;
        }
        #endregion

        #region public override string ToString()
        /// <summary>
        /// Returns a name of this class.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return (this.CatalogDevice == null) ? this.Name : this.CatalogDevice.Name;
        }
        #endregion

        #region public override string ToTreeName()
        /// <summary>
        /// Returns a tree name for the slave.
        /// </summary>
        /// <returns></returns>
        public override string ToTreeName() {
            // The tree name joins the first resource string, a space, UniqueId, the second
            // resource string, and then the catalog device name or Name.
            return Strings.EcGatewayModule_TreeName + " " + UniqueId + Strings.EcGatewayModule_TreeName2 + ((this.CatalogDevice != null) ? this.CatalogDevice.Name : this.Name);
        }
        #endregion

        #region LoadCatalogData
        public void LoadCatalogData(EcGatewayEl6752BaseSlave parentSlave) {
            // Only an El6752CatalogDevice carries module PDOs; anything else, including null,
            // leaves Pdos unchanged.
            var catalogDevice = this.CatalogDevice as EcEniGatewayEl6752Base.El6752CatalogDevice;
            if (catalogDevice == null) {
                return;
            }

            // parentSlave must be non-null here. PDOs are looked up by the parent slave's name and
            // this catalog device in the ENI slave of the gateway's owning slave. They are added
            // to Pdos without clearing it first.
            var pdos = EcEniGatewayEl6752Base.GetPdosOfModule(parentSlave.Gateway.Slave.EniSlave, parentSlave.Name, catalogDevice);
            foreach (var pdo in pdos) {
                this.Pdos.Add(EcSlaveCfgPdo.ConvertPdo(pdo));
            }
        }
        #endregion
    }
}
