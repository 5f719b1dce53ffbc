using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// A process data object under the gateway; its settings are saved, restored and overwritten by
    /// object dictionary writes.
    /// </summary>
    public class EcGatewayEl6751Pdo : EcGatewaySlave
    {
        ///////////////////////////////////////////////////////////////////////
        /* Definitions */

        public class El6751ConfigPdo
        {
            private uint uniqueId;
            private String name;
            private El6751PdoSettings settings;

            public uint UniqueId { get => uniqueId; set => uniqueId = value; }
            public String Name { get => name; set => name = value; }
            public El6751PdoSettings Settings { get => settings; set => settings = value; }
        }

        public class El6751PdoSettings
        {
            private uint cobId;
            private Byte transType;
            private UInt16 inhibitTime;
            private UInt16 eventTime;
            private bool useOwnCobId;

            public El6751PdoSettings()
            {
                // TransType starts at 0xFF, and inhibit and event times start at zero; CobId is
                // left at zero.
                TransType = 0xFF;
                InhibitTime = 0;
                EventTime = 0;
                // UseOwnCobId starts false, so the CobId value is not marked as chosen by the
                // user.
                UseOwnCobId = false;
            }

            public uint CobId { get => cobId; set => cobId = value; }
            public byte TransType { get => transType; set => transType = value; }
            public ushort InhibitTime { get => inhibitTime; set => inhibitTime = value; }
            public ushort EventTime { get => eventTime; set => eventTime = value; }
            public bool UseOwnCobId { get => useOwnCobId; set => useOwnCobId = value; }
        }

        ///////////////////////////////////////////////////////////////////////
        /* Properties */

        private El6751PdoSettings settings;
        public El6751PdoSettings Settings { get => settings; set => settings = value; }

        ///////////////////////////////////////////////////////////////////////
        /* Creation */

        public EcGatewayEl6751Pdo(EcGateway gateway) : base(gateway)
        {
            Name = "PDO";
            // Settings is never null after construction, so WriteOdEntries can assign into it
            // directly.
            Settings = new El6751PdoSettings();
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
            return new El6751ConfigPdo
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
            El6751ConfigPdo cfg = data as El6751ConfigPdo;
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
            // The cast yields null if the device is not a PDO device, and the write then reports
            // failure.
            EcEniGatewayEl6751Pdo device = Gateway.GetProcessImageDevice(this) as EcEniGatewayEl6751Pdo;
            if (device == null) return false;

            // Write the object dictionary entries.
            if (!device.WriteOdEntries(entries)) return false;

            // Adapt the settings.
            Settings.CobId = device.Settings.CobId;
            Settings.TransType = device.Settings.TransType;
            Settings.InhibitTime = device.Settings.InhibitTime;
            Settings.EventTime = device.Settings.EventTime;
            // All five values are copied back only after the device accepted the entries, so a
            // failed write leaves them untouched.
            Settings.UseOwnCobId = device.Settings.UseOwnCobId;

            // Update the dependent objects.
            return Gateway.UpdateGatewayDependencies(skipUpdateDependencies);
        }

        // Loads the catalog device data pertinent to this object.
        public void LoadCatalogData()
        {
            // Find the catalog device data pertinent to this object.
            CatalogDevice = Gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => device.Group.Name.Equals(ResourceSeldaLorExec.GroupPdo));
        }
    }
}
