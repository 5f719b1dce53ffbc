using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// A slave on the CAN side of the gateway; unlike the other items its catalog entry is rebuilt
    /// from the node identifier on each write.
    /// </summary>
    public class EcGatewayEl6751Slave : EcGatewaySlave
    {
        ///////////////////////////////////////////////////////////////////////
        /* Definitions */

        public class El6751ConfigSlave
        {
            private uint uniqueId;
            private String name;
            private El6751SlaveSettings settings;

            public uint UniqueId { get => uniqueId; set => uniqueId = value; }
            public String Name { get => name; set => name = value; }
            public El6751SlaveSettings Settings { get => settings; set => settings = value; }
        }

        public class El6751SlaveSettings
        {
            private UInt16 nodeId;
            private UInt16 guardTime;
            private UInt16 lifeTimeFactor;
            private bool useHeartbeat;
            private UInt16 sdoTimeout;
            private UInt16 bootTimeout;

            public El6751SlaveSettings()
            {
                // GuardTime 100 with LifeTimeFactor 3 gives a 300 lifetime in the same unit;
                // NodeId is left at zero.
                GuardTime = 100;
                LifeTimeFactor = 3;
                UseHeartbeat = true;
                // Heartbeat is on by default, and the SDO and boot timeouts both start at 2000.
                SdoTimeout = 2000;
                BootTimeout = 2000;
            }

            public ushort NodeId { get => nodeId; set => nodeId = value; }
            public ushort GuardTime { get => guardTime; set => guardTime = value; }
            public ushort LifeTimeFactor { get => lifeTimeFactor; set => lifeTimeFactor = value; }
            public bool UseHeartbeat { get => useHeartbeat; set => useHeartbeat = value; }
            public ushort SdoTimeout { get => sdoTimeout; set => sdoTimeout = value; }
            public ushort BootTimeout { get => bootTimeout; set => bootTimeout = value; }
        }

        ///////////////////////////////////////////////////////////////////////
        /* Properties */

        private El6751SlaveSettings settings;
        public El6751SlaveSettings Settings { get => settings; set => settings = value; }

        ///////////////////////////////////////////////////////////////////////
        /* Creation */

        public EcGatewayEl6751Slave(EcGatewayEl6751 gateway) : base(gateway)
        {
            Name = "Slave";
            // Settings is never null after construction, so WriteOdEntries can assign into it
            // directly.
            Settings = new El6751SlaveSettings();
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
            return new El6751ConfigSlave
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
            El6751ConfigSlave cfg = data as El6751ConfigSlave;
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
            // The cast yields null if the device is not a slave device, and the write then reports
            // failure.
            EcEniGatewayEl6751Slave device = Gateway.GetProcessImageDevice(this) as EcEniGatewayEl6751Slave;
            if (device == null) return false;

            // Write the object dictionary entries.
            if (!device.WriteOdEntries(entries)) return false;

            // Adapt the settings.
            Settings.NodeId = device.Settings.NodeId;
            Settings.GuardTime = device.Settings.GuardTime;
            Settings.LifeTimeFactor = device.Settings.LifeTimeFactor;
            Settings.UseHeartbeat = device.Settings.UseHeartbeat;
            Settings.SdoTimeout = device.Settings.SdoTimeout;
            // The values are copied back only after the device accepted the entries, so a failed
            // write leaves them untouched.
            Settings.BootTimeout = device.Settings.BootTimeout;

            // Update the related catalog data.
            CatalogDevice = EcEniGatewayEl6751.CreateCatalogSlave(Settings.NodeId);

            // Update the dependent objects.
            return Gateway.UpdateGatewayDependencies(skipUpdateDependencies);
        }

        // Loads the catalog device data pertinent to this object.
        public void LoadCatalogData()
        {
            // Find the catalog device data pertinent to this object.
            CatalogDevice = Gateway.EniGateway.GetCatalogDevices().FirstOrDefault(device => device.Group.Name.Equals(ResourceSeldaLorExec.GroupNode));
        }
    }
}
