/*
 * Models one EL6752 slave on a gateway, keeping its settings, startup entries, modules, catalog
 * devices and EDS content. Reading OD entries, writing them and listing actions are all handed to
 * the process image device that the gateway returns for this slave. After a write succeeds, the
 * device's settings and startups are copied back into this object. The catalog data is then
 * rebuilt from Modules, and the gateway updates its dependencies. The constructor creates default
 * settings and empty lists before passing Modules to CreateModules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using static EcEniEngine.EcEniGateway;
using static EcEniEngine.EcEniGatewayEl6752BaseSlave;
using static EcEniEngine.EcEniGatewayEl6752Base;
using static EcEniEngine.EcEniGatewayDevice;

namespace SeldaLor
{
    public class EcGatewayEl6752BaseSlave : EcGatewaySlave
    {
        #region Sub-Classes

        #region Slave Settings

        /// <summary>
        /// Plain property bag. WriteOdEntries copies each of these properties from the device's
        /// settings one by one, so a property added here stays at its default after a write unless
        /// it is also copied there.
        /// </summary>
        public class El6752SlaveSettings
        {
            public ushort MacId { get; set; }

            public bool CheckVendorId { get; set; }
            public ushort VendorId { get; set; }

            public bool CheckDeviceType { get; set; }
            public ushort DeviceType { get; set; }

            public bool CheckProductCode { get; set; }
            public ushort ProductCode { get; set; }

            public bool CheckRevision { get; set; }
            public ushort Revision { get; set; }

            public bool PolledProduced { get; set; }
            public bool PolledConsumed { get; set; }
            public ushort PolledExpectedPacketRate { get; set; }

            public bool BitStrobedProduced { get; set; }
            public bool BitStrobedConsumed { get; set; }
            public ushort BitStrobedExpectedPacketRate { get; set; }

            public bool StateProduced { get; set; }
            public bool StateConsumed { get; set; }
            public bool StateUseCyclic { get; set; }
            public ushort StateSendRate { get; set; }
            public ushort StateInhibitTime { get; set; }
            public bool StateAcknowledge { get; set; }
            public ushort StateAcknowledgeTimeout { get; set; }
            public ushort StateAcknowledgeRetryLimit { get; set; }

            public ushort MaxStartups { get; set; }
            public bool CouplerState { get; set; }

            /// <summary>
            /// Fields not set here keep the language defaults, 0 or false, so all Check flags,
            /// produced and consumed flags, MaxStartups and StateInhibitTime start off or at zero.
            /// </summary>
            public El6752SlaveSettings()
            {
                //Setting defaults for the els failing without proper defaults
                MacId = 1;
                PolledExpectedPacketRate = 100; //The expected packet rate of the incoming polled data
                BitStrobedExpectedPacketRate = 100; //The expected packet rate of the incoming bit-strobed data
                StateSendRate = 100; //The maximum rate new state packets will be sent
                StateAcknowledge = true;
                StateAcknowledgeTimeout = 16;
                StateAcknowledgeRetryLimit = 1;
            }
        }

        #endregion

        #region Slave Startups

        /// <summary>
        /// One startup write, addressed by class, instance and attribute, with its raw value bytes.
        /// WriteOdEntries rebuilds these from the device's own startup entries.
        /// </summary>
        public class El6752SlaveStartup
        {
            public ushort ClassId { get; set; }
            public ushort InstanceId { get; set; }
            public byte AttributeId { get; set; }
            public byte[] Value { get; set; }

            public string Name { get; set; }
        }

        #endregion

        #endregion

        #region Properties

        private El6752SlaveSettings _settings;

        public El6752SlaveSettings Settings { get { return _settings; } set { _settings = value; } }

        private List<El6752SlaveStartup> _startups;

        public List<El6752SlaveStartup> Startups { get { return _startups; } set { _startups = value; } }

        private List<El6752SlaveModule> _modules;
        public List<El6752SlaveModule> Modules { get { return _modules; } set { _modules = value; } }

        private List<CatalogDevice> _catalogDevices;
        public List<CatalogDevice> CatalogDevices { get { return _catalogDevices; } set { _catalogDevices = value; } }

        private EcEdsFile _edsContent;

        public EcEdsFile EdsContent { get { return _edsContent; } set { _edsContent = value; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Protected, so only derived slaves create it. The lists must exist before CreateModules
        /// runs, because Modules is handed to it. A derived constructor that sets Name afterwards
        /// overrides the name given here.
        /// </summary>
        protected EcGatewayEl6752BaseSlave(EcGatewayEl6752Base gateway)
            : base(gateway)
        {
            Name = "EL6752 Slave";

            Settings = new El6752SlaveSettings();
            Startups = new List<El6752SlaveStartup>();
            Modules = new List<El6752SlaveModule>();

            CatalogDevices = new List<CatalogDevice>();

            CreateModules(this, Modules);
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// For example, UniqueId 3 and Name "EL6752 Slave" give "[3] EL6752 Slave".
        /// </summary>
        public override string ToTreeName()
        {
            return "[" + UniqueId + "] " + Name;
        }

        /// <summary>
        /// Returns null, not an empty list, when the gateway has no process image device for this
        /// slave.
        /// </summary>
        public override List<OdEntry> ReadOdEntries()
        {
            var device = Gateway.GetProcessImageDevice(this);

            return device != null ? device.ReadOdEntries() : null;
        }

        /// <summary>
        /// Fails early and leaves local state untouched when no device is found, when the device is
        /// not an EcEniGatewayEl6752BaseSlave, or when the device rejects the entries. The device
        /// write always receives false, so skipUpdateDependencies only affects the final
        /// UpdateGatewayDependencies call, whose result becomes the return value.
        /// </summary>
        public override bool WriteOdEntries(List<OdEntry> entries, bool skipUpdateDependencies = false)
        {
            var device = Gateway.GetProcessImageDevice(this) as EcEniGatewayEl6752BaseSlave;

            if (device == null)
            {
                return false;
            }

            if (!device.WriteOdEntries(entries, false))
            {
                return false;
            }

            // Values are copied into the existing Settings object rather than replacing it, so any
            // code holding that Settings instance sees the new values.
            Settings.MacId = device.Settings.MacId;

            Settings.CheckVendorId = device.Settings.CheckVendorId;
            Settings.VendorId = device.Settings.VendorId;

            Settings.CheckDeviceType = device.Settings.CheckDeviceType;
            Settings.DeviceType = device.Settings.DeviceType;

            Settings.CheckProductCode = device.Settings.CheckProductCode;
            Settings.ProductCode = device.Settings.ProductCode;

            Settings.CheckRevision = device.Settings.CheckRevision;
            Settings.Revision = device.Settings.Revision;

            Settings.PolledProduced = device.Settings.PolledProduced;
            Settings.PolledConsumed = device.Settings.PolledConsumed;
            Settings.PolledExpectedPacketRate = device.Settings.PolledExpectedPacketRate;

            Settings.BitStrobedProduced = device.Settings.BitStrobedProduced;
            Settings.BitStrobedConsumed = device.Settings.BitStrobedConsumed;
            Settings.BitStrobedExpectedPacketRate = device.Settings.BitStrobedExpectedPacketRate;

            Settings.StateProduced = device.Settings.StateProduced;
            Settings.StateConsumed = device.Settings.StateConsumed;
            Settings.StateUseCyclic = device.Settings.StateUseCyclic;
            Settings.StateSendRate = device.Settings.StateSendRate;
            Settings.StateInhibitTime = device.Settings.StateInhibitTime;
            Settings.StateAcknowledge = device.Settings.StateAcknowledge;
            Settings.StateAcknowledgeTimeout = device.Settings.StateAcknowledgeTimeout;
            Settings.StateAcknowledgeRetryLimit = device.Settings.StateAcknowledgeRetryLimit;

            Settings.MaxStartups = device.Settings.MaxStartups;
            Settings.CouplerState = device.Settings.CouplerState;

            // The list is cleared and refilled with new El6752SlaveStartup objects, one per device
            // startup, in the device's order.
            Startups.Clear();

            foreach (var target in device.Startups)
            {
                var item = new El6752SlaveStartup
                {
                    ClassId = target.ClassId, 
                    InstanceId = target.InstanceId, 
                    AttributeId = target.AttributeId, 
                    Value = target.Value, 
                    Name = target.Name
                };

                Startups.Add(item);
            }

            // The catalog is rebuilt only after settings and startups are in sync: a slave entry
            // from CreateCatalogSlave and a module list built from the current Modules.
            CatalogDevice = CreateCatalogSlave("EL6752", 0);
            CatalogDevices = CreateCatalogModulesOfSlave(Modules);

            EdsContent = device.EdsContent;

            return Gateway.UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Returns null when there is no device or it is not an EL6752 slave device.
        /// </summary>
        public override OdAction[] GetOdActions()
        {
            var device = Gateway.GetProcessImageDevice(this) as EcEniGatewayEl6752BaseSlave;

            return device != null ? device.GetOdActions() : null;
        }

        /// <summary>
        /// Rebuilds CatalogDevice and CatalogDevices from the current Modules without touching the
        /// process image. Deserialize calls it after restoring saved settings.
        /// </summary>
        public void LoadCatalogData()
        {
            CatalogDevice = Gateway.EniGateway.GetCatalogDevices().FirstOrDefault(catalog => catalog.Group.Name.Equals("EL6752-xx10"));

            CatalogDevice = CreateCatalogSlave("EL6752", 0);

            CatalogDevices = CreateCatalogModulesOfSlave(Modules);
        }

        #endregion
    }
}
