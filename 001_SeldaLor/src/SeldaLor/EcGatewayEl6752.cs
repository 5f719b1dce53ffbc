/*
 * Models an EL6752 CANopen gateway as a set of slave and module children, linked by an EcTree
 * whose entries join a parent node (Dst) to a child node (Src) at a slot number. Append builds new
 * slaves or modules from catalog devices, numbers them, places them in the tree, marks the process
 * image dirty and then runs the gateway dependency update. Serialize and Deserialize round-trip
 * settings, children and tree through El6752ConfigDevice. Deserialize must rebuild the children
 * before the tree so that tree entries can resolve to those nodes, and only then relink each
 * module to its slave's catalog entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcResources.Logger;
using EcWrapperDotNet;

namespace SeldaLor
{
    public class EcGatewayEl6752 : EcGatewayEl6752Base
    {
        /// <summary>
        /// Persisted snapshot of the gateway; Slaves and Modules are both filled from the same
        /// Children list, split by type.
        /// </summary>
        public class El6752ConfigDevice
        {
            public El6752Settings Settings { get; set; }
            public List<EcGatewayEl6752Slave.El6752ConfigSlave> Slaves { get; set; }
            public List<EcGatewayEl6752Module.El6752ConfigModule> Modules { get; set; }
            public List<EcTree.ConfigEntry> Tree { get; set; }
        }

        /// <summary>
        /// A non-null slave yields true only when both the engine defaults and that slave's own
        /// gateway list support the EL6752 type.
        /// </summary>
        public static bool IsSupportedGateway(EcEniSlave slave)
        {
            if (InternalError.AssertArgument(slave != null, "slave != null"))
                return false;

            if (!EcEniEngineDefaults.IsSupported(EcEniGateway.EGatewayType.EL6752))
                return false;

            if (!slave.Gateways.IsSupported(EcEniGateway.EGatewayType.EL6752))
                return false;

            return true;
        }

        #region Constructors
        internal EcGatewayEl6752(EcSlave slave)
            : base(slave)
        {
        }
        #endregion

        #region Object Methods
        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region Tree Methods
        public override string ToTreeName()
        {
            return "EL6752 - 2 Channel CANopen Communication Interface Master/SRDO";
        }
        #endregion

        #region IEcSerializable Methods
        public override object Serialize()
        {
            return new El6752ConfigDevice()
            {
                Settings = this.Settings,
                Slaves = Children.Select(x => x.Serialize() as EcGatewayEl6752Slave.El6752ConfigSlave).Where(x => x != null).ToList(),
                Modules = Children.Select(x => x.Serialize() as EcGatewayEl6752Module.El6752ConfigModule).Where(x => x != null).ToList(),
                Tree = Tree.Serialize() as List<EcTree.ConfigEntry>
            };
        }
        public override void Deserialize(object data)
        {
            var config = data as El6752ConfigDevice;
            // Data of any other type leaves the device unchanged.
            if (config == null)
                return;

            Settings = config.Settings;

            // Clearing first keeps a repeated Deserialize from stacking duplicate children.
            Children.Clear();

            foreach (var slaveConfig in config.Slaves)
            {
                var elSlave = new EcGatewayEl6752Slave(this);
                elSlave.Deserialize(slaveConfig);
                Children.Add(elSlave);
            }

            // Keeps each restored module's stored ModuleIndex until the tree exists, because the
            // catalog lookup needs the module's parent slave.
            var moduleDict = new Dictionary<EcGatewayEl6752Module, uint>();
            foreach (var moduleConfig in config.Modules)
            {
                var module = new EcGatewayEl6752Module(this);
                module.Deserialize(moduleConfig);
                Children.Add(module);
                moduleDict.Add(module, moduleConfig.ModuleIndex);
            }

            ProcessImage.MarkDirty();

            // The gateway itself plus every child, so Tree.Deserialize can resolve both the root
            // and child nodes of each entry.
            var nodes = new List<EcTreeDevice>();
            nodes.Add(this);
            nodes.AddRange(Children);

            Tree = new EcTree();
            Tree.Deserialize(config.Tree, nodes);

            foreach (var entry in Tree.SortedEntries)
            {
                // Entries hold the parent in Dst and the child in Src, so here the slave is read
                // from Dst and the module from Src despite the variable names.
                var src = entry.Dst as EcGatewayEl6752Slave;
                if (src == null)
                    continue;

                var dst = entry.Src as EcGatewayEl6752Module;
                if (dst == null || moduleDict.ContainsKey(dst) == false)
                    continue;

                // ModuleIndex selects from the slave's catalog list, e.g. 2 picks
                // src.CatalogDevices[2]; an index past the list's end throws.
                dst.CatalogDevice = src.CatalogDevices[(int)moduleDict[dst]];
                dst.LoadCatalogData(src);
            }

            ProcessImage.MarkDirty();
        }
        #endregion

        #region Process Data Methods
        /// <summary>
        /// Appending is refused while the gateway is not activated, and sub-modules may not go
        /// under a module.
        /// </summary>
        public override bool CanAppend(EcTreeDevice parent, bool subModule)
        {
            if (Settings.Activated == false)
                return false;

            if (parent is EcGatewayEl6752Module && subModule)
                return false;

            return true;
        }

        /// <summary>
        /// Devices are handled in order and each new node becomes the parent for the next, so one
        /// call can add a slave followed by a run of modules in consecutive slots under it.
        /// </summary>
        public override bool Append(EcTreeDevice parent, EcEniGateway.CatalogDevice[] devices, bool skipUpdateDependencies = false)
        {
            if (devices == null || devices.Length == 0)
                return false;

            var newGateways = new List<EcGatewaySlave>();
            foreach (var device in devices)
            {
                // A module is made when the parent is a module, or a slave and the device's group
                // is not "Axis"; every other case makes a new slave.
                if (parent is EcGatewayEl6752Module || ((parent is EcGatewayEl6752Slave) && !device.Group.Name.Equals("Axis")))
                {
                    uint moduleNr = 1;
                    var dst = parent;
                    // A module parent is replaced by the slave it hangs under, so new modules
                    // always attach to a slave.
                    if (parent is EcGatewayEl6752Module)
                    {
                        var e = Tree.Entries.FirstOrDefault(x => x.Src == parent);
                        if (e != null)
                            dst = e.Dst;
                    }
                    var moduleList = Tree.Entries.Where(x => x.Dst == dst).ToList();
                    // Used only in the name: slots 1, 2 and 4 under the slave give moduleNr 5 and
                    // a name like "5-<device>".
                    if (moduleList.Count > 0)
                        moduleNr = moduleList.Max(x => x.TypeDataAsUint) + 1;
                    var module = new EcGatewayEl6752Module(this);
                    module.Name = string.Format("{0}-{1}", moduleNr, device.Name);
                    module.CatalogDevice = device;
                    module.LoadCatalogData(dst as EcGatewayEl6752Slave);
                    AddModule(module);
                    ProcessImage.MarkSlaveDirty(module);
                    // Slot 1 when the parent is a slave; directly after the parent module's slot
                    // otherwise.
                    uint newSlotNr = 1;
                    var hitParent = (parent is EcGatewayEl6752Module) ? Tree.Entries.FirstOrDefault(x => x.Src == parent) : null;
                    if (hitParent != null)
                        newSlotNr = hitParent.TypeDataAsUint + 1;
                    var hit = Tree.Entries.FirstOrDefault(x => x.Dst == dst && x.TypeDataAsUint == newSlotNr);
                    if (hit != null)
                    {
                        // An occupied slot shifts that slave's later modules up by one before
                        // inserting at the occupant's position.
                        MoveSubsequentModules(dst, newSlotNr, 1);
                        Tree.Insert(Tree.Entries.IndexOf(hit), dst, module, newSlotNr);
                    }
                    else
                    {
                        Tree.Add(dst, module, newSlotNr);
                    }
                    newGateways.Add(module);

                    parent = module;
                }
                else
                {
                    int macId = 1;
                    var gList = Tree.Entries.Where(x => x.Src is EcGatewayEl6752Slave).ToList();
                    if (gList.Count > 0)
                        macId = gList.Max(x => ((EcGatewayEl6752Slave)x.Src).Settings.MacId) + 1;
                    var slave = new EcGatewayEl6752Slave(this);
                    slave.Name = string.Format("{0}-{1}", EcEniEngineDefaults.DefaultSlaveName, macId);
                    slave.CatalogDevice = device;
                    slave.Settings.MacId = (ushort)macId;
                    slave.LoadCatalogData();
                    AddSlave(slave);
                    ProcessImage.MarkSlaveDirty(slave);
                    uint newSlotNr = 1;
                    // A parent without an entry of its own, such as the gateway itself, puts the
                    // slave in slot 1.
                    var hit = Tree.Entries.FirstOrDefault(x => x.Src == parent);
                    if (hit != null)
                        newSlotNr = hit.TypeDataAsUint + 1;
                    // The clash check looks at every slave entry, not only those under a given
                    // parent.
                    var hitChild = Tree.Entries.FirstOrDefault(x => x.Src is EcGatewayEl6752Slave && x.TypeDataAsUint == newSlotNr);
                    if (hitChild != null)
                    {
                        MoveSubsequentSlaves(slave, newSlotNr, 1);
                        Tree.Insert(Tree.Entries.IndexOf(hitChild), this, slave, newSlotNr);
                    }
                    else
                    {
                        Tree.Add(this, slave, newSlotNr);
                    }
                    newGateways.Add(slave);

                    parent = slave;
                }
            }

            // One notification carries all nodes created in this call.
            Slave.Device.Notifier.Add(NotificationCode.EOnAppendGatewayDevice, newGateways.ToArray());

            // The call's result is whatever the dependency update returns.
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }
        #endregion

        #region Eni Handling Methods
        public override void ConfigureEsiSlave(EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            // A fresh empty matching dictionary is handed to the shared configuration routine.
            Dictionary<EcGatewaySlave, EcEniGatewaySlave> slaveMatching = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();
            var eniGateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6752) as EcEniGatewayEl6752;

            ConfigureEniGateway(eniGateway, slaveMatching);
        }

        /// <summary>
        /// Replaces the PDO and init-command lists with converted copies from the ENI gateway; a
        /// slave without an EL6752 gateway changes nothing.
        /// </summary>
        public override void ImportEniSlave(EcEniSlave slave)
        {
            var eniGateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6752) as EcEniGatewayEl6752;
            if (eniGateway == null)
                return;

            Settings.Pdos = ((EcEniGatewayEl6752Base)eniGateway).Settings.Pdos.Select(x => EcSlaveCfgPdo.ConvertPdo(x)).ToList();
            Settings.InitCmds = ((EcEniGatewayEl6752Base)eniGateway).Settings.InitCmds.Select(x => EcSlaveCfgCoe.CreateEniInitCmd(x)).ToList();
        }
        #endregion

        #region Configuration Methods
        /// <summary>
        /// Factory hooks that supply the EL6752-specific ENI slave and module types to the shared
        /// configuration code.
        /// </summary>
        protected override EcEniGatewayEl6752BaseSlave CreateEniGatewayEl6752BaseSlave(EcEniGatewayEl6752Base eniGateway)
        {
            return new EcEniGatewayEl6752Slave(eniGateway as EcEniGatewayEl6752);
        }

        protected override EcEniGatewayEl6752BaseModule CreateEniGatewayEl6752BaseModule(EcEniGatewayEl6752Base eniGateway)
        {
            return new EcEniGatewayEl6752Module(eniGateway as EcEniGatewayEl6752);
        }
        #endregion

        #region Tree Methods
        /// <summary>
        /// Only adds the child; callers create the tree entry and mark the process image dirty.
        /// </summary>
        public void AddSlave(EcGatewayEl6752Slave slave)
        {
            Children.Add(slave);
        }

        public void AddModule(EcGatewayEl6752Module module)
        {
            Children.Add(module);
        }

        /// <summary>
        /// Looks up the catalog device whose Id parses to moduleIdent; no match leaves
        /// CatalogDevice null, and a non-numeric Id makes uint.Parse throw. The slot is added as
        /// given, without shifting existing slaves.
        /// </summary>
        public EcGatewayEl6752Slave AppendSlave(uint slotNr, uint moduleIdent, string name, bool skipUpdateDependencies = false)
        {
            EcGatewayEl6752Slave slave = new EcGatewayEl6752Slave(this);
            slave.Name = name;
            slave.CatalogDevice = EniGateway.GetCatalogDevices().FirstOrDefault(x => uint.Parse(x.Id) == moduleIdent);
            slave.LoadCatalogData();
            AddSlave(slave);
            Tree.Add(this, slave, slotNr);
            ProcessImage.MarkSlaveDirty(slave);
            UpdateGatewayDependencies(false);

            return slave;
        }
        #endregion
    }
}
