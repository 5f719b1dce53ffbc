using System;
using System.Linq;
using System.Collections.Generic;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// Class that represents a gateway to Ethernet CAT (EL6752),  which this class
    /// is inherited from.
    /// </summary>
    public class EcGatewayEl6752Base : EcGateway
    {
        /// <summary>
        /// This class descripes the settings of the EL6752 gateway.
        /// </summary>
        public class El6752Settings
        {
            /// <summary>
            /// Specifies whether the gateway shall be activated or not.
            /// </summary>
            private bool activated;
            /// <summary>
            /// MAC-ID of the slave.
            /// </summary>
            private ushort macId;
            /// <summary>
            /// Baudrate of the device.
            /// </summary>
            private ushort baudrate;
            /// <summary>
            /// IO Cycle time.
            /// </summary>
            private ushort ioCycleTime;
            /// <summary>
            /// If true, QuickConnect will be activated. 
            /// </summary>
            private bool quickConnect;
            /// <summary>
            /// PDO assignment list.
            /// </summary>
            private List<EcSlaveCfgPdo.Pdo> pdos;
            /// <summary>
            /// SDO mapping list.
            /// </summary>
            private List<EcSlaveCfgCoe.InitCmd> initCmds;

            #region Properties
            /// <summary>
            /// Specifies whether the gateway shall be activated or not.
            /// </summary>
            public bool Activated { get { return activated; } set { activated = value; } }
            /// <summary>
            /// MAC-ID of the slave.
            /// </summary>
            public ushort MacId { get { return macId; } set { macId = value; } }
            /// <summary>
            /// Baudrate of the device.
            /// </summary>
            public ushort Baudrate { get { return baudrate; } set { baudrate = value; } }
            /// <summary>
            /// IO Cycle time.
            /// </summary>
            public ushort IoCycleTime { get { return ioCycleTime; } set { ioCycleTime = value; } }
            /// <summary>
            /// If true, QuickConnect will be activated. 
            /// </summary>
            public bool QuickConnect { get { return quickConnect; } set { quickConnect = value; } }
            /// <summary>
            /// PDO assignment list.
            /// </summary>
            public List<EcSlaveCfgPdo.Pdo> Pdos { get { return pdos; } set { pdos = value; } }
            /// <summary>
            /// SDO mapping list.
            /// </summary>
            public List<EcSlaveCfgCoe.InitCmd> InitCmds { get { return initCmds; } set { initCmds = value; } }
            #endregion

            /// <summary>
            /// EL6752Settings constructor.
            /// </summary>
            public El6752Settings()
            {
                // These are the defaults for a new gateway. They stay in force until
                // WriteOdEntries or a caller replaces them.
                MacId = 63;
                Baudrate = 3;
                IoCycleTime = 100;
                Pdos = new List<EcSlaveCfgPdo.Pdo>();
                InitCmds = new List<EcSlaveCfgCoe.InitCmd>();
            }

        }


        /// <summary>
        /// Settings holds the configured values. ConfigureEniGateway copies them into the process
        /// image on every rebuild.
        /// </summary>
        private El6752Settings settings;
        /// <summary>
        /// The EL6752 gateway settings.
        /// </summary>
        public El6752Settings Settings { get { return settings; } set { settings = value; } }


        #region Gateway Dictionary

        /// <summary>
        /// Maps a gateway device to a process image device.
        /// </summary>
        private readonly Dictionary<EcGatewaySlave, EcEniGatewaySlave> gwDeviceToPiDeviceMapping = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();

        #endregion

        #region Public methods

        /// <summary>
        /// Constructs a EcGatewayEl6752Base object.
        /// </summary>
        /// <param name="slave"></param>
        protected EcGatewayEl6752Base( EcSlave slave )
            :
            base( slave )
        {
            // Settings is set here, so the overrides below can read it without a null check unless
            // a caller assigns null later.
            Settings = new El6752Settings();
        }

        #region System.Object overrides

        /// <summary>
        /// See System.Object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The display name is used as the string form.
            return Name;
        }

        #endregion

        /// <summary>
        /// See EcGatewayDevice.
        /// </summary>
        /// <returns></returns>
        public override string ToTreeName()
        {
            return AppStrings.ResourceStrings.GW_EL6752_TREE_NAME();
        }

        #region EcGateway
        /// <summary>
        /// See EcGateway.
        /// </summary>
        /// <returns></returns>
        public override bool GatewayIsActivated()
        {
            // The gateway counts as activated exactly when its stored setting is on.
            return Settings.Activated;
        }


        /// <summary>
        /// See EcGateway.
        /// </summary>
        /// <param name="force"></param>
        public override void OnRebuildProcessImage(bool force)
        {
            // Cast the gateway
            var eniGateway = EniGateway as EcEniGatewayEl6752Base;
            // Configure the new process gateway
            ConfigureEniGateway(eniGateway, gwDeviceToPiDeviceMapping);
        }


        #endregion

        #region EcGatewayDevice
        /// <summary>
        /// See EcGatewayDevice.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override bool CanRemove(EcTreeDevice parent)
        {
            return Settings.Activated;
        }

        /// <summary>
        /// See EcGatewayDevice.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="skipUpdateDependencies"></param>
        /// <returns></returns>
        public override bool Remove(EcTreeDevice device, bool skipUpdateDependencies = false)
        {
            // Try getting the tree entry
            var entry = Tree.Entries.FirstOrDefault(e => e.Src == device);
            // Check reference + check whether entry is in tree
            if (entry == null)
                return false;

            // Get the data
            var entryTypeData = entry.TypeDataAsUint;

            // A module removal only shifts the modules that follow it on the same slave. For
            // example, removing slot 2 moves slots 3 and up down by one. A slave removal first
            // drops the modules attached to it, then shifts the slaves that follow.
            if (device is EcGatewayEl6752Module)
            {
                // Move the slots on the other end
                MoveSubsequentModules(entry.Dst, entryTypeData + 1u, -1);
            }
            else
            {
                // Remove all subsequents
                foreach (var subsequent in Tree.Entries.Where(e => e.Dst == device))
                {
                    Tree.Remove(subsequent);
                    Children.Remove(subsequent.Src);
                }
                // Move slots on the other side
                MoveSubsequentSlaves(device, entryTypeData + 1u, -1);
            }


            // Remove this device
            Tree.Remove(entry);
            // The entry is taken out of the tree and the children before its process image device
            // is dropped and the removal is announced. The notification is queued after the device
            // is gone.
            Children.Remove(entry.Src);
            ProcessImage.MarkDirty();
            Slave.Device.Notifier.Add(NotificationCode.EOnRemoveGatewayDevice, entry.Src);

            // Update dependencies
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// See EcGatewayDevce.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public override List<EcSlaveCfgPdo.Pdo> GetPdosOfSlotModuleEntry(EcTreeDevice device)
        {
            // Try casting to 'EcGatewayEl6752Base'
            var coupler = device as EcGatewayEl6752BaseSlave;
            if (coupler != null)
            {
                // Try caching the synchronous process image
                var engCoupler = GetProcessImageDevice(coupler) as EcEniGatewaySlave;
                // A coupler's PDOs come from its process image slave. They exist only after a
                // rebuild has mapped the coupler; otherwise the method falls through to the empty
                // list.
                if (engCoupler != null)
                    return engCoupler.ProcessImagePdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo)).ToList();
            }
            // Try casting to 'EcGatewayEl6752Module'
            var module = device as EcGatewayEl6752BaseModule;
            if (module != null)
                return module.Pdos;

            // Failed - return empyt list
            return new List<EcSlaveCfgPdo.Pdo>();
        }

        /// <summary>
        /// See EcGatewayDevice.
        /// </summary>
        /// <param name="gatewayDevice"></param>
        /// <returns></returns>
        public override EcEniGatewayDevice GetProcessImageDevice(EcGatewayDevice gatewayDevice)
        {
            // Check if device is this gateway gateway
            if (gatewayDevice is EcGateway)
                return EniGateway;
            // Check device type
            if (gatewayDevice is EcGatewaySlave && gwDeviceToPiDeviceMapping.ContainsKey((EcGatewaySlave)gatewayDevice))
                return gwDeviceToPiDeviceMapping[(EcGatewaySlave)gatewayDevice];
            // Devices that are neither this gateway nor mapped by the last rebuild have no process
            // image device.
            return null;
        }

        /// <summary>
        /// See EcGatewayDevice.
        /// </summary>
        /// <param name="gatewaySlave"></param>
        /// <returns></returns>
        public override List<EcEniSlavePdo.Pdo> GetProcessImagePdosOfSlave(EcGatewaySlave gatewaySlave)
        {
            // A new list is returned, so callers may change it without altering the mapped slave's
            // list. The result is empty when the slave is not mapped.
            var pdos = new List<EcEniSlavePdo.Pdo>();
            if (gwDeviceToPiDeviceMapping.ContainsKey(gatewaySlave))
            {
                pdos.AddRange(gwDeviceToPiDeviceMapping[gatewaySlave].ProcessImagePdos);
            }
            return pdos;
        }

        /// <summary>
        /// See EcGatewayDevice.
        /// </summary>
        /// <returns></returns>
        public override List<EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            // Reading is handed to the process image gateway, so the values reflect the last
            // rebuild rather than Settings.
            return EniGateway.ReadOdEntries();
        }


        /// <summary>
        /// See EcGatewayDevice.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public override bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // General settings
            Settings.Activated = uint.Parse(EcEniGateway.GetOdValue(entries, 0x01, 0x00, AppStrings.ResourceStrings.GW_ACTIVATED())) == 1;

            // Physical Layer Setup
            Settings.MacId = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0x00, AppStrings.ResourceStrings.GW_ECAT_MAC_ID()));
            // The byte cast keeps only the low 8 bits of the parsed value, for example 300 becomes
            // 44. uint.Parse throws on text that is not an unsigned decimal number, and the
            // settings read before that point stay changed.
            Settings.Baudrate = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0x01, AppStrings.ResourceStrings.GW_BAUDRATE()));

            // Configure IO communication
            Settings.IoCycleTime = (ushort)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0x02, AppStrings.ResourceStrings.GW_IO_CYCLE_TIME()));
            // Only the value 1 turns QuickConnect on; any other number turns it off.
            Settings.QuickConnect = uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0x03, AppStrings.ResourceStrings.GW_ACTIVATED())) == 1;

            // Update Process Image
            ProcessImage.MarkDirty();

            // Update Gateway Dependencies
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// See EcGatewayDevice.
        /// </summary>
        /// <returns></returns>
        public override EcEniGatewayDevice.OdAction[] GetOdActions()
        {
            // The actions come from the process image gateway, as for ReadOdEntries.
            return EniGateway.GetOdActions();
        }
        #endregion

        /// <summary>
        /// See EcGatewayEl6752BasSlave.
        /// </summary>
        /// <param name="skipUpdateDependencies"></param>
        /// <returns></returns>
        public bool UpdateSettings(bool skipUpdateDependencies = false)
        {
            // Update Process Image
            ProcessImage.MarkDirty();
            // Update devices
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Configures an EcEniGatewayEl6752Base object.
        /// </summary>
        /// <param name="eniGateway"></param>
        /// <param name="piSlaveMapping"></param>
        protected void ConfigureEniGateway(EcEniGatewayEl6752Base eniGateway, Dictionary<EcGatewaySlave, EcEniGatewaySlave> piSlaveMapping)
        {
            // Update the settings
            eniGateway.Settings.Activated = Settings.Activated;
            // All plain settings are copied before eniGateway.UpdateSettings runs, so that call
            // sees the current values.
            eniGateway.Settings.MacId = Settings.MacId;
            eniGateway.Settings.Baudrate = Settings.Baudrate;
            eniGateway.Settings.IoCycleTime = Settings.IoCycleTime;
            eniGateway.Settings.QuickConnect = Settings.QuickConnect;
            // Convert PDOs
            eniGateway.Settings.Pdos = Settings.Pdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo, true)).ToList();
            // Convert InitCmds
            eniGateway.Settings.InitCmds = Settings.InitCmds.Select(initCmd => EcSlaveCfgCoe.CreateEniInitCmd(initCmd)).ToList();
            // Update settings
            eniGateway.UpdateSettings();
            // Clear slave mapping
            piSlaveMapping.Clear();
            // Clear children and tree
            eniGateway.Children.Clear();
            // The mapping, children and tree are rebuilt from scratch on every call. References to
            // process image devices from an earlier rebuild are no longer in the mapping
            // afterwards.
            eniGateway.Tree.Clear();
            // Sort the tree
            var treeEntries = Tree.SortedEntries;

            #region Create Process Image Slaves
            // Iterate through soft master slave collection
            foreach (var entry in treeEntries)
            {
                // Cast Src to a coupler device
                var srcAsCoupler = entry.Src as EcGatewayEl6752BaseSlave;
                // Slaves are created in a pass of their own, before any module, so that the module
                // pass can look up each parent in piSlaveMapping. An entry with type data 0 ends
                // this pass at once; no later entry in the sorted tree gets a process image slave.
                if (srcAsCoupler != null)
                {
                    // Cache type data
                    var typeData = entry.TypeDataAsUint;
                    // Check for unnnecessary operation
                    if (typeData == 0)
                        break;
                    // Create pi slave
                    var piSlave = CreateEniGatewayEl6752BaseSlave(eniGateway);
                    piSlave.Name = srcAsCoupler.Name;
                    piSlave.CatalogDevice = srcAsCoupler.CatalogDevice;
                    
                    piSlave.Settings.MacId = srcAsCoupler.Settings.MacId;

                    piSlave.Settings.CheckVendorId = srcAsCoupler.Settings.CheckVendorId;
                    piSlave.Settings.VendorId = srcAsCoupler.Settings.VendorId;

                    piSlave.Settings.CheckDeviceType = srcAsCoupler.Settings.CheckDeviceType; ;
                    piSlave.Settings.DeviceType = srcAsCoupler.Settings.DeviceType;

                    piSlave.Settings.CheckProductCode = srcAsCoupler.Settings.CheckProductCode;
                    piSlave.Settings.ProductCode = srcAsCoupler.Settings.ProductCode;

                    piSlave.Settings.CheckRevision = srcAsCoupler.Settings.CheckRevision;
                    piSlave.Settings.Revision = srcAsCoupler.Settings.Revision;
                    
                    piSlave.Settings.PolledProduced = srcAsCoupler.Settings.PolledProduced;
                    piSlave.Settings.PolledConsumed = srcAsCoupler.Settings.PolledConsumed;
                    piSlave.Settings.PolledExpectedPacketRate = srcAsCoupler.Settings.PolledExpectedPacketRate;
                    
                    piSlave.Settings.BitStrobedProduced = srcAsCoupler.Settings.BitStrobedProduced;
                    piSlave.Settings.BitStrobedConsumed = srcAsCoupler.Settings.BitStrobedConsumed;
                    piSlave.Settings.BitStrobedExpectedPacketRate = srcAsCoupler.Settings.BitStrobedExpectedPacketRate;
                  
                    piSlave.Settings.StateProduced = srcAsCoupler.Settings.StateProduced;
                    piSlave.Settings.StateConsumed = srcAsCoupler.Settings.StateConsumed;
                    piSlave.Settings.StateUseCyclic = srcAsCoupler.Settings.StateUseCyclic;
                    piSlave.Settings.StateSendRate = srcAsCoupler.Settings.StateSendRate;
                    piSlave.Settings.StateInhibitTime = srcAsCoupler.Settings.StateInhibitTime;
                    piSlave.Settings.StateAcknowledge = srcAsCoupler.Settings.StateAcknowledge;
                    piSlave.Settings.StateAcknowledgeTimeout = srcAsCoupler.Settings.StateAcknowledgeTimeout;
                    piSlave.Settings.StateAcknowledgeRetryLimit = srcAsCoupler.Settings.StateAcknowledgeRetryLimit;

                    piSlave.Settings.MaxStartups = srcAsCoupler.Settings.MaxStartups;
                    piSlave.Settings.CouplerState = srcAsCoupler.Settings.CouplerState;

                    // Create startups
                    piSlave.Startups.Clear();
                    // Each startup is copied into a new process image startup object, so the two
                    // lists can be changed independently.
                    foreach (var startup in srcAsCoupler.Startups)
                    {
                        var piStartup = new EcEniGatewayEl6752BaseSlave.El6752SlaveStartup()
                        {
                            ClassId = startup.ClassId,
                            InstanceId = startup.InstanceId,
                            AttributeId = startup.AttributeId,
                            Value = startup.Value,
                            Name = startup.Name
                        };
                        piSlave.Startups.Add(piStartup);
                    }

                    piSlave.EdsContent = srcAsCoupler.EdsContent;
                    // Add the new process image to the tree
                    eniGateway.AddSlave(piSlave);
                    // Add to tree
                    eniGateway.Tree.Add(eniGateway, piSlave, typeData);
                    // Dependencies are updated per slave as it is added. The whole gateway is
                    // updated once more after both passes.
                    eniGateway.UpdateGatewaySlaveDependencies(piSlave, true);

                    // Register Device-Mapping
                    piSlaveMapping.Add(srcAsCoupler, piSlave);
                }
            }
            #endregion

            #region Create Process Image Modules
            // Iterate through soft master slave collection
            foreach (var entry in treeEntries)
            {
                // Cast Dst to a gateway device
                var dstAsGatewayDevice = entry.Dst as EcGatewayEl6752BaseSlave;
                // Only modules whose parent slave was mapped in the first pass get an image. A
                // module under a slave that was skipped, or that came after the pass ended, is
                // left out.
                if (dstAsGatewayDevice != null && piSlaveMapping.ContainsKey(dstAsGatewayDevice))
                {
                    var piRefSlave = piSlaveMapping[dstAsGatewayDevice] as EcEniGatewayEl6752BaseSlave;
                    // Cast Src to a module device
                    var srcAsEl6752Module = entry.Src as EcGatewayEl6752BaseModule;
                    if (srcAsEl6752Module != null)
                    {
                        // Cache type data
                        var typeData = entry.TypeDataAsUint;
                        // Check for unnnecessary operation
                        if (typeData == 0)
                            break;
                        // Create pi slave
                        var piModule = CreateEniGatewayEl6752BaseModule(eniGateway);
                        // The module name is built from its slot number. For example, type data 3
                        // formats the module base name with 3.
                        piModule.Name = string.Format(AppStrings.ResourceStrings.MODULE_BASE_NAME(), typeData);
                        piModule.CatalogDevice = srcAsEl6752Module.CatalogDevice;
                        // Load PDOs
                        piModule.LoadCatalogData(piRefSlave);
                        // Add the new process image to the tree
                        eniGateway.AddModule(piModule);
                        // Add to tree
                        eniGateway.Tree.Add(piRefSlave, piModule, typeData);
                        eniGateway.UpdateGatewaySlaveDependencies(piModule, true);

                        // Register Device-Mapping
                        piSlaveMapping.Add(srcAsEl6752Module, piModule);
                    }
                }
            }
            #endregion
            // Update dependencies
            eniGateway.UpdateGatewayDependencies();
        }

        /// <summary>
        /// Create an process gateway base slave. Call this method to override "EcGatewayEl6752BaseSlave" process image slave
        /// instance creation.
        /// </summary>
        /// <param name="eniGateway"></param>
        /// <returns></returns>
        protected virtual EcEniGatewayEl6752BaseSlave CreateEniGatewayEl6752BaseSlave(EcEniGatewayEl6752Base eniGateway)
        {
            // The rebuild sets properties on the returned object right away. A derived gateway
            // must return an instance here whenever the tree holds a slave entry with non-zero
            // type data.
            return null;
        }

        /// <summary>
        /// Create an process gateway base module. Call this method to override "EcGatewayEl6752BaseModule" process image module
        /// instance creation.
        /// </summary>
        /// <param name="eniGateway"></param>
        /// <returns></returns>
        protected virtual EcEniGatewayEl6752BaseModule CreateEniGatewayEl6752BaseModule(EcEniGatewayEl6752Base eniGateway)
        {
            // The rebuild sets properties on the returned object right away. A derived gateway
            // must return an instance here whenever a mapped slave has a module entry with
            // non-zero type data.
            return null;
        }

        #endregion
    }
}
