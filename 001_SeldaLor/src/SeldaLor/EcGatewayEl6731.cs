using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaLor
{
    public class EcGatewayEl6731 : EcGatewayEl6731Base
    {
        #region Check for supported Gateway

        public static bool IsSupportedGateway(EcEniEngine.EcEniSlave slave)
        {
            // An argument check that fails logs the problem and reports the gateway as
            // unsupported.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "Invalid argument."))
                return false;

            // check if the Gateway type is supported by the engine
            if (!EcEniEngine.EcEniEngineDefaults.IsSupported(EcEniEngine.EcEniGateway.EGatewayType.EL6731))
                return false;

            // check if the current configuration on that slave device supports this Gateway type
            if (!slave.Gateways.IsSupported(EcEniEngine.EcEniGateway.EGatewayType.EL6731))
                return false;

            return true;
        }

        #endregion

        #region Constructor, To-String and Tree-Name

        internal EcGatewayEl6731(EcSlave slave)
            : base(slave)
        {
        }

        public override string ToString()
        {
            return Name;
        }

        public override string ToTreeName()
        {
            return "EL6731 - Gateway for Profibus masters";
        }

        #endregion

        #region Serialization / Deserialization

        public override object Serialize()
        {
            El6731ConfigDevice config_device = new El6731ConfigDevice();
            config_device.Settings = Settings;
            // Every child is serialized, and the results are split by config type. Anything that
            // is neither slave nor module config is dropped.
            config_device.Slaves = Children.Select(a => a.Serialize() as EcGatewayEl6731Slave.El6731ConfigSlave).Where(a => a != null).ToList();
            config_device.Modules = Children.Select(a => a.Serialize() as EcGatewayEl6731Module.El6731ConfigModule).Where(a => a != null).ToList();
            config_device.Tree = Tree.Serialize() as List<EcTree.ConfigEntry>;
            return config_device;
        }

        /// <summary>
        /// Slaves and modules are rebuilt before the tree is restored, because Tree.Deserialize
        /// resolves its entries against the list made of this gateway plus its children.
        /// </summary>
        public override void Deserialize(object data)
        {
            El6731ConfigDevice config_device = data as El6731ConfigDevice;
            if (config_device == null)
                return;

            // restore Gateway settings
            Settings = config_device.Settings;

            // delete all current children
            Children.Clear();

            // restore all Gateway slave devices
            foreach (var config_slave in config_device.Slaves)
            {
                EcGatewayEl6731Slave slave = new EcGatewayEl6731Slave(this);
                slave.Deserialize(config_slave);
                Children.Add(slave);
            }

            // restore all Gateway module devices
            var module_index = new Dictionary<EcGatewayEl6731Module, uint>();
            var prm_data = new Dictionary<EcGatewayEl6731Module, string[]>();
            foreach (var config_module in config_device.Modules)
            {
                EcGatewayEl6731Module module = new EcGatewayEl6731Module(this);
                module.Deserialize(config_module);
                Children.Add(module);

                // store the index & prm-data of the module in the catalog device for a latter restore
                module_index.Add(module, config_module.ModuleIndex);
                prm_data.Add(module, config_module.PrmDataValuesAsString);
            }

            // restore the auto-generated data part of the device (for example PDOs for GSD modules)
            ProcessImage.MarkDirty();

            // restore the tree structure of the device
            List<EcTreeDevice> all_devices = new List<EcTreeDevice>();
            all_devices.Add(this);
            all_devices.AddRange(Children);
            Tree = new EcTree();
            Tree.Deserialize(config_device.Tree, all_devices);

            // restore GSD module device assignments
            foreach (var entry in Tree.SortedEntries)
            {
                EcGatewayEl6731Slave catalog_parent = entry.Dst as EcGatewayEl6731Slave;
                if (catalog_parent != null)
                {
                    EcGatewayEl6731Module module = entry.Src as EcGatewayEl6731Module;
                    // Only modules created in this call have a stored index. Any other tree entry
                    // whose source is a module is skipped.
                    if (module != null && module_index.ContainsKey(module))
                    {
                        // The stored index selects an entry in the parent slave's catalog list. An
                        // index outside that list throws.
                        module.CatalogDevice = catalog_parent.CatalogDevices[(int)module_index[module]];
                        module.LoadCatalogData(catalog_parent, prm_data[module]);
                    }
                }
            }

            //update process image
            ProcessImage.MarkDirty();
        }

        #endregion

        #region Append mechanism

        public override bool CanAppend(EcTreeDevice parent, bool subModule)
        {
            // Nothing can be appended while the gateway is not activated.
            if (!Settings.Activated)
                return false;

            // A slave without a GSD file has no module catalog, so submodules can't be added under
            // it.
            if ((parent is EcGatewayEl6731Slave) && subModule && String.IsNullOrEmpty(((EcGatewayEl6731Slave)parent).Settings.GsdFile))
                return false;

            // Modules can't have submodules. Module appends under a module are retargeted to the
            // owning slave in Append.
            if ((parent is EcGatewayEl6731Module) && subModule)
                return false;

            return true;
        }

        public override bool Append(EcTreeDevice parent, EcEniEngine.EcEniGateway.CatalogDevice[] devices, bool skipUpdateDependencies = false)
        {
            // Returns false for a null or empty device list without changing the tree and without
            // sending a notification.
            if (devices == null || devices.Length == 0)
                return false;

            List<EcGatewaySlave> appendedDevices = new List<EcGatewaySlave>();
            foreach (var catalogDevice in devices)
            {
                // A catalog device is placed as a module when the parent is a module, or when the
                // parent is a slave whose name matches the device's catalog group. Everything else
                // becomes a new slave.
                if (parent is EcGatewayEl6731Module || (parent is EcGatewayEl6731Slave && ((EcGatewayEl6731Slave)parent).Name.Equals(catalogDevice.Group.Name)))
                {
                    #region Append Module device

                    uint typeData = 1;
                    EcTreeDevice parentDevice = parent;
                    if (parent is EcGatewayEl6731Module)
                    {
                        // retarget entries with module devices as parent to the upper slave device
                        var oldEntry = Tree.Entries.FirstOrDefault(a => a.Src == parent);
                        if (oldEntry != null)
                            parentDevice = oldEntry.Dst;
                    }

                    // get currently highest type data of module devices
                    var candidates = Tree.Entries.Where(a => a.Dst == parentDevice).ToList();
                    if (candidates.Count > 0)
                        typeData = candidates.Max(a => a.TypeDataAsUint) + 1;

                    // append catalog device as child of its parent (one of the supported parent slots)
                    // the child get's a continuous type data number (positive slot number)
                    EcGatewayEl6731Module module = new EcGatewayEl6731Module(this);
                    module.Name = String.Format("{0}. {1}", typeData, catalogDevice.Name);
                    module.CatalogDevice = catalogDevice;
                    module.LoadCatalogData(parentDevice as EcGatewayEl6731Slave, null); // will add it to the Process Image indirectly
                    AddModule(module);
                    ProcessImage.MarkSlaveDirty(module);

                    // normally just add it to the end of the tree entries list.
                    // this keeps the sort order of entries that are at the current max index and the new device will be at the end of this list
                    // but when successive modules are appended, we want to keep the same order, but have the new device as first module at this slot
                    // so we search the tree for the first module at this slot and insert it before, and increment the type data of following module devices.
                    uint nextTypeData = 1;
                    // When the parent is a module, the new module goes into the slot right after
                    // it. For example, appending after the module in slot 3 targets slot 4. When
                    // the parent is the slave itself, the new module targets slot 1.
                    var nextDevice = parent is EcGatewayEl6731Module ? Tree.Entries.FirstOrDefault(a => a.Src == parent) : null;
                    if (nextDevice != null)
                        nextTypeData = nextDevice.TypeDataAsUint + 1;

                    // search the tree for the first module at this slot
                    var firstDevice = Tree.Entries.FirstOrDefault(a => a.Dst == parentDevice && a.TypeDataAsUint == nextTypeData);
                    if (firstDevice != null)
                    {
                        MoveSubsequentModules(parentDevice, nextTypeData, 1); // move all next modules "down"
                        // Shifting the following modules up by one before inserting keeps slot
                        // numbers unique, so the new module takes slot nextTypeData and the
                        // existing module that held it moves to nextTypeData + 1.
                        Tree.Insert(Tree.Entries.IndexOf(firstDevice), parentDevice, module, nextTypeData); // insert new module as current next one
                    }
                    else
                        Tree.Add(parentDevice, module, nextTypeData); // normally just add it to the list end

                    appendedDevices.Add(module);
                    // Making the new device the parent means each later catalog device in the same
                    // call goes in right after it, so the order of the devices array is kept.
                    parent = module; // set next module parent as current module to ensure it will be appended as successor module

                    #endregion
                }
                else
                {
                    #region Append Slave device

                    // search for last appended slave
                    // next station no follows the highest station no (this gateway counts as 1)
                    int nextStationNo = 2;
                    var list = Tree.Entries.Where(a => a.Src is EcGatewayEl6731Slave).ToList();
                    if (list.Count > 0)
                        nextStationNo = list.Max(a => ((EcGatewayEl6731Slave)a.Src).Settings.StationNo) + 1;

                    EcGatewayEl6731Slave slave = new EcGatewayEl6731Slave(this);
                    // With station 2 this gives "Slave 1". The name is one less than the station
                    // number because the gateway itself is not counted.
                    slave.Name = String.Format("Slave {0}", nextStationNo - 1); // don't count this gateway device in the slave name
                    slave.CatalogDevice = catalogDevice;
                    // The cast to ushort wraps around if the highest station number is already
                    // ushort.MaxValue.
                    slave.Settings.StationNo = (ushort)nextStationNo;
                    slave.LoadCatalogData(); // will add it to the Process Image indirectly
                    AddSlave(slave);
                    ProcessImage.MarkSlaveDirty(slave);

                    // normally just add it to the end of the tree entries list.
                    // this keeps the sort order of entries that are at the current max index and the new device will be at the end of this list
                    // but when successive modules are appended, we want to keep the same order, but have the new device as first module at this slot
                    // so we search the tree for the first module at this slot and insert it before, and increment the type data of following module devices.
                    uint nextTypeData = 1;
                    // When the parent is a slave, the new slave goes into the slot after it. When
                    // the parent is the gateway, it targets slot 1.
                    var nextDevice = Tree.Entries.FirstOrDefault(a => a.Src == parent);
                    if (nextDevice != null)
                        nextTypeData = nextDevice.TypeDataAsUint + 1;

                    // search the tree for the first module at this slot
                    var firstDevice = Tree.Entries.FirstOrDefault(a => a.Src is EcGatewayEl6731Slave && a.TypeDataAsUint == nextTypeData);
                    if (firstDevice != null)
                    {
                        // Moves the slaves at or after nextTypeData down by one so the inserted
                        // slave can take that slot.
                        MoveSubsequentSlaves(slave, nextTypeData, 1); // move all next modules "down"
                        Tree.Insert(Tree.Entries.IndexOf(firstDevice), this, slave, nextTypeData); // insert new module as current next one
                    }
                    else
                        Tree.Add(this, slave, nextTypeData); // normally just add it to the list end

                    appendedDevices.Add(slave);
                    parent = slave; // set next module parent as current slave to ensure it will be appended as successor module

                    #endregion
                }
            }

            // One notification is sent for the whole batch, after all devices have been placed.
            Slave.Device.Notifier.Add(NotificationCode.EOnAppendGatewayDevice, appendedDevices.ToArray());

            // The return value comes from the dependency update. A non-empty append with
            // skipUpdateDependencies set returns whatever UpdateGatewayDependencies reports for
            // that case.
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        #endregion

        #region Import ENI

        /// <summary>
        /// Import slave from ENI
        /// </summary>
        /// <param name="slave">ENI definitions of slave.</param>
        public override void ConfigureEsiSlave(EcEniEngine.EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            Dictionary<EcGatewaySlave, EcEniEngine.EcEniGatewaySlave> createdDevices = new Dictionary<EcGatewaySlave, EcEniEngine.EcEniGatewaySlave>();

            // get Gateway definition
            var gateway = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.EL6731)
                as EcEniEngine.EcEniGatewayEl6731;

            ConfigureEniGateway(gateway, createdDevices);
        }

        public override void ImportEniSlave(EcEniEngine.EcEniSlave slave)
        {
            // get Gateway definition
            var gateway = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.EL6731)
                as EcEniEngine.EcEniGatewayEl6731;
            // Without a gateway definition of this type, nothing is imported and the current
            // settings are kept.
            if (gateway == null)
                return;

            // import PDOs
            Settings.Pdos = ((EcEniEngine.EcEniGatewayEl6731Base)gateway).Settings.Pdos.Select(a => EcSlaveCfgPdo.ConvertPdo(a)).ToList();

            // import init. commands
            Settings.InitCmds = ((EcEniEngine.EcEniGatewayEl6731Base)gateway).Settings.InitCmds.Select(a => EcSlaveCfgCoe.CreateEniInitCmd(a)).ToList();
        }

        protected override EcEniEngine.EcEniGatewayEl6731BaseSlave CreateEniGatewayEl6731BaseSlave(EcEniEngine.EcEniGatewayEl6731Base eniGateway)
        {
            return new EcEniEngine.EcEniGatewayEl6731Slave(eniGateway as EcEniEngine.EcEniGatewayEl6731);
        }

        protected override EcEniEngine.EcEniGatewayEl6731BaseModule CreateEniGatewayEl6731BaseModule(EcEniEngine.EcEniGatewayEl6731Base eniGateway)
        {
            return new EcEniEngine.EcEniGatewayEl6731Module(eniGateway as EcEniEngine.EcEniGatewayEl6731);
        }

        #endregion

        #region Children

        /// <summary>
        /// Add children slave device
        /// </summary>
        public void AddSlave(EcGatewayEl6731Slave slave)
        {
            Children.Add(slave);
        }

        public void AddModule(EcGatewayEl6731Module module)
        {
            Children.Add(module);
        }


        #endregion

        /// <summary>
        /// Append a new device as slave
        /// </summary>
        /// <param name="slotNr">Slot no of catalog device to be appended</param>
        /// <param name="moduleIdent">Module ident number of device to be appended</param>
        public EcGatewayEl6731Slave AppendSlave(uint slotNr, uint moduleIdent, string name, bool skipUpdateDependencies = false)
        {
            var childModule = new EcGatewayEl6731Slave(this);
            childModule.Name = name;
            // uint.Parse throws if any catalog id is not numeric. If no id matches, CatalogDevice
            // is null.
            childModule.CatalogDevice = EniGateway.GetCatalogDevices().FirstOrDefault(a => uint.Parse(a.Id) == moduleIdent);
            childModule.LoadCatalogData();
            AddSlave(childModule);
            // The given slot number is used as it is, without shifting the slaves that follow it.
            Tree.Add(this, childModule, slotNr);
            ProcessImage.MarkSlaveDirty(childModule);
            UpdateGatewayDependencies(false);
            return childModule;
        }

        #region Configuration data

        public class El6731ConfigDevice
        {
            public EcGatewayEl6731Base.El6731Settings Settings { get; set; }

            public List<EcGatewayEl6731Slave.El6731ConfigSlave> Slaves { get; set; }

            public List<EcGatewayEl6731Module.El6731ConfigModule> Modules { get; set; }

            public List<EcTree.ConfigEntry> Tree { get; set; }
        }

        #endregion
    }
}
