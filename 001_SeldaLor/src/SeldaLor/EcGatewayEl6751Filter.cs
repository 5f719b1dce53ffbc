using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// A filter under the gateway; it keeps a settings object that is saved, restored and
    /// overwritten by object dictionary writes.
    /// </summary>
    public class EcGatewayEl6751Filter : EcGatewaySlave
    {
        ///////////////////////////////////////////////////////////////////////
        /* Definitions */

        public class El6751ConfigFilter
        {
            private uint uniqueId;
            private String name;
            private El6751FilterSettings settings;

            public uint UniqueId { get => uniqueId; set => uniqueId = value; }
            public String Name { get => name; set => name = value; }
            public El6751FilterSettings Settings { get => settings; set => settings = value; }
        }

        public class El6751FilterSettings
        {
            private uint acceptanceStart;
            private uint acceptanceEnd;

            public El6751FilterSettings()
            {
                AcceptanceStart = 0x0;
                // The default range 0x0 to 0x7FF spans every 11-bit identifier, so a new filter
                // accepts all standard frames until narrowed.
                AcceptanceEnd = 0x7FF;
            }

            public uint AcceptanceStart { get => acceptanceStart; set => acceptanceStart = value; }
            public uint AcceptanceEnd { get => acceptanceEnd; set => acceptanceEnd = value; }
        }

        ///////////////////////////////////////////////////////////////////////
        /* Properties */

        private El6751FilterSettings settings;
        public El6751FilterSettings Settings { get => settings; set => settings = value; }

        ///////////////////////////////////////////////////////////////////////
        /* Creation */

        public EcGatewayEl6751Filter(EcGatewayEl6751 gateway) : base(gateway)
        {
            Name = "Filter";
            // Settings is never null after construction, so WriteOdEntries can assign into it
            // directly.
            Settings = new El6751FilterSettings();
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
            // For example, UniqueId 4 and Name "Filter" give "(4): Filter".
            return "(" + UniqueId + "): " + Name;
        }

        // Returns the object to be serialized.
        public override object Serialize()
        {
            // Return the object to be serialized.
            return new El6751ConfigFilter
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
            El6751ConfigFilter cfg = data as El6751ConfigFilter;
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
            // Null means the gateway has no process image device for this item; callers must
            // handle that.
            if (device != null) return device.ReadOdEntries();
            else return null;
        }

        // Writes all relevant object dictionary entries of the gateway slave.
        public override bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // The cast yields null if the device is not a filter device, and the write then
            // reports failure.
            EcEniGatewayEl6751Filter device = Gateway.GetProcessImageDevice(this) as EcEniGatewayEl6751Filter;
            if (device == null) return false;

            // Write the object dictionary entries.
            if (!device.WriteOdEntries(entries)) return false;

            // Adapt the settings.
            Settings.AcceptanceStart = device.Settings.AcceptanceStart;
            // The settings are copied back only after the device accepted the entries, so a failed
            // write leaves them untouched.
            Settings.AcceptanceEnd = device.Settings.AcceptanceEnd;

            // Update the dependent objects.
            return Gateway.UpdateGatewayDependencies(skipUpdateDependencies);
        }

        // Loads the catalog device data pertinent to this object.
        public void LoadCatalogData()
        {
            // Find the catalog device data pertinent to this object.
            CatalogDevice = Gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => device.Group.Name.Equals(ResourceSeldaLorExec.GroupFilter));
        }
    }
}
