/*
 * Models an EL6752-0010 gateway as a slave with modules chained beneath it. The model is kept in
 * two places that must agree: Children holds the objects, and Tree holds their parent links and
 * slot numbers. Append and AppendSlave create children, add them to Children, place them in Tree
 * and mark the process image dirty. Serialize writes settings, children and tree into an
 * El67520010ConfigDevice. Deserialize rebuilds the children first, then the tree from those
 * objects, then reattaches each module's catalog device through its tree link. ImportEniSlave and
 * ConfigureEsiSlave move settings between this object and the matching ENI gateway.
 */
namespace SeldaLor {
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using EcResources.Properties;
    using EcResources.Logger;

    using EcEniEngine;

    public class EcGatewayEl67520010 : EcGatewayEl6752Base {

        #region IsSupportedGateway()
        /// <summary>
        /// Checks if this slave is supported by this gateway.
        /// </summary>
        /// <param name="slave"></param>
        /// <returns></returns>
        public static bool IsSupportedGateway(EcEniSlave slave) {

            // The checks run in order: the argument assertion, then engine-wide support for the
            // EL6752_0010 type, then the slave's own gateway list; the first failing check returns
            // false.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, Strings.Error_InvalidParameter)) {
                return false;
            }

            if (!EcEniEngineDefaults.IsSupported(EcEniGateway.EGatewayType.EL6752_0010)) {
                return false;
            }

            if (!slave.Gateways.IsSupported(EcEniGateway.EGatewayType.EL6752_0010)) {
                return false;
            }

            return true;
        }
        #endregion

        #region Constructor (also Initializing of Gateway)
        /// <summary>
        /// Constructor. Will be called by automated initializing.
        /// </summary>
        /// <param name="h"></param>
        internal EcGatewayEl67520010(EcSlave h) : base(h) {
            // The gateway's own MacId starts at 1, but Deserialize replaces the whole Settings
            // object, so this default only lasts for gateways that are not restored.
            this.Settings.MacId = 1;
        }
        #endregion

        #region public override string ToString()
        /// <summary>
        /// Returns a name of this class.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return this.Name;
        }
        #endregion

        #region public override string ToTreeName()
        /// <summary>
        /// Returns a tree name for the slave.
        /// </summary>
        /// <returns></returns>
        public override string ToTreeName() {
            return Strings.EcGatewayEl67520010_TreeName;
        }
        #endregion

        #region Serialize()
        /// <summary>
        /// Returns a serialized object.
        /// </summary>
        /// <returns></returns>
        public override object Serialize() {
            // Every child is serialized twice, once for each list, and the as casts sort the
            // results: slave configs go only to Slaves, module configs only to Modules, and any
            // other child is dropped. The tree is written separately, and Deserialize rebuilds it
            // from the restored children.
            return new El67520010ConfigDevice {
                Settings = this.Settings,
                Slaves = Children.Select(s => s.Serialize() as EcGatewayEl67520010Slave.El67520010ConfigSlave).Where(o => o != null).ToList(),
                Modules = Children.Select(o => o.Serialize() as EcGatewayEl67520010Module.El67520010ConfigModule).Where(o => o != null).ToList(),
                Tree = this.Tree.Serialize() as List<EcTree.ConfigEntry>
            };
        }
        #endregion

        #region Deserialize(object data)
        /// <summary>
        /// Deserializes an object into the gateway.
        /// </summary>
        /// <param name="data"></param>
        public override void Deserialize(object data) {
            // Input of any other type, or null, leaves the gateway untouched.
            var cfg = data as El67520010ConfigDevice;

            if (cfg == null) {
                return;
            }

            this.Settings = cfg.Settings;

            // Children is emptied before the rebuild, so earlier children don't survive it; stored
            // slaves are added first, then stored modules.
            this.Children.Clear();

            foreach (var cfgSlave in cfg.Slaves) {
                var newSlave = new EcGatewayEl67520010Slave(this);
                newSlave.Deserialize(cfgSlave);
                this.Children.Add(newSlave);
            }

            // Keeps each restored module's stored ModuleIndex, which is needed once the tree
            // exists to pick that module's catalog device from its parent slave.
            var modules = new Dictionary<EcGatewayEl67520010Module, uint>();
            foreach (var cfgModule in cfg.Modules) {
                var newModule = new EcGatewayEl67520010Module(this);
                newModule.Deserialize(cfgModule);
                this.Children.Add(newModule);
                modules.Add(newModule, cfgModule.ModuleIndex);
            }

            // Called only after every restored child carries its stored UniqueId.
            this.SyncUniqueIdCounter();

            // Now prepare the entire tree
            var treeCandidates = new List<EcTreeDevice>();
            // The gateway itself must be a candidate because slave entries use it as their
            // destination.
            treeCandidates.Add(this);
            treeCandidates.AddRange(Children);

            this.Tree = new EcTree();
            this.Tree.Deserialize(cfg.Tree, treeCandidates);

            // Only entries that link a restored module directly to a slave resolve a catalog
            // device here. Example: a module stored with ModuleIndex 2 under slave S gets
            // S.CatalogDevices[2] and then loads its PDOs from S. The stored index must be valid
            // for S's catalog list.
            foreach (var entry in this.Tree.SortedEntries) {
                var dstSlave = entry.Dst as EcGatewayEl67520010Slave;
                if (dstSlave != null) {
                    var srcModule = entry.Src as EcGatewayEl67520010Module;
                    if (srcModule != null && modules.ContainsKey(srcModule)) {
                        srcModule.CatalogDevice = dstSlave.CatalogDevices[(int)modules[srcModule]];
                        srcModule.LoadCatalogData(dstSlave);
                    }
                }
            }

            // The whole process image is marked dirty because every child was replaced.
            ProcessImage.MarkDirty();
        }
        #endregion

        #region CanAppend()
        /// <summary>
        /// Tells the caller if another device can be appened to given gateway.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="subModule"></param>
        /// <returns></returns>
        public override bool CanAppend(EcTreeDevice parent, bool subModule) {
            // The checks run in order. A deactivated gateway accepts nothing, and a module takes
            // no sub-modules. Once any slave exists, neither the gateway nor a slave accepts
            // another device that is not a sub-module.
            if (this.Settings.Activated == false) {
                return false;
            }

            if (parent is EcGatewayEl67520010Module && subModule == true) {
                return false;
            }

            // don't allow more than 1 slave
            if (parent is EcGatewayEl67520010 && subModule == false && this.Children.OfType<EcGatewayEl67520010Slave>().Any()) {
                return false;
            }

            if (parent is EcGatewayEl67520010Slave && subModule == false && this.Children.OfType<EcGatewayEl67520010Slave>().Any()) {
                return false;
            }

            return true;
        }
        #endregion

        #region Append()
        /// <summary>
        /// Appends a CatalogDevice to the Gateway (parent).
        /// The first CatalogDevice allways becomes a SubModule of the parent.
        /// When there are multiple CatalogDevice they are placed after another and become SubModules of parent.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="devices"></param>
        /// <param name="skipUpdateDependencies"></param>
        /// <returns></returns>
        public override bool Append(EcTreeDevice parent, EcEniGateway.CatalogDevice[] devices, bool skipUpdateDependencies = false) {

            // Null or empty input returns false before anything is created or placed in the tree.
            if (devices == null || devices.Length == 0) {
                return false;
            }

            // max 1 devices at parent gateway
            if (parent is EcGatewayEl67520010 && devices.Length > 1) {
                return false;
            }

            // A slave cannot take a Slave-group device first; only devices[0] is checked here.
            if (parent is EcGatewayEl67520010Slave && devices[0].Group.Name.Equals("Slave")) {
                return false;
            }

            var appendedSlaves = new List<EcGatewaySlave>();

            // Each created device becomes the parent for the next one, so several devices form a
            // chain. Once parent is a module, every later device also takes the module branch,
            // whatever its group.
            foreach (var append in devices) {
                // The module branch handles a module parent, or a slave parent with a non-Slave
                // device; everything else, such as the gateway as parent, creates a slave.
                if (parent is EcGatewayEl67520010Module || (parent is EcGatewayEl67520010Slave && !append.Group.Name.Equals("Slave"))) {

                    var parentModules = parent;

                    // There can be a chaining of Gateway -> Device -> Module -> Module -> ...
                    // If that's the case we want to put the new Module after as a child.
                    if (parent is EcGatewayEl67520010Module) {
                        var willBeTheParent = this.Tree.Entries.FirstOrDefault(e => e.Src == parent);
                        if (willBeTheParent != null) {
                            parentModules = willBeTheParent.Dst;
                        }
                    }

                    // The name number is one more than the highest slot under the new module's
                    // parent, or 1 if it has none. Example: children at slots 1 and 3 give
                    // "Module.4.<name>". It only forms the name; the tree slot is computed below
                    // and can differ.
                    var parentModuleIdx = 1u;
                    var parentModuleChildren = this.Tree.Entries.Where(e => e.Dst == parentModules).ToList();
                    if (parentModuleChildren.Count > 0) {
                        parentModuleIdx = parentModuleChildren.Max(e => e.TypeDataAsUint) + 1;
                    }

                    // Create new EcGatewayEl67520010Module
                    var newModule = new EcGatewayEl67520010Module(this) {
                        Name = string.Format("Module.{0}.{1}", parentModuleIdx, append.Name),
                        CatalogDevice = append
                    };

                    newModule.LoadCatalogData(parentModules as EcGatewayEl6752BaseSlave);
                    
                    // AddModule only touches Children, so the tree entry is added separately
                    // below.
                    this.AddModule(newModule);
                    ProcessImage.MarkSlaveDirty(newModule);

                    // The tree slot is 1 when appending to a slave, so the new module comes first;
                    // after a module, it is the slot right after that module's own. Example: a
                    // parent module at slot 2 gives slot 3.
                    var newModuleIdx = (uint)1;

                    var previousModule = (parent is EcGatewayEl67520010Module) ? this.Tree.Entries.FirstOrDefault(e => e.Src == parent) : null;
                    if (previousModule != null) {
                        newModuleIdx = previousModule.TypeDataAsUint + 1;
                    }

                    var sameIdx = this.Tree.Entries.FirstOrDefault(e => e.Dst == parentModules && e.TypeDataAsUint == newModuleIdx);
                    // Clashes are checked only among entries under the same parent. On a clash the
                    // new entry takes the clashing entry's list position; otherwise it goes
                    // through Tree.Add.
                    if (sameIdx != null) {
                        // Move all subsequent modules before inserting
                        this.MoveSubsequentModules(parentModules, newModuleIdx, 1);
                        this.Tree.Insert(this.Tree.Entries.IndexOf(sameIdx), parentModules, newModule, newModuleIdx);
                    } else {
                        this.Tree.Add(parentModules, newModule, newModuleIdx);
                    }

                    appendedSlaves.Add(newModule);
                    parent = newModule;
                } else {

                    // The slave number is one more than the highest MacId among slaves already in
                    // the tree, or 1. Example: MacIds 1 and 4 give the name "<default name>.5" and
                    // MacId 5.
                    var lastEntries = this.Tree.Entries.Where(e => e.Src is EcGatewayEl67520010Slave).ToList();
                    var newSlaveIdx = 1;

                    if (lastEntries.Count > 0) {
                        newSlaveIdx = lastEntries.Max(e => ((EcGatewayEl67520010Slave)e.Src).Settings.MacId) + 1;
                    }

                    // Create new EcGatewayEl67520010Slave
                    var newSlave = new EcGatewayEl67520010Slave(this) {
                        Name = string.Format("{0}.{1}", EcEniEngineDefaults.DefaultSlaveName, newSlaveIdx),
                        CatalogDevice = append,
                    };

                    newSlave.Settings.MacId = (ushort)newSlaveIdx;
                    newSlave.LoadCatalogData();

                    this.AddSlave(newSlave);
                    ProcessImage.MarkSlaveDirty(newSlave);

                    // The slot comes right after the parent's own entry, or is 1 when the parent
                    // is no entry's source. Unlike the module branch, clashes are checked against
                    // all slave entries, and the slave always goes under the gateway itself.
                    var newIdx = (uint)1;
                    var requiredIndex = this.Tree.Entries.FirstOrDefault(e => e.Src == parent);
                    if (requiredIndex != null) {
                        newIdx = requiredIndex.TypeDataAsUint + 1;
                    }

                    var sameIdx = this.Tree.Entries.FirstOrDefault(e => e.Src is EcGatewayEl67520010Slave && e.TypeDataAsUint == newIdx);
                    if (sameIdx != null) {
                        // Move all subsequent slaves before inserting
                        this.MoveSubsequentSlaves(newSlave, newIdx, 1);
                        this.Tree.Insert(this.Tree.Entries.IndexOf(sameIdx), this, newSlave, newIdx);
                    } else {
                        this.Tree.Add(this, newSlave, newIdx);
                    }

                    appendedSlaves.Add(newSlave);
                    parent = newSlave;
                }
            }

            // One notification carries every device created by this call, raised before
            // dependencies are updated; the method's result comes from UpdateGatewayDependencies.
            Slave.Device.Notifier.Add(NotificationCode.EOnAppendGatewayDevice, appendedSlaves.ToArray());

            return UpdateGatewayDependencies(skipUpdateDependencies);
        }
        #endregion

        #region public void ConfigureEsiSlave(EcEniSlave slave, bool skipUpdateDependencies = false)
        /// <summary>
        /// Configures ESI slave.
        /// </summary>
        /// <param name="slave"></param>
        public override void ConfigureEsiSlave(EcEniSlave slave, bool skipUpdateDependencies = false) {

            // The device-to-ENI map starts empty and is handed to ConfigureEniGateway with the ENI
            // gateway found by type; the as cast yields null when that gateway is of another
            // class.
            var mapDevices2Gateway = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();

            // Loop over all children to setup the gateway
            var eniGateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6752_0010) as EcEniGatewayEl67520010;
            this.ConfigureEniGateway(eniGateway, mapDevices2Gateway);
        }
        #endregion

        #region ImportEniSlave()
        /// <summary>
        /// Imports the settings from an ENI file.
        /// </summary>
        /// <param name="slave"></param>
        public override void ImportEniSlave(EcEniEngine.EcEniSlave slave) {

            // Without an EL6752_0010 ENI gateway, the current settings stay as they are.
            var eniGateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6752_0010) as EcEniGatewayEl67520010;
            if (eniGateway == null) {
                return;
            }

            // Both lists are replaced, not merged: PDOs and init commands are rebuilt from the ENI
            // gateway's settings by the conversion helpers.
            this.Settings.Pdos = ((EcEniGatewayEl6752Base)eniGateway).Settings.Pdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo)).ToList();
            this.Settings.InitCmds = ((EcEniGatewayEl6752Base)eniGateway).Settings.InitCmds.Select(initCmd => EcSlaveCfgCoe.CreateEniInitCmd(initCmd)).ToList();
        }
        #endregion

        /// <summary>
        /// These protected overrides supply the 0010-specific ENI slave; when eniGateway is of
        /// another type, as passes null to the constructor.
        /// </summary>
        protected override EcEniGatewayEl6752BaseSlave CreateEniGatewayEl6752BaseSlave(EcEniGatewayEl6752Base eniGateway) {
            return new EcEniGatewayEl67520010Slave(eniGateway as EcEniGatewayEl67520010);
        }

        /// <summary>
        /// Same as the slave factory above, for ENI modules.
        /// </summary>
        protected override EcEniGatewayEl6752BaseModule CreateEniGatewayEl6752BaseModule(EcEniGatewayEl6752Base eniGateway) {
            return new EcEniGatewayEl67520010Module(eniGateway as EcEniGatewayEl67520010);
        }

        #region AddSlave()
        /// <summary>
        /// Adds a  slave to the gateway.
        /// </summary>
        /// <param name="slave"></param>
        public void AddSlave(EcGatewayEl67520010Slave slave) {
            // Only adds to Children; placing the slave in Tree is up to the caller, as Append and
            // AppendSlave do.
            this.Children.Add(slave);
        }
        #endregion

        #region AddModule()
        /// <summary>
        /// Adds a module to the gateway.
        /// </summary>
        /// <param name="module"></param>
        public void AddModule(EcGatewayEl67520010Module module) {
            // Like AddSlave, this leaves Tree unchanged.
            this.Children.Add(module);
        }
        #endregion

        #region AppendSlave()
        /// <summary>
        /// Appends a slave.
        /// This method is used to restore configuration.
        /// </summary>
        public EcGatewayEl67520010Slave AppendSlave(uint slotNr, uint moduleIdent, string name, bool skipUpdateDependencies = false) {
            // The catalog device is the first whose Id parses to a uint equal to moduleIdent, or
            // null if none matches; uint.Parse throws on a non-numeric Id reached before a match.
            // Unlike Append, the slave goes straight to slotNr with no clash check.
            var newSlave = new EcGatewayEl67520010Slave(this) {
                Name = name,
                CatalogDevice = this.EniGateway.GetCatalogDevices().FirstOrDefault(c => uint.Parse(c.Id) == moduleIdent)
            };

            newSlave.LoadCatalogData();

            this.AddSlave(newSlave);

            this.Tree.Add(this, newSlave, slotNr);
            
            ProcessImage.MarkSlaveDirty(newSlave);

            this.UpdateGatewayDependencies(false);

            return newSlave;
        }
        #endregion

        #region El67520010ConfigDevice
        /// <summary>
        /// The stored form of the gateway: its settings, the slave and module configs, and the tree
        /// entries that link them.
        /// </summary>
        public class El67520010ConfigDevice {
            public EcGatewayEl6752Base.El6752Settings Settings { get; set; }
            public List<EcGatewayEl67520010Slave.El67520010ConfigSlave> Slaves { get; set; }
            public List<EcGatewayEl67520010Module.El67520010ConfigModule> Modules { get; set; }
            public List<EcTree.ConfigEntry> Tree { get; set; }
        }
        #endregion
    }
}
