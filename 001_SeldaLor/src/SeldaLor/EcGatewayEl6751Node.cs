using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// A node carries only an identifier and a name; it has no settings and no object dictionary
    /// overrides here.
    /// </summary>
    public class EcGatewayEl6751Node : EcGatewaySlave
    {
        ///////////////////////////////////////////////////////////////////////
        /* Definitions */

        public class El6751ConfigNode
        {
            private uint uniqueId;
            private String name;

            public uint UniqueId { get => uniqueId; set => uniqueId = value; }
            public String Name { get => name; set => name = value; }
        }

        ///////////////////////////////////////////////////////////////////////
        /* Creation */

        public EcGatewayEl6751Node(EcGateway gateway) : base(gateway)
        {
            // New nodes all share this name; only UniqueId tells them apart in the tree name.
            Name = "Node";
        }

        ///////////////////////////////////////////////////////////////////////
        /* Methods */

        // Returns a string representation of the object.
        public override String ToString()
        {
            return Name;
        }

        // Returns a full node name including a unique identifier of the node.
        public override String ToTreeName()
        {
            return "(" + UniqueId + "): " + Name;
        }

        // Returns the object to be serialized.
        public override object Serialize()
        {
            // Return the object to be serialized.
            return new El6751ConfigNode
            {
                UniqueId = UniqueId,
                Name = Name
            };
        }

        // Restores the object from data.
        public override void Deserialize(object data)
        {
            // Convert the data object.
            El6751ConfigNode cfg = data as El6751ConfigNode;
            // Data of another type leaves the node unchanged and skips the catalog lookup.
            if (cfg == null)
            {
                // No deserialization possible.
                return;
            }

            // Restore the member variables.
            UniqueId = cfg.UniqueId;
            // The catalog lookup below runs only after a successful restore.
            Name = cfg.Name;

            // Load the other data.
            LoadCatalogData();
        }

        // Loads the catalog device data pertinent to this object.
        public void LoadCatalogData()
        {
            // Find the catalog device data pertinent to this object.
            CatalogDevice = Gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => device.Group.Name.Equals(ResourceSeldaLorExec.GroupNode));
        }
    }
}
