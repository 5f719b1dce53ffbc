using System;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// A variable under the gateway; its data type selects its catalog entry.
    /// </summary>
    public class EcGatewayEl6751Variable : EcGatewaySlave
    {
        ///////////////////////////////////////////////////////////////////////
        /* Definitions */

        public class El6751ConfigVariable
        {
            private uint uniqueId;
            private String name;
            private uint dataType;

            public uint UniqueId { get => uniqueId; set => uniqueId = value; }
            public String Name { get => name; set => name = value; }
            public uint DataType { get => dataType; set => dataType = value; }
        }

        ///////////////////////////////////////////////////////////////////////
        /* Properties */

        private uint dataType;
        /// <summary>
        /// DataType is not set in the constructor and so starts at zero.
        /// </summary>
        public uint DataType { get => dataType; set => dataType = value; }

        ///////////////////////////////////////////////////////////////////////
        /* Creation */

        public EcGatewayEl6751Variable(EcGateway gateway) : base(gateway)
        {
            // DataType stays zero until restored, so the catalog lookup would match the entry with
            // Id 30.
            Name = "Variable";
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
            return new El6751ConfigVariable
            {
                UniqueId = UniqueId,
                Name = Name,
                DataType = DataType
            };
        }

        // Restores the object from data.
        public override void Deserialize(object data)
        {
            // Convert the data object.
            El6751ConfigVariable cfg = data as El6751ConfigVariable;
            // Data of another type leaves every member unchanged and skips the catalog lookup.
            if (cfg == null)
            {
                // No deserialization possible.
                return;
            }

            // Restore the member variables.
            UniqueId = cfg.UniqueId;
            Name = cfg.Name;
            // DataType must be restored before LoadCatalogData, because the lookup depends on it.
            DataType = cfg.DataType;

            // Load the other data.
            LoadCatalogData();
        }

        // Loads the catalog device data pertinent to this object.
        public void LoadCatalogData()
        {
            // Find the catalog device data pertinent to this object.
            CatalogDevice = Gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => device.Group.Name.Equals(ResourceSeldaLorExec.GroupInputs) && uint.Parse(device.Id) == 30 + DataType);
        }
    }
}
