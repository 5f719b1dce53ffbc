using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// A service data object under the gateway; its settings give an index, subindex, length and
    /// value.
    /// </summary>
    public class EcGatewayEl6751Sdo : EcGatewaySlave
    {
        ///////////////////////////////////////////////////////////////////////
        /* Definitions */

        public class El6751ConfigSdo
        {
            private uint uniqueId;
            private String name;
            private El6751SdoSettings settings;

            public uint UniqueId { get => uniqueId; set => uniqueId = value; }
            public String Name { get => name; set => name = value; }
            public El6751SdoSettings Settings { get => settings; set => settings = value; }
        }

        public class El6751SdoSettings
        {
            private UInt16 index;
            private Byte subIndex;
            private UInt16 length;
            private uint value;

            /// <summary>
            /// All four settings start at zero because this class sets no defaults.
            /// </summary>
            public ushort Index { get => index; set => index = value; }
            public byte SubIndex { get => subIndex; set => subIndex = value; }
            public ushort Length { get => length; set => length = value; }
            public uint Value { get => value; set => this.value = value; }
        }

        ///////////////////////////////////////////////////////////////////////
        /* Properties */

        private El6751SdoSettings settings;
        public El6751SdoSettings Settings { get => settings; set => settings = value; }

        ///////////////////////////////////////////////////////////////////////
        /* Creation */

        public EcGatewayEl6751Sdo(EcGatewayEl6751 gateway) : base(gateway)
        {
            Name = "SDO";
            // Settings is never null after construction, so WriteOdEntries can assign into it
            // directly.
            Settings = new El6751SdoSettings();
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
            return new El6751ConfigSdo
            {
                UniqueId = UniqueId,
                Name = Name,
                Settings = Settings
            };
        }

        // Restores the object from data.
        public override void Deserialize(object data)
        {
            // Convert the data object.
            El6751ConfigSdo cfg = data as El6751ConfigSdo;
            // Data of another type leaves every member unchanged and skips the catalog lookup.
            if (cfg == null)
            {
                // No deserialization possible.
                return;
            }

            // Restore the member variables.
            UniqueId = cfg.UniqueId;
            Name = cfg.Name;
            // The stored settings instance is taken over as is; a null Settings here would make a
            // later WriteOdEntries throw.
            Settings = cfg.Settings;

            // Load the other data.
            LoadCatalogData();
        }

        // Reads all relevant object dictionary entries of the gateway slave.
        public override List<EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            EcEniGatewayDevice device = Gateway.GetProcessImageDevice(this);
            // Null means the gateway has no process image device for this item.
            if (device != null) return device.ReadOdEntries();
            else return null;
        }

        // Writes all relevant object dictionary entries of the gateway slave.
        public override bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // The cast yields null if the device is not an SDO device, and the write then reports
            // failure.
            EcEniGatewayEl6751Sdo device = Gateway.GetProcessImageDevice(this) as EcEniGatewayEl6751Sdo;
            if (device == null) return false;

            // Write the object dictionary entries.
            if (!device.WriteOdEntries(entries)) return false;

            // Adapt the settings.
            Settings.Index = device.Settings.Index;
            Settings.SubIndex = device.Settings.SubIndex;
            Settings.Length = device.Settings.Length;
            // The values are copied back only after the device accepted the entries, so a failed
            // write leaves them untouched.
            Settings.Value = device.Settings.Value;

            // Update the dependent objects.
            return Gateway.UpdateGatewayDependencies(skipUpdateDependencies);
        }

        // Loads the catalog device data pertinent to this object.
        public void LoadCatalogData()
        {
            // Find the catalog device data pertinent to this object.
            CatalogDevice = Gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => device.Group.Name.Equals(ResourceSeldaLorExec.GroupSdo));
        }
    }
}
