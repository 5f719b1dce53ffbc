/*
 * Models an EL6751-0010 gateway in the configuration tree: gateway settings plus a tree of node,
 * PDO and variable devices, which it saves, restores and mirrors into the matching ENI gateway
 * object. Edits arrive through Append and Remove, through WriteOdEntries, and through a two-step
 * filter protocol in which the first WriteFilterData overload parks a sub-entry and the second
 * acts on it by its name. Most edits mark the process image or the touched device dirty and then
 * call UpdateGatewayDependencies. OnRebuildProcessImage runs writePropertiesToEni, which empties
 * the ENI gateway, rebuilds it from this tree and refills mapEcEniSlaves. That map links each
 * mirrored editor device to its ENI counterpart, and GetProcessImageDevice,
 * GetProcessImagePdosOfSlave and GetGatewayAsset read it in both directions. Tree positions
 * (TypeData) 1 and 2 directly under the gateway hold the BK and LC nodes that IsSuppressed seeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// Editor-side gateway for one slave; it keeps its own EcTree of children and rebuilds the ENI
    /// gateway from it, so the tree here is the source of truth and the ENI side is derived.
    /// </summary>
    public class EcGatewayEl67510010 : EcGateway
    {
        /// <summary>
        /// Returns if a slave supports this gateway
        /// </summary>
        /// <param name="slave"></param>
        /// <returns>true if the gateway is supported</returns>
        public static bool IsSupportedGateway(EcEniSlave slave)
        {
            // A null slave is reported through InternalError.AssertArgument; when that call
            // returns true the slave is treated as unsupported instead of throwing.
            if (InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.aGc()))
            {
                return false;
            }
            // Check if plugin is overall supported
            if (!EcEniEngineDefaults.IsSupported(EcEniGateway.EGatewayType.EL6751_0010))
            {
                return false;
            }
            // Check if slave is part of the ENI file
            if (!slave.Gateways.IsSupported(EcEniGateway.EGatewayType.EL6751_0010))
            {
                return false;
            }
            // Support needs both checks to pass: the engine must accept the EL6751_0010 gateway
            // type at all, and the slave's own gateway list must contain it.
            return true;
        }
        /// <summary>
        /// Backing store for Settings; the setter and Deserialize replace the whole object, so a
        /// reference taken earlier no longer reflects the gateway after a load.
        /// </summary>
        private El6751Settings settings;
        
        /// <summary>
        /// Gateway configuration
        /// </summary>
        public El6751Settings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Maps each editor device that writePropertiesToEni mirrored to its ENI counterpart; it is
        /// cleared and refilled on every rebuild, so lookups before the first rebuild find nothing.
        /// </summary>
        private Dictionary<EcGatewaySlave, EcEniEngine.EcEniGatewaySlave> mapEcEniSlaves = new Dictionary<EcGatewaySlave, EcEniEngine.EcEniGatewaySlave>();

        /// <summary>
        /// constructor
        /// </summary>
        internal EcGatewayEl67510010(EcSlave slave)
            : base(slave)
        {
            // New gateways start from El6751Settings defaults, where Activated is false, so
            // CanAppend and CanRemove refuse until activation is written.
            Settings = new El6751Settings();
        }

        /// <summary>
        /// Gets the name of the device
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Gets the type text.
        /// </summary>
        public override string ToTreeName()
        {
            // The tree label is a fixed resource string, unlike ToString, which returns the device
            // Name.
            return AppStrings.ResourceStrings.Mw();
        }

        /// <summary>
        /// <see cref="EcTreeDevice.Serialize"/>
        /// </summary>
        public override object Serialize()
        {
            // Each child serializes itself and the `as` casts sort the results: a node's config
            // object is null under the PDO and variable casts, so every list holds only its own
            // kind and anything else is dropped.
            var configDevice = new El67510010ConfigDevice()
            {
                Settings = Settings,
                Nodes= Children.Select(item => item.Serialize() as EcGatewayEl6751Node.El6751ConfigNode).Where(item => item != null).ToList(),
                Pdos= Children.Select(item => item.Serialize() as EcGatewayEl6751Pdo.El6751ConfigPdo).Where(item => item != null).ToList(),
                Variables= Children.Select(item => item.Serialize() as EcGatewayEl6751Variable.El6751ConfigVariable).Where(item => item != null).ToList(),
                Tree = Tree.Serialize() as List<EcTree.ConfigEntry>
            };
            return configDevice;
        }

        /// <summary>
        /// <see cref="EcTreeDevice.Deserialize"/>
        /// </summary>
        public override void Deserialize(object data)
        {
            // Anything that is not an El67510010ConfigDevice, including null, is ignored and
            // leaves the current state untouched.
            var configDevice = data as El67510010ConfigDevice;
            if (configDevice == null)
            {
                return;
            }
            // The saved settings object replaces the current one outright rather than being merged
            // field by field.
            Settings = configDevice.Settings;
            // Children are rebuilt from scratch, nodes first, then PDOs, then variables; the saved
            // tree is restored only afterwards, so all devices it can point at already exist.
            Children.Clear();
            foreach (var configNode in configDevice.Nodes)
            {
                var node = new EcGatewayEl6751Node(this);
                node.Deserialize(configNode);
                Children.Add(node);
            }
            foreach (var configPdo in configDevice.Pdos)
            {
                var pdo = new EcGatewayEl6751Pdo(this);
                pdo.Deserialize(configPdo);
                Children.Add(pdo);
            }
            foreach (var configVariable in configDevice.Variables)
            {
                var variable = new EcGatewayEl6751Variable(this);
                variable.Deserialize(configVariable);
                Children.Add(variable);
            }
            // This gateway is passed first, followed by every child, as the set of devices the
            // saved tree entries may be linked to.
            var treeDevices = new List<EcTreeDevice>();
            treeDevices.Add(this);
            treeDevices.AddRange(Children);
            Tree = new EcTree();
            Tree.Deserialize(configDevice.Tree, treeDevices);
            // Marking the whole process image dirty makes the next rebuild rerun
            // writePropertiesToEni and mirror the restored tree into the ENI gateway.
            ProcessImage.MarkDirty();

        }
    
        /// <summary>
        /// Interface methods
        /// </summary>
        public override bool GatewayIsActivated()
        {
            // Activation is read from Settings, so WriteOdEntries (OD index 0x0001, value 1) or
            // Deserialize is what turns it on.
            return Settings.Activated;
        }

        /// <summary>
        /// Device updates for Treeview
        /// </summary>
        public override void OnUpdateDependency()
        {
            base.OnUpdateDependency();
            // An empty tree means no BK/LC nodes exist yet; IsSuppressed adds them at positions 1
            // and 2 so later appends have nodes to attach to.
            if (Tree.Entries.Count == 0)
            {
                IsSuppressed();
            }
        }

        /// <summary>
        /// Configure
        /// </summary>
        public override void OnRebuildProcessImage(bool force)
        {
            // Rebuild writes into the current EniGateway and refills the shared mapEcEniSlaves,
            // which the lookup methods then depend on.
            var eniGateway = EniGateway as EcEniEngine.EcEniGatewayEl67510010;
            writePropertiesToEni(eniGateway, mapEcEniSlaves);
        }

        /// <summary>
        /// Append
        /// </summary>
        public override bool CanAppend(EcTreeDevice parent, bool subModule)
        {
            // While the gateway is not activated, nothing can be appended anywhere.
            if (!Settings.Activated)
            {
                return false;
            }

            // Append slave to node
            if (parent is EcGatewayEl6751Node && !subModule) 
            {
                // Plain appends onto a node are refused when the node carries the BK catalog name;
                // sub-module appends onto that same node are not affected by this check.
                if (((EcGatewayEl6751Node)parent).Name.Equals(AppStrings.ResourceStrings.aFu()))
                {
                    // Skip BK cannot be appended
                    return false;
                }
                // Same rule for the node carrying the LC catalog name.
                if (((EcGatewayEl6751Node)parent).Name.Equals(AppStrings.ResourceStrings.aFV()))
                {
                    // Skip LC cannot be appended
                    return false;
                }
            }

            // Append variable to pdo entry
            if (parent is EcGatewayEl6751Variable && subModule)
            {
                // A variable cannot take a sub-module; a plain append onto a variable is still
                // allowed and, in Append, adds a sibling variable.
                return false;
            }

            // Every other parent and mode combination is accepted; Append itself decides what kind
            // of device to create.
            return true;
        }

        /// <summary>
        /// Append
        /// </summary>
        public override bool Append(EcTreeDevice parent, EcEniEngine.EcEniGateway.CatalogDevice[] devices, bool skipUpdateDependencies = false)
        {
            // Null or empty input appends nothing, sends no notification and returns false without
            // touching dependencies.
            if(devices == null || devices.Length == 0)
            {
                return false;
            }
            // Collects every created device so one notification can report the whole batch after
            // the loop.
            var newSlaves = new List<EcGatewaySlave>();

            foreach (var catalogDevice in devices)
            {
                // Branches are tested in order, so a PDO parent with the sub-module group (aGi)
                // creates a variable here before the PDO branch below is considered.
                if (parent is EcGatewayEl6751Variable || (parent is EcGatewayEl6751Pdo && catalogDevice.Group.Name.Equals(AppStrings.ResourceStrings.aGi())))
                {
                    // Append submodule
                    var parentVariable = parent;
                    // This index only feeds the generated name: one past the highest position
                    // already under the target PDO, e.g. variables at 1, 2 and 4 give the name
                    // index 5; with none it stays 1.
                    uint freeVariablesIndex = 1;
                    if (parent is EcGatewayEl6751Variable)
                    {
                        // Search parent by traversing up to pdo
                        var parentEntry = Tree.Entries.FirstOrDefault(item => item.Src == parent);
                        // For a variable parent, the new variable goes under that variable's own
                        // tree parent, its PDO, and becomes a sibling.
                        if (parentEntry != null)
                        {
                            parentVariable = parentEntry.Dst;
                        }
                    }
                    // Positions are compared with Max rather than counted, so gaps left by
                    // removals do not lead to a repeated name index.
                    var existingVariables = Tree.Entries.Where(item => item.Dst == parentVariable).ToList();
                    if (existingVariables.Count > 0)
                    {
                        freeVariablesIndex = existingVariables.Max(item => item.TypeDataAsUint) + 1;
                    }

                    var variable = new EcGatewayEl6751Variable(this);
                    variable.Name = String.Format(AppStrings.ResourceStrings.ak(), freeVariablesIndex);
                    // The data type is the numeric catalog Id minus 30, e.g. Id "37" gives
                    // DataType 7; a non-numeric Id makes Parse throw.
                    variable.DataType = UInt32.Parse(catalogDevice.Id) - 30;
                    variable.CatalogDevice = catalogDevice;
                    ProcessImage.MarkSlaveDirty(variable);

                    // Tree position: 1 when the parent was the PDO itself, otherwise the parent
                    // variable's position plus one, e.g. appending after the variable at position
                    // 3 uses 4.
                    var freeIndex = 1u;
                    var existingEntry = parent is EcGatewayEl6751Variable ? Tree.Entries.FirstOrDefault(item => item.Src == parent) : null;
                    if (existingEntry != null)
                    {
                        freeIndex = existingEntry.TypeDataAsUint + 1;
                    }
                    // Attached under the PDO found above, not under a variable, so the tree stays
                    // PDO to variable only.
                    Tree.Add(parentVariable, variable, freeIndex);
                    newSlaves.Add(variable);
                    // The new variable becomes the parent for the next catalog device, so a batch
                    // appended to a PDO lands at positions 1, 2, 3 in array order.
                    parent = variable;
                }
                else if (parent is EcGatewayEl6751Pdo || ((parent is EcGatewayEl6751Node && catalogDevice.Group.Name.Equals(AppStrings.ResourceStrings.aGj()))
                    || (parent is EcGatewayEl6751Node && catalogDevice.Group.Name.Equals(AppStrings.ResourceStrings.aGK()))))
                {
                    // PDO branch: taken for a PDO parent of any group, or for a node parent when
                    // the group is aGj or aGK.
                    var parentPdo = parent;
                    uint freePdosIndex = 1;
                    if (parent is EcGatewayEl6751Pdo)
                    {
                        // Search parent by traversing up to node
                        var parentEntry = Tree.Entries.FirstOrDefault(item => item.Src == parent);
                        if (parentEntry != null)
                        {
                            parentPdo = parentEntry.Dst;
                        }
                    }
                    // As for variables, the Max+1 index only names the PDO; for a node parent it
                    // counts that node's existing PDOs.
                    var existingPdos = Tree.Entries.Where(item => item.Dst == parentPdo).ToList();
                    if (existingPdos.Count > 0)
                    {
                        freePdosIndex = existingPdos.Max(item => item.TypeDataAsUint) + 1;
                    }
                    var pdo = new EcGatewayEl6751Pdo(this);
                    // Group aGj selects the aj name pattern, any other group in this branch the aK
                    // pattern, with the free index filled in.
                    pdo.Name = catalogDevice.Group.Name.Equals(AppStrings.ResourceStrings.aGj()) ? String.Format(AppStrings.ResourceStrings.aj(), freePdosIndex) : String.Format(AppStrings.ResourceStrings.aK(), freePdosIndex);
                    // The default CobId follows the same group test: 0x180 for aGj, 0x200
                    // otherwise.
                    pdo.Settings.CobId = (uint)(catalogDevice.Group.Name.Equals(AppStrings.ResourceStrings.aGj()) ? 0x180 : 0x200);
                    pdo.CatalogDevice = catalogDevice;
                    ProcessImage.MarkSlaveDirty(pdo);

                    var freeIndex = 1u;
                    // Position 1 when appended straight to a node, or the parent PDO's position
                    // plus one when appended after a PDO, which keeps batch order.
                    var existingEntry = parent is EcGatewayEl6751Pdo ? Tree.Entries.FirstOrDefault(item => item.Src == parent) : null;
                    if (existingEntry != null)
                    {
                        freeIndex = existingEntry.TypeDataAsUint+1;
                    }
                    Tree.Add(parentPdo, pdo, freeIndex);
                    newSlaves.Add(pdo);
                    // Chaining again: a following device in the same batch is judged against this
                    // new PDO as parent.
                    parent = pdo;
                }
                else if (parent is EcGatewayEl6751Node || (parent is EcGatewayEl6751Slave && catalogDevice.Group.Name.Equals(AppStrings.ResourceStrings.aGk())))
                {
                    // Node branch: taken for a node parent of any group, or for a slave parent
                    // when the group is aGk.
                    var parentNode = parent;
                    // A node parent is lifted to its own tree parent so the new node becomes its
                    // sibling; a slave parent keeps the new node beneath it.
                    if (parent is EcGatewayEl6751Node)
                    {
                        // Search parent by traversing up to this
                        var parentEntry = Tree.Entries.FirstOrDefault(item => item.Src == parent);
                        if (parentEntry != null)
                        {
                            parentNode = parentEntry.Dst;
                        }
                    }
                    var node = new EcGatewayEl6751Node(this);
                    node.Name = catalogDevice.Name;
                    node.CatalogDevice = catalogDevice;
                    ProcessImage.MarkSlaveDirty(node);

                    var freeNodeIndex = 1u;
                    // Position is one past the sibling node's position, or 1 under a slave; e.g.
                    // after the LC node at 2 the new node takes 3.
                    var existingEntry = parent is EcGatewayEl6751Node ? Tree.Entries.FirstOrDefault(item => item.Src == parent) : null;
                    if (existingEntry != null)
                    {
                        freeNodeIndex = existingEntry.TypeDataAsUint + 1;
                    }
                    // Catalog devices that match no branch are skipped silently and leave the
                    // parent unchanged for the rest of the batch.
                    Tree.Add(parentNode, node, freeNodeIndex);
                    newSlaves.Add(node);
                    parent = node;
                }
            }

            // Trigger event
            Slave.Device.Notifier.Add(NotificationCode.EOnAppendGatewayDevice, newSlaves.ToArray());
            // The result is whatever UpdateGatewayDependencies returns, so a successful append can
            // still report false there.
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Remove
        /// </summary>
        public override bool CanRemove(EcTreeDevice parent)
        {
            // The parameter is the device to be removed; nothing can be removed while the gateway
            // is not activated.
            if(!Settings.Activated)
            {
                return false;
            }
            // Every node is protected, not just BK and LC, so nodes added through Append cannot be
            // removed through this path either.
            if(parent is EcGatewayEl6751Node)
            {
                // Skip removal if top bk/lc
                return false;
            }
            return true;
        }

        /// <summary>
        /// Remove
        /// </summary>
        public override bool Remove(EcTreeDevice device, bool skipUpdateDependencies = false)
        {
            // Delete from tree
            var treeEntry = Tree.Entries.FirstOrDefault(item => item.Src == device);
            // Only devices that appear as a tree source can be removed; the gateway itself and
            // unknown devices return false with no side effects.
            if (treeEntry == null)
            {
                return false;
            }
            // The position is read before the entry goes away; the children are then dealt with
            // and later siblings are shifted starting from the next position with a step of -1,
            // e.g. removing position 2 passes 3 and -1.
            var typeData = treeEntry.TypeDataAsUint;
            // Delete/Move tree child
            RemoveChildren(device);

            // Move tree siblings
            MoveSubsequentSlaves(device, typeData + 1, -1);

            Tree.Remove(treeEntry);

            // Delete self
            Children.Remove(treeEntry.Src);

            // Dirty-marking and the notification both use the removed device taken from the
            // detached entry.
            ProcessImage.MarkSlaveDirty(treeEntry.Src as EcGatewaySlave);

            // Trigger event
            Slave.Device.Notifier.Add(NotificationCode.EOnRemoveGatewayDevice, treeEntry.Src);

            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Gets the pdos of a slot module entry
        /// </summary>
        public override List<EcSlaveCfgPdo.Pdo> GetPdosOfSlotModuleEntry(EcTreeDevice device)
        {
            // Only EcGatewayEl6751Slave devices have slot-module PDOs here; nodes, PDOs and
            // variables of this gateway fall through to the empty list.
            var slaveDevice = device as EcGatewayEl6751Slave;
            if (slaveDevice != null)
            {
                var procImageDevice = GetProcessImageDevice(slaveDevice) as EcEniEngine.EcEniGatewaySlave;
                if (procImageDevice != null)
                {
                    // The PDOs come from the ENI counterpart, so they are only present after a
                    // rebuild has filled mapEcEniSlaves.
                    return procImageDevice.ProcessImagePdos.Select(item => EcSlaveCfgPdo.ConvertPdo(item)).ToList();
                }
            }
            // A fresh empty list rather than null, so callers can enumerate without a check.
            return new List<EcSlaveCfgPdo.Pdo>();
        }

        /// <summary>
        /// Gateway functions
        /// </summary>
        public override EcEniEngine.EcEniGatewayDevice GetProcessImageDevice(EcGatewayDevice gatewayDevice)
        {
            // Any EcGateway argument, not only this one, yields this gateway's EniGateway.
            if (gatewayDevice is EcGateway)
            {
                // Cast implicitly upwards
                return EniGateway;
            }
            else if (gatewayDevice is EcGatewaySlave && mapEcEniSlaves.ContainsKey((EcGatewaySlave)gatewayDevice))
            {
                // Slaves resolve through the map of the last rebuild; a device added since then
                // returns null until the next rebuild.
                return mapEcEniSlaves[(EcGatewaySlave)gatewayDevice];
            }
            return null;
        }

        /// <summary>
        /// Gateway functions
        /// </summary>
        public override List<EcEniEngine.EcEniSlavePdo.Pdo> GetProcessImagePdosOfSlave(EcGatewaySlave gatewaySlave)
        {
            // The PDOs are copied into a new list, so callers can change the list without altering
            // the ENI device's own collection.
            List<EcEniEngine.EcEniSlavePdo.Pdo> pdos = new List<EcEniEngine.EcEniSlavePdo.Pdo>();
            if (mapEcEniSlaves.ContainsKey(gatewaySlave))
            {
                pdos.AddRange(mapEcEniSlaves[gatewaySlave].ProcessImagePdos);
            }
            return pdos;
        }

        /// <summary>
        /// Writes initial properties to ENI
        /// </summary>
        public override void ConfigureEsiSlave(EcEniEngine.EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            // The ENI gateway is found by type on the given slave, and the device map filled here
            // is a local one, so mapEcEniSlaves keeps what the last rebuild produced.
            Dictionary<EcGatewaySlave, EcEniEngine.EcEniGatewaySlave> newDictEcEniSlaves = new Dictionary<EcGatewaySlave, EcEniEngine.EcEniGatewaySlave>();
            var eniGateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6751_0010) as EcEniEngine.EcEniGatewayEl67510010;
            writePropertiesToEni(eniGateway, newDictEcEniSlaves);
        }

        public override void ImportEniSlave(EcEniEngine.EcEniSlave slave)
        {
            // A slave without an EL6751_0010 gateway is ignored.
            var gateway = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.EL6751_0010) as EcEniEngine.EcEniGatewayEl67510010;
            if(gateway == null)
            {
                return;
            }
            // Only Pdos and InitCmds are imported, each converted into the editor's own types;
            // activation, node id, baud rate and timing stay unchanged.
            Settings.Pdos = gateway.Settings.Pdos.Select(item => EcSlaveCfgPdo.ConvertPdo(item)).ToList();
            Settings.InitCmds = gateway.Settings.InitCmds.Select(item => EcSlaveCfgCoe.CreateEniInitCmd(item)).ToList();
        }

        /// <summary>
        /// Gets the od for write operations
        /// </summary>
        public override List<EcEniEngine.EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            // OD entries are read from the ENI gateway, so they show the state of the last rebuild
            // rather than unsaved Settings.
            return EniGateway.ReadOdEntries();
        }

        /// <summary>
        /// Updates the existing od
        /// </summary>
        public override bool WriteOdEntries(List<EcEniEngine.EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // Activated becomes true only for the value 1; each Parse throws on a non-numeric or
            // out-of-range value, which leaves the settings before it already changed.
            Settings.Activated = UInt32.Parse(EcEniGateway.GetOdValue(entries, 0x0001, 0x00, AppStrings.ResourceStrings.S())) == 1;
            Settings.NodeId = Byte.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0x00, AppStrings.ResourceStrings.T()));
            Settings.Baudrate = Byte.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0x01, AppStrings.ResourceStrings.aE()));
            Settings.CycleTime = UInt32.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0x02, AppStrings.ResourceStrings.aA()));
            Settings.ShiftTime = UInt32.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0x03, AppStrings.ResourceStrings.ag()));
            Settings.SyncCycleTime = UInt32.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0x04, AppStrings.ResourceStrings.V()));
            // Settings change only here; the ENI side sees them after the dirty process image is
            // rebuilt.
            ProcessImage.MarkDirty();
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Reads the filter values to which slaves to show.
        /// </summary>
        public override EcEniEngine.EcEniGatewayDevice.GatewayFilterData ReadFilterData()
        {
            // Filter data also comes from the ENI gateway as of the last rebuild.
            return EniGateway.ReadFilterData();
        }

        /// <summary>
        /// Write filter data
        /// </summary>
        public override bool WriteFilterData(EcEniEngine.EcEniGatewayDevice.GatewayFilterData filterData, EcEniEngine.EcEniGatewayDevice.OdSubEntry subEntry, string value)
        {
            // First step of the filter protocol: when a sub-entry is already parked, the new one
            // is refused.
            if(filterData.Data !=null)
            {
                return false;
            }
            // The sub-entry is parked with its new value; the second overload reads it back and
            // performs the action.
            filterData.Data = subEntry;
            subEntry.Value = value;
            return true;
        }

        /// <summary>
        /// Write filter data
        /// </summary>
        public override bool WriteFilterData(EcEniEngine.EcEniGatewayDevice.GatewayFilterData filterData, bool skipUpdateDependencies = false)
        {
            // Nothing parked means there is nothing to do, which counts as success.
            if (filterData.Data == null)
            {
                // skip called twice
                return true;
            }

            // Parked data that is not an OdSubEntry cannot be acted on and fails.
            var odSubEntry = filterData.Data as EcEniEngine.EcEniGatewayDevice.OdSubEntry;
            if(odSubEntry == null)
            {
                return false;
            }
            // The sub-entry name selects the action (add TPDO, add RPDO, add variable, rename,
            // delete); any other name falls through to a plain value write at the end.
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.aGN()))
            {
                // Add TPDO
                var gateway = GetGatewayAsset(odSubEntry.Parent.Data as EcEniEngine.EcEniGatewayDevice) as EcGatewayEl67510010;
                if(gateway == null)
                {
                    return false;
                }
                // A TPDO always goes to the node at position 1 under the gateway resolved from the
                // entry's parent.
                var parentEntry = Tree.Entries.FirstOrDefault(item => item.Dst == gateway && item.TypeDataAsUint == 1);
                if(parentEntry == null)
                {
                    return false;
                }
                var node = parentEntry.Src as EcGatewayEl6751Node;
                if (node == null)
                {
                    return false;
                }

                // Reindex self
                var existingPdos = Tree.Entries.Where(item => item.Dst == parentEntry.Src).ToList();
                // Next PDO position under that node, e.g. PDOs at 1 and 3 give 4; with none it is
                // 1.
                var freePdosIndex = (uint)(existingPdos.Count > 0 ? existingPdos.Max(item => item.TypeDataAsUint) + 1 : 1);
                var existingPdoNames = Tree.Entries.Where(item => item.Dst == parentEntry.Src).Select(item => ((EcGatewayEl6751Pdo)item.Src).Name);

                var pdo = new EcGatewayEl6751Pdo(this);
                // The CobId is generated from the gateway's node id and the new position, with
                // false here and true for the RPDO case below.
                pdo.Settings.CobId = EcEniGatewayEl6751Pdo.GenCobId(gateway.Settings.NodeId, freePdosIndex, false);
                pdo.Name = EcEniGateway.GenerateDeviceName(AppStrings.ResourceStrings.aj(), (int)freePdosIndex, existingPdoNames);
                pdo.LoadCatalogData();
                // AddPdo only adds to Children, so the separate Tree.Add below is needed for the
                // PDO to appear in the tree and be mirrored.
                AddPdo(pdo);

                // Append to tree
                Tree.Add(node, pdo, freePdosIndex);
                // With skipUpdateDependencies the PDO is in place but neither marked dirty nor
                // followed by a dependency update; the caller has to trigger these.
                if(skipUpdateDependencies)
                {
                    return true;
                }
                ProcessImage.MarkSlaveDirty(pdo);
                // Load filter data for new slave
                UpdateGatewayDependencies(false);
                return true;
            }
            else if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.aGn()))
            {
                // Add RPDO
                var gateway = GetGatewayAsset(odSubEntry.Parent.Data as EcEniEngine.EcEniGatewayDevice) as EcGatewayEl67510010;
                if (gateway == null)
                {
                    return false;
                }
                // The RPDO case mirrors the TPDO one but targets the node at position 2 under the
                // gateway.
                var parentEntry = Tree.Entries.FirstOrDefault(item => item.Dst == gateway && item.TypeDataAsUint == 2);
                if (parentEntry == null)
                {
                    return false;
                }
                var node = parentEntry.Src as EcGatewayEl6751Node;
                if (node == null)
                {
                    return false;
                }
                // Reindex self
                var existingPdos = Tree.Entries.Where(item => item.Dst == parentEntry.Src).ToList();
                var freePdosIndex = (uint)(existingPdos.Count > 0 ? existingPdos.Max(item => item.TypeDataAsUint) + 1 : 1);
                var existingPdoNames = Tree.Entries.Where(item => item.Dst == parentEntry.Src).Select(item => ((EcGatewayEl6751Pdo)item.Src).Name);

                var pdo = new EcGatewayEl6751Pdo(this);
                // Same generator with true as the last argument; the position is computed under
                // the second node.
                pdo.Settings.CobId = EcEniGatewayEl6751Pdo.GenCobId(gateway.Settings.NodeId, freePdosIndex, true);
                pdo.Name = EcEniGateway.GenerateDeviceName(AppStrings.ResourceStrings.aK(), (int)freePdosIndex, existingPdoNames);
                pdo.LoadCatalogData();
                AddPdo(pdo);

                // Append to tree
                Tree.Add(node, pdo, freePdosIndex);
                if (skipUpdateDependencies)
                {
                    return true;
                }
                ProcessImage.MarkSlaveDirty(pdo);
                // Load filter data for new slave
                UpdateGatewayDependencies(false);
                return true;
            }
            else if(odSubEntry.Name.Equals(AppStrings.ResourceStrings.aGo()))
            {
                // Add Variable
                var pdo = GetGatewayAsset(odSubEntry.Parent.Data as EcEniEngine.EcEniGatewayDevice) as EcGatewayEl6751Pdo;
                if (pdo == null)
                {
                    return false;
                }
                var existingVariables = Tree.Entries.Where(item => item.Dst == pdo).ToList();
                // A new variable takes the next free position under its PDO, the highest existing
                // plus one, or 1 when empty.
                var freeVariablesIndex = (uint)(existingVariables.Count > 0 ? existingVariables.Max(item => item.TypeDataAsUint) + 1 : 1);
                var existingVariablesNames = Tree.Entries.Where(item => item.Dst == pdo).Select(item => ((EcGatewayEl6751Variable)item.Src).Name);

                var variable = new EcGatewayEl6751Variable(this);
                // The name is generated from the aK-free ak pattern, the free index and the names
                // already under the PDO.
                variable.Name = EcEniGateway.GenerateDeviceName(AppStrings.ResourceStrings.ak(), (int)freeVariablesIndex, existingVariablesNames);
                variable.LoadCatalogData();
                AddVariable(variable);

                // Append to tree
                Tree.Add(pdo, variable, freeVariablesIndex);
                if (skipUpdateDependencies)
                {
                    return true;
                }
                ProcessImage.MarkSlaveDirty(variable);
                // Load filter data for new slave
                UpdateGatewayDependencies(false);
                return true;
            }
            else if(odSubEntry.Name.Equals(AppStrings.ResourceStrings.Cb()))
            {
                // Rename
                var gatewaySlave = GetGatewayAsset(odSubEntry.Parent.Data as EcEniEngine.EcEniGatewayDevice) as EcGatewaySlave;
                if(gatewaySlave == null)
                {
                    return false;
                }
                // Rename writes the parked value directly as the device name and rebuilds,
                // ignoring skipUpdateDependencies.
                gatewaySlave.Name = odSubEntry.Value;
                ProcessImage.MarkSlaveDirty(gatewaySlave);
                UpdateGatewayDependencies(false);
                return true;
            }
            else if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.aep()))
            {
                // Delete
                var gatewayDevice = GetGatewayAsset(odSubEntry.Parent.Data as EcEniEngine.EcEniGatewayDevice);
                if (gatewayDevice == null)
                {
                    return false;
                }
                // Delete follows the same rules as a user removal, so nodes and deactivated
                // gateways are refused.
                if(!CanRemove(gatewayDevice))
                {
                    return false;
                }

                // The skip flag is forwarded so a batch of deletes can defer the dependency
                // update.
                return Remove(gatewayDevice, skipUpdateDependencies);
            }

            // Write final values to gateway tab
            if (odSubEntry.Parent != null)
            {
                // When the entry's parent is an ENI variable, the value is the variable's data
                // type; a non-numeric value makes Parse throw.
                var variable = GetGatewayAsset(odSubEntry.Parent.Data as EcEniEngine.EcEniGatewayEl6751Variable) as EcGatewayEl6751Variable;
                if (variable != null)
                {
                    variable.DataType = UInt32.Parse(odSubEntry.Value);
                    ProcessImage.MarkSlaveDirty(variable);
                    UpdateGatewayDependencies(false);
                    return true;
                }
                // Otherwise the owning device's OD is read, patched with the one sub-entry and
                // written back whole; for this gateway that runs WriteOdEntries above.
                var gatewayDevice = GetGatewayAsset(odSubEntry.Parent.Data as EcEniEngine.EcEniGatewayDevice);
                if (gatewayDevice != null)
                {
                    var ods = gatewayDevice.ReadOdEntries();
                    if (!gatewayDevice.WriteOdSubEntry(ods, odSubEntry, odSubEntry.Value))
                    {
                        return false;
                    }
                    return gatewayDevice.WriteOdEntries(ods, skipUpdateDependencies);
                }
            }
            // Reached when the entry has no parent or the parent cannot be traced to any editor
            // device.
            return false;
        }

        /// <summary>
        /// Methods
        /// </summary>
        public void AddSlave(EcGatewayEl6751Slave slave)
        {
            // These helpers only add to Children; callers must also add a tree entry, as
            // WriteFilterData does, or the device is not mirrored.
            Children.Add(slave);
        }

        /// <summary>
        /// Methods
        /// </summary>
        public void AddPdo(EcGatewayEl6751Pdo pdo)
        {
            Children.Add(pdo);
        }

        /// <summary>
        /// Methods
        /// </summary>
        public void AddVariable(EcGatewayEl6751Variable variable)
        {
            Children.Add(variable);
        }

        /// <summary>
        /// Raises ENI rebuild and native dependency update
        /// </summary>
        public bool UpdateSettings(bool skipUpdateDependencies = false)
        {
            // Rebuild ENI
            ProcessImage.MarkDirty();

            // Update native dependencies
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

    
        /// <summary>
        /// Internal methods
        /// </summary>
        private void writePropertiesToEni(EcEniEngine.EcEniGatewayEl67510010 privEcEniGateway, Dictionary<EcGatewaySlave, EcEniEngine.EcEniGatewaySlave> newDictEcEniSlaves)
        {
            // Write settings to eni
            privEcEniGateway.Settings.Activated = Settings.Activated;
            // Settings are copied field by field onto the ENI gateway, PDOs converted with the
            // extra true argument and init commands converted to ENI form.
            privEcEniGateway.Settings.NodeId = Settings.NodeId;
            privEcEniGateway.Settings.Baudrate = Settings.Baudrate;
            privEcEniGateway.Settings.CycleTime = Settings.CycleTime;
            privEcEniGateway.Settings.ShiftTime = Settings.ShiftTime;
            privEcEniGateway.Settings.SyncCycleTime = Settings.SyncCycleTime;
            privEcEniGateway.Settings.Pdos = Settings.Pdos.Select(item => EcSlaveCfgPdo.ConvertPdo(item, true)).ToList();
            privEcEniGateway.Settings.InitCmds = Settings.InitCmds.Select(item => EcSlaveCfgCoe.CreateEniInitCmd(item)).ToList();
            // The ENI gateway applies its new settings before its device tree is rebuilt below.
            privEcEniGateway.UpdateSettings(false);

            // Rebuild de eni file (not touching process image itself)
            newDictEcEniSlaves.Clear();
            // Map, ENI children and ENI tree are all cleared, so each rebuild starts empty and
            // stale ENI devices do not survive.
            privEcEniGateway.Children.Clear();
            privEcEniGateway.Tree.Clear();
            // Sorting once up front gives both passes below the same order, so ENI positions
            // follow the editor tree.
            var sortedTreeEntries = Tree.SortedEntries;

            //Node 1 BK
            var existingBK = EniGateway.GetCatalogDevices().FirstOrDefault(item => item.Name.Equals(AppStrings.ResourceStrings.aFu()));
            // The BK node is added only when the catalog of EniGateway lists a device with that
            // name.
            if (existingBK != null)
            {
                // If position 1 under the gateway is missing or not a node, the rebuild stops
                // here: LC, PDOs, variables and the final dependency update are all skipped.
                var bkTreeEntry = Tree.Entries.FirstOrDefault(this.IsEntryChildOfNode1);
                if (bkTreeEntry == null || !(bkTreeEntry.Src is EcGatewayEl6751Node))
                {
                    return;
                }
                // Skip unknown, add known catalog device directly
                var eniDevice = new EcEniEngine.EcEniGatewayEl6751Node(privEcEniGateway);
                eniDevice.Name = existingBK.Name;
                eniDevice.CatalogDevice = existingBK;
                privEcEniGateway.Children.Add(eniDevice);
                // Created from the catalog device, not from the editor node, and always at ENI
                // position 1, then mapped so PDOs can find it.
                privEcEniGateway.Tree.Add(privEcEniGateway, eniDevice, 1);
                newDictEcEniSlaves.Add((EcGatewayEl6751Node)bkTreeEntry.Src, eniDevice);
            }

            //Node 2 LC
            var existingLC = EniGateway.GetCatalogDevices().FirstOrDefault(item => item.Name.Equals(AppStrings.ResourceStrings.aFV()));
            if(existingLC != null)
            {
                // The LC node follows the same pattern at position 2, and a missing or non-node
                // entry there also ends the rebuild early.
                var lcDevice = Tree.Entries.FirstOrDefault(this.IsEntryChildOfNode2);
                if (lcDevice == null || !(lcDevice.Src is EcGatewayEl6751Node))
                {
                    return;
                }
                // Skip unknown, add known catalog device directly
                var eniDevice = new EcEniEngine.EcEniGatewayEl6751Node(privEcEniGateway);
                eniDevice.Name = existingLC.Name;
                eniDevice.CatalogDevice = existingLC;
                privEcEniGateway.Children.Add(eniDevice);
                privEcEniGateway.Tree.Add(privEcEniGateway, eniDevice, 2);
                newDictEcEniSlaves.Add((EcGatewayEl6751Node)lcDevice.Src, eniDevice);
            }

            // First pass creates PDOs; they must all be mapped before the variable pass, since
            // each variable looks up its PDO's ENI counterpart.
            foreach (var treeEntry in sortedTreeEntries)
            {
                // PDO
                var pdo = treeEntry.Src as EcGatewayEl6751Pdo;
                if (pdo != null)
                {
                    var typeData = treeEntry.TypeDataAsUint;
                    // Position 0 ends the whole loop, not just this entry, so entries sorted after
                    // it are not written either.
                    if (typeData == 0)
                    {
                        // Prevent entries with 0 to be loaded, otherwise pdo index 1 will be lost
                        break;
                    }
                    var parentNode = treeEntry.Dst as EcGatewayEl6751Node;
                    // A PDO is mirrored only when its parent node was mapped, which here means the
                    // BK or LC node; PDOs under other nodes are left out.
                    if (parentNode != null && newDictEcEniSlaves.ContainsKey(parentNode))
                    {
                        var eniNode = newDictEcEniSlaves[parentNode] as EcEniGatewayEl6751Node;
                        var newEniDevice = new EcEniEngine.EcEniGatewayEl6751Pdo(privEcEniGateway);
                        newEniDevice.Name = pdo.Name;
                        newEniDevice.CatalogDevice = pdo.CatalogDevice;
                        newEniDevice.Settings.CobId = pdo.Settings.CobId;
                        newEniDevice.Settings.TransType = pdo.Settings.TransType;
                        newEniDevice.Settings.InhibitTime = pdo.Settings.InhibitTime;
                        newEniDevice.Settings.EventTime = pdo.Settings.EventTime;
                        newEniDevice.Settings.UseOwnCobId = pdo.Settings.UseOwnCobId;
                        privEcEniGateway.Children.Add(newEniDevice);
                        // The editor position is reused so ENI ordering matches the editor tree,
                        // and the PDO's timing and COB settings are copied across.
                        privEcEniGateway.Tree.Add(eniNode, newEniDevice, typeData);
                        privEcEniGateway.UpdateGatewaySlaveDependencies(newEniDevice, true);

                        // Recording the PDO here is what lets the variable pass attach its
                        // variables.
                        newDictEcEniSlaves.Add(pdo, newEniDevice);
                    }
                }
            }

            // Variable needs to be added to correct pdo
            foreach (var treeEntry in sortedTreeEntries)
            {
                // Variable
                var variable = treeEntry.Src as EcGatewayEl6751Variable;
                // Second pass: variables, mirrored only when their parent PDO was mapped in the
                // first pass.
                if (variable != null)
                {
                    var typeData = treeEntry.TypeDataAsUint;
                    if (typeData == 0)
                    {
                        // Prevent entries with 0 to be loaded, otherwise pdo index 1 will be lost
                        break;
                    }
                    var parentPdo = treeEntry.Dst as EcGatewayEl6751Pdo;
                    // A variable whose PDO was skipped, for example one sorted after a position-0
                    // entry, is skipped as well.
                    if (parentPdo != null && newDictEcEniSlaves.ContainsKey(parentPdo))
                    {
                        var eniPdo = newDictEcEniSlaves[parentPdo] as EcEniGatewayEl6751Pdo;
                        var newEniDevice = new EcEniEngine.EcEniGatewayEl6751Variable(privEcEniGateway);
                        newEniDevice.Name = variable.Name;
                        newEniDevice.DataType = variable.DataType;
                        newEniDevice.CatalogDevice = variable.CatalogDevice;
                        privEcEniGateway.Children.Add(newEniDevice);
                        privEcEniGateway.Tree.Add(eniPdo, newEniDevice, typeData);
                        privEcEniGateway.UpdateGatewaySlaveDependencies(newEniDevice, true);

                        // After this the map covers BK, LC, mirrored PDOs and mirrored variables,
                        // which is all GetGatewayAsset can resolve.
                        newDictEcEniSlaves.Add(variable, newEniDevice);
                    }
                }
            }
            // One dependency update for the whole ENI gateway after every device is in place.
            privEcEniGateway.UpdateGatewayDependencies(false);

        }

        /// <summary>
        /// Internal Methods
        /// </summary>
        private EcGatewayDevice GetGatewayAsset(EcEniEngine.EcEniGatewayDevice device)
        {
            // Reverse lookup from an ENI device back to its editor device; null input gives null.
            if(device == null)
            {
                return null;
            }
            // The ENI gateway maps back to this gateway rather than through the map.
            if(EniGateway == device)
            {
                return this;
            }
            // Linear scan over the map values, so only devices mirrored by the last rebuild can be
            // found.
            foreach (var item in mapEcEniSlaves)
            {
                if(item.Value == device)
                {
                    return item.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds default bk and lc to tree
        /// </summary>
        internal void IsSuppressed()
        {
            // eniGateway holds this editor gateway itself, so both nodes are attached directly
            // under it.
            var eniGateway = this;
            // Node 1 BK
            var existingBK = EniGateway.GetCatalogDevices().FirstOrDefault(item => item.Name.Equals(AppStrings.ResourceStrings.aFu()));
            if (existingBK != null)
            {
                var nodeBK = new EcGatewayEl6751Node(this);
                nodeBK.Name = existingBK.Name;
                nodeBK.CatalogDevice = existingBK;
                Children.Add(nodeBK);
                // The BK node takes position 1, which CanAppend, WriteFilterData and
                // writePropertiesToEni rely on.
                Tree.Add(eniGateway, nodeBK, 1);
            }

            //Node 2 LC
            var existingLC = EniGateway.GetCatalogDevices().FirstOrDefault(item => item.Name.Equals(AppStrings.ResourceStrings.aFV()));
            if( existingLC != null)
            {
                var nodeLC = new EcGatewayEl6751Node(this);
                nodeLC.Name = existingLC.Name;
                nodeLC.CatalogDevice = existingLC;
                Children.Add(nodeLC);
                // The LC node takes position 2; when the catalog lacks either name, that node is
                // simply not created.
                Tree.Add(eniGateway, nodeLC, 2);
            }
        }

        /// <summary>
        /// Matches the entry at position 1 directly under this gateway, the BK slot.
        /// </summary>
        bool IsEntryChildOfNode1(EcTree.IEntry entry)
        {
            return entry.Dst == this && entry.TypeDataAsUint == 1;
        }

        /// <summary>
        /// Matches the entry at position 2 directly under this gateway, the LC slot.
        /// </summary>
        bool IsEntryChildOfNode2(EcTree.IEntry entry)
        {
            return entry.Dst == this && entry.TypeDataAsUint == 2;
        }


        #region Serialization


        /// <summary>
        /// Serialization format
        /// </summary>
        public class El67510010ConfigDevice
        {
            /// <summary>
            /// Plain property bag for saving; Deserialize iterates Nodes, Pdos and Variables and
            /// hands Tree to EcTree, so all of them are expected to be set.
            /// </summary>
            private El6751Settings settings;
            private List<EcGatewayEl6751Node.El6751ConfigNode> nodes;
            private List<EcGatewayEl6751Pdo.El6751ConfigPdo> pdos;
            private List<EcGatewayEl6751Variable.El6751ConfigVariable> variables;
            private List<EcTree.ConfigEntry> tree;

            /// <summary>
            /// Settings
            /// </summary>
            public El6751Settings Settings
            {
                get { return settings; }
                set { settings = value; }
            }

            /// <summary>
            /// Nodes
            /// </summary>
            public List<EcGatewayEl6751Node.El6751ConfigNode> Nodes
            {
                get { return nodes; }
                set { nodes = value; }
            }

            /// <summary>
            /// Pdos
            /// </summary>
            public List<EcGatewayEl6751Pdo.El6751ConfigPdo> Pdos
            {
                get { return pdos; }
                set { pdos = value; }
            }

            /// <summary>
            /// Variables
            /// </summary>
            public List<EcGatewayEl6751Variable.El6751ConfigVariable> Variables
            {
                get { return variables; }
                set { variables = value; }
            }

            /// <summary>
            /// Tree
            /// </summary>
            public List<EcTree.ConfigEntry> Tree
            {
                get { return tree; }
                set { tree = value; }
            }
        }
        #endregion

        /// <summary>
        /// Gateway settings
        /// </summary>
        public class El6751Settings
        {
            /// <summary>
            /// Activated has no default in the constructor and starts false.
            /// </summary>
            private bool activated;
            private byte nodeId;
            private byte baudrate;
            private uint cycleTime;
            private uint shiftTime;
            private uint syncCycleTime;
            private List<EcSlaveCfgPdo.Pdo> pdos;
            private List<EcSlaveCfgCoe.InitCmd> initCmds;

            /// <summary>
            /// Activated
            /// </summary>
            public bool Activated
            {
                get { return activated; }
                set { activated = value; }
            }

            /// <summary>
            /// NodeId
            /// </summary>
            public byte NodeId
            {
                get { return nodeId; }
                set { nodeId = value; }
            }

            /// <summary>
            /// Baudrate
            /// </summary>
            public byte Baudrate
            {
                get { return baudrate; }
                set { baudrate = value; }
            }

            /// <summary>
            /// CycleTime
            /// </summary>
            public uint CycleTime
            {
                get { return cycleTime; }
                set { cycleTime = value; }
            }

            /// <summary>
            /// ShiftTime
            /// </summary>
            public uint ShiftTime
            {
                get { return shiftTime; }
                set { shiftTime = value; }
            }

            /// <summary>
            /// SyncCycleTime
            /// </summary>
            public uint SyncCycleTime
            {
                get { return syncCycleTime; }
                set { syncCycleTime = value; }
            }

            /// <summary>
            /// Pdos
            /// </summary>
            public List<EcSlaveCfgPdo.Pdo> Pdos
            {
                get { return pdos; }
                set { pdos = value; }
            }

            /// <summary>
            /// InitCmds
            /// </summary>
            public List<EcSlaveCfgCoe.InitCmd> InitCmds
            {
                get { return initCmds; }
                set { initCmds = value; }
            }

            /// <summary>
            /// Constructor, initializes default values
            /// </summary>
            public El6751Settings()
            {
                // Defaults for a new gateway; WriteOdEntries later overwrites all of them except
                // the PDO and init-command lists.
                NodeId = 1;
                Baudrate = 2;
                CycleTime = 1000000;
                ShiftTime = 600000;
                SyncCycleTime = 1000;
                Pdos = new List<EcSlaveCfgPdo.Pdo>();
                InitCmds = new List<EcSlaveCfgCoe.InitCmd>();
            }
        }

    }
}
