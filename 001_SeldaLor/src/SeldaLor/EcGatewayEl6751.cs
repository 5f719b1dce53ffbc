/*
 * Models an EL6751 gateway inside an EtherCAT slave's configuration tree, and keeps a mirror of it
 * built from EcEniEngine gateway objects for the process image. Changes arrive through tree
 * operations (Append, Remove, Copy), object-dictionary writes, two-step filter-data writes and a
 * bus scan. Each creates EcGatewayEl6751 child devices, places them in Tree with an index under
 * their parent, marks the process image dirty and calls UpdateGatewayDependencies.
 * OnRebuildProcessImage later mirrors Settings and Tree into the ENI gateway through
 * ConfigureEniGatewaySlave. That step also refills m_GatewaySlaveMap, which every lookup from an
 * ENI or object-dictionary object back to a tree device relies on. Slaves receive up to three
 * default nodes at indexes 1, 2 and 3, which hold PDOs, receive PDOs and SDOs respectively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EcResources;

using EcEni = EcEniEngine;
using OdAction = EcEniEngine.EcEniGatewayDevice.OdAction;
using OdEntry = EcEniEngine.EcEniGatewayDevice.OdEntry;
using OdSubEntry = EcEniEngine.EcEniGatewayDevice.OdSubEntry;
using GatewayFilter = EcEniEngine.EcEniGatewayDevice.GatewayFilter;
using GatewayFilterData = EcEniEngine.EcEniGatewayDevice.GatewayFilterData;
using System.Collections.ObjectModel;
using Logger = EcResources.Logger;
// ReSharper disable RedundantBoolCompare
// ReSharper disable RedundantNameQualifier
// ReSharper disable InconsistentNaming
// ReSharper disable FunctionComplexityOverflow

namespace SeldaLor
{
    /// <summary>
    /// This class implements a gateway module.
    /// </summary>
    public class EcGatewayEl6751 : EcGateway
    {
        /// <summary>
        /// Backing store for Settings. The constructor fills it with an El6751Settings holding the
        /// defaults, and Deserialize replaces it with the loaded object. A reference kept from
        /// before a load therefore no longer belongs to this gateway.
        /// </summary>
        private El6751Settings m_Settings;

        /// <summary>
        /// ConfigureEniGatewaySlave, CanAppend, CanRemove, ScanDiscover and WriteOdEntries all work
        /// from this object. Assigning it marks nothing dirty; UpdateSettings does that and runs
        /// the dependency update.
        /// </summary>
        public El6751Settings Settings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }

        /// <summary>
        /// This function checks, whether the given gateway is supported.
        /// </summary>
        /// <param name="slave">Should be an EL6751.</param>
        /// <returns>True (when given gateway is supported), false (otherwise).</returns>
        public static bool IsSupportedGateway(EcEni.EcEniSlave slave)
        {
            // The argument check runs before slave is used at all. After it, the EL6751 type must
            // be supported both by the engine defaults and by the slave's own gateway collection,
            // and either one saying no yields false.
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.EC_ERR_ARGUMENT_SLAVE)) return false;
            if (!EcEni.EcEniEngineDefaults.IsSupported(EcEni.EcEniGateway.EGatewayType.EL6751)) return false;
            return slave.Gateways.IsSupported(EcEni.EcEniGateway.EGatewayType.EL6751);
        }

        #region private member variables

        /// <summary>
        /// Maps each tree device of this gateway (slaves, nodes, PDOs, variables, SDOs or filters)
        /// to the ENI object built for it by the last rebuild. It is cleared and refilled on every
        /// ConfigureEniGatewaySlave call made from OnRebuildProcessImage. It is empty before the
        /// first rebuild, and devices created since the last rebuild are missing from it.
        /// GetProcessImageDevice, GetProcessImagePdosOfSlave and GetEcGatewaySlaveFromOdEntry
        /// return null or nothing for them.
        /// </summary>
        private readonly Dictionary<EcGatewaySlave, EcEni.EcEniGatewaySlave> m_GatewaySlaveMap = new Dictionary<EcGatewaySlave, EcEni.EcEniGatewaySlave>();
        #endregion

        #region constructors, destructors

        /// <summary>
        /// Constructor of the gateway class.
        /// </summary>
        /// <param name="slave">The slave object on which the gateway shall be added.</param>
        internal EcGatewayEl6751(EcSlave slave)
            : base(slave)
        {
            // A new gateway starts from the El6751Settings defaults, where Activated is false.
            // CanAppend and CanRemove therefore refuse every change until Activated is set, for
            // instance by WriteOdEntries or by ScanGateway.
            Settings = new El6751Settings();
        }

        #endregion

        #region override functions

        public override String ToString()
        {
            // The display text is the device name, while ToTreeName always returns the fixed
            // EL6751 resource string.
            return Name;
        }

        public override String ToTreeName()
        {
            return AppStrings.ResourceStrings.EC_GD_EL6751;
        }

        /// <summary>
        /// Each child is serialized once per target list and kept only in the list whose config
        /// type its result has, so children end up sorted into the six typed lists. Results of any
        /// other type are dropped. Tree entries are saved separately because Deserialize needs them
        /// to restore the parent links and indexes between these devices.
        /// </summary>
        public override Object Serialize()
        {
            return new El6751ConfigDevice
            {
                Settings = Settings,
                Filters = Children.Select((EcTreeDevice device) => device.Serialize() as EcGatewayEl6751Filter.El6751ConfigFilter).Where((EcGatewayEl6751Filter.El6751ConfigFilter value) => value != null).ToList(),
                Slaves = Children.Select((EcTreeDevice device) => device.Serialize() as EcGatewayEl6751Slave.El6751ConfigSlave).Where((EcGatewayEl6751Slave.El6751ConfigSlave value) => value != null).ToList(),
                Nodes = Children.Select((EcTreeDevice device) => device.Serialize() as EcGatewayEl6751Node.El6751ConfigNode).Where((EcGatewayEl6751Node.El6751ConfigNode value) => value != null).ToList(),
                Pdos = Children.Select((EcTreeDevice device) => device.Serialize() as EcGatewayEl6751Pdo.El6751ConfigPdo).Where((EcGatewayEl6751Pdo.El6751ConfigPdo value) => value != null).ToList(),
                Variables = Children.Select((EcTreeDevice device) => device.Serialize() as EcGatewayEl6751Variable.El6751ConfigVariable).Where((EcGatewayEl6751Variable.El6751ConfigVariable value) => value != null).ToList(),
                Sdos = Children.Select((EcTreeDevice device) => device.Serialize() as EcGatewayEl6751Sdo.El6751ConfigSdo).Where((EcGatewayEl6751Sdo.El6751ConfigSdo value) => value != null).ToList(),
                Tree = Tree.Serialize() as List<EcTree.ConfigEntry>
            };
        }

        /// <summary>
        /// Rebuilds the whole gateway from an El6751ConfigDevice. Any other object, null included,
        /// returns at once and leaves the current state untouched.
        /// </summary>
        public override void Deserialize(Object data)
        {
            var castedData = data as El6751ConfigDevice;
            if (castedData == null)
                return;

            // After the loaded settings are taken, files with the older CycleTime, SyncCycleTime
            // and InputShiftTime elements are converted. The rules are multiplier = SyncCycleTime
            // / (CycleTime / 1000) and percent = 100 / CycleTime * InputShiftTime, both truncated
            // by the casts. Example: CycleTime 10000, SyncCycleTime 20 and InputShiftTime 6000
            // give multiplier 20 / 10 = 2 and percent 0.01 * 6000 = 60. All three values must be
            // present, and clearing them afterwards makes the condition false for any later check.
            Settings = castedData.Settings;

            // backward compatibility:
            // convert sync cycle time from cycle time  
            if (Settings.CycleTimeUntilV372 != null && Settings.SyncCycleTimeUntilV372 != null && Settings.InputShiftTimeUntilV372 != null)
            {
                // calc new sync cycle multiplier
                Settings.SyncCycleMultiplier = (ushort)((double)Settings.SyncCycleTimeUntilV372.Value / ((double)Settings.CycleTimeUntilV372.Value / 1000));
                // calc new input shift time in percent of cycle time
                Settings.InputShiftTimeInPercent = (byte)((100.0 / (double)Settings.CycleTimeUntilV372.Value) * (double)Settings.InputShiftTimeUntilV372.Value);
                // remove old send properties
                Settings.CycleTimeUntilV372 = null;
                Settings.SyncCycleTimeUntilV372 = null;
                Settings.InputShiftTimeUntilV372 = null;
            }

            // Children are rebuilt from scratch in a fixed type order: filters, slaves, nodes,
            // PDOs, variables, SDOs. Each child is constructed with this gateway as owner before
            // its own Deserialize reads its config object.
            Children.Clear();
            foreach (EcGatewayEl6751Filter.El6751ConfigFilter configFilter in castedData.Filters)
            {
                var filter = new EcGatewayEl6751Filter(this);
                filter.Deserialize(configFilter);
                Children.Add(filter);
            }
            foreach (EcGatewayEl6751Slave.El6751ConfigSlave configSlave in castedData.Slaves)
            {
                var slave = new EcGatewayEl6751Slave(this);
                slave.Deserialize(configSlave);
                Children.Add(slave);
            }
            foreach (EcGatewayEl6751Node.El6751ConfigNode configNode in castedData.Nodes)
            {
                var node = new EcGatewayEl6751Node(this);
                node.Deserialize(configNode);
                Children.Add(node);
            }            
            foreach (EcGatewayEl6751Pdo.El6751ConfigPdo configPdo in castedData.Pdos)
            {
                var pdo = new EcGatewayEl6751Pdo(this);
                pdo.Deserialize(configPdo);
                Children.Add(pdo);
            }            
            foreach (EcGatewayEl6751Variable.El6751ConfigVariable configVariable in castedData.Variables)
            {
                var variable = new EcGatewayEl6751Variable(this);
                variable.Deserialize(configVariable);
                Children.Add(variable);
            }            
            foreach (EcGatewayEl6751Sdo.El6751ConfigSdo configSdo in castedData.Sdos)
            {
                var sdo = new EcGatewayEl6751Sdo(this);
                sdo.Deserialize(configSdo);
                Children.Add(sdo);
            }

            SyncUniqueIdCounter();

            // The tree loader gets the gateway itself plus every child as candidates, because
            // saved entries refer both to the gateway (as parent of slaves and filters) and to
            // child devices. Children must be complete before this step, which is why the tree is
            // rebuilt last.
            List<EcTreeDevice> devices = new List<EcTreeDevice> { this };
            devices.AddRange(Children);
            Tree = new EcTree();
            Tree.Deserialize(castedData.Tree, devices);

            // The whole process image is marked dirty rather than single slaves, since every
            // device was replaced.
            ProcessImage.MarkDirty();
        }

        public override bool GatewayIsActivated()
        {
            return Settings.Activated;
        }

        /// <summary>
        /// Each rebuild copies Settings and the whole tree into this gateway's ENI object and
        /// refills m_GatewaySlaveMap. The cast expects EniGateway to be an EcEniGatewayEl6751.
        /// </summary>
        public override void OnRebuildProcessImage(bool force)
        {
            var eniGateway = EniGateway as EcEni.EcEniGatewayEl6751;
            ConfigureEniGatewaySlave(eniGateway, m_GatewaySlaveMap);
        }

        /// <summary>
        /// Placement rules depend on the mode, and an inactive gateway accepts nothing. In
        /// CAN-interface mode only filters are restricted: nothing may be placed below a filter.
        /// Otherwise slaves, SDOs and variables accept no sub-modules. The three default nodes,
        /// recognised by their catalog names, accept no siblings, while other nodes and PDOs accept
        /// both kinds of placement.
        /// </summary>
        public override bool CanAppend(EcTreeDevice parent, bool subModule)
        {
            if (!Settings.Activated) return false;
            if (Settings.UseAsCanInterface)
            {
                if (parent is EcGatewayEl6751Filter && subModule) return false;
            }
            else
            {
                if (parent is EcGatewayEl6751Slave && subModule) return false;
                if (parent is EcGatewayEl6751Node && !subModule)
                {
                    if (((EcGatewayEl6751Node)parent).Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_NODE)) return false;
                    if (((EcGatewayEl6751Node)parent).Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_CONFIGURATION)) return false;
                    if (((EcGatewayEl6751Node)parent).Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_PROCESS_DATA)) return false;
                }
                if (parent is EcGatewayEl6751Sdo && subModule) return false;
                if (parent is EcGatewayEl6751Variable && subModule) return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the catalog devices in array order, each placed relative to the previous one.
        /// lastNewParent starts as the given parent and then becomes each newly created device, so
        /// [PDO, variable, variable] dropped on a node yields one PDO holding two variables. The
        /// branch is chosen from lastNewParent's type and the catalog group name, and anything
        /// matching no branch becomes a new slave. A null or empty array returns false without
        /// notifying anyone; otherwise the result is that of UpdateGatewayDependencies.
        /// </summary>
        public override bool Append(EcTreeDevice parent, EcEni.EcEniGateway.CatalogDevice[] devices, bool skipUpdateDependencies = false)
        {
            EcTreeDevice lastNewParent = parent;

            if (devices == null || devices.Length == 0) return false;

            // "inform" device, which devices were added to tree in the moment
            List<EcGatewaySlave> newDevices = new List<EcGatewaySlave>();

            // for each device add it to the tree
            foreach (EcEni.EcEniGateway.CatalogDevice node in devices)
            {
                // Gateway Variable
                if ((lastNewParent is EcGatewayEl6751Variable) || (lastNewParent is EcGatewayEl6751Pdo && node.Group.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_VARIABLE_GROUP_NAME)))
                {
                    // Variable branch. After a variable, the new one becomes its sibling under the
                    // same PDO at one index past it; after a PDO, it becomes that PDO's child at
                    // index 1. The name number is the highest index under the parent plus one, so
                    // with variables at 1, 2 and 3 the name uses 4, even when the variable is
                    // inserted at index 2. DataType is the catalog Id minus 30, so Id "37" gives
                    // 7.
                    EcTreeDevice calcParent = lastNewParent;
                    if (lastNewParent is EcGatewayEl6751Variable)
                    {
                        EcTree.IEntry parentEntry = Tree.Entries.FirstOrDefault((EcTree.IEntry entry) => (entry.Src == lastNewParent));
                        if (parentEntry != null) calcParent = parentEntry.Dst;
                    }
                    List<EcTree.IEntry> variableEntries = Tree.Entries.Where((EcTree.IEntry entry) => (entry.Dst == calcParent)).ToList();
                    uint variableNumber = 1;
                    if (variableEntries.Count > 0) variableNumber = variableEntries.Max(entry => entry.TypeDataAsUint) + 1;
                    var variable = new EcGatewayEl6751Variable(this);
                    variable.Name = string.Format(AppStrings.ResourceStrings.EC_GN_EL6751_VARIABLE, variableNumber);
                    variable.DataType = UInt32.Parse(node.Id) - 30;
                    variable.CatalogDevice = node;
                    ProcessImage.MarkSlaveDirty(variable);
                    uint targetIndex = 1;
                    EcTree.IEntry varEntry = lastNewParent is EcGatewayEl6751Variable ? Tree.Entries.FirstOrDefault((EcTree.IEntry entry) => entry.Src == lastNewParent) : null;
                    if (varEntry != null) targetIndex = varEntry.TypeDataAsUint + 1;
                    Tree.Add(calcParent, variable, targetIndex);
                    newDevices.Add(variable);
                    lastNewParent = variable;
                }
                // Gateway SDO
                else if ((lastNewParent is EcGatewayEl6751Sdo) || (lastNewParent is EcGatewayEl6751Node && node.Group.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_SDO_GROUP_NAME)))
                {
                    // SDO branch, same scheme as for variables. After an SDO the new one is its
                    // sibling at the next index; otherwise it is the node's child at index 1. It
                    // is named with the highest existing index under that parent plus one, and no
                    // data type is derived here.
                    EcTreeDevice calcParent = lastNewParent;
                    if (lastNewParent is EcGatewayEl6751Sdo)
                    {
                        EcTree.IEntry parentEntry = Tree.Entries.FirstOrDefault((EcTree.IEntry entry) => (entry.Src == lastNewParent));
                        if (parentEntry != null) calcParent = parentEntry.Dst;
                    }
                    List<EcTree.IEntry> sdoEntries = Tree.Entries.Where((EcTree.IEntry entry) => (entry.Dst == calcParent)).ToList();
                    uint sdoNumber = 1;
                    if (sdoEntries.Count > 0) sdoNumber = sdoEntries.Max(entry => entry.TypeDataAsUint) + 1;
                    var sdo = new EcGatewayEl6751Sdo(this);
                    sdo.Name = string.Format(AppStrings.ResourceStrings.EC_GN_EL6751_SDO, sdoNumber);
                    sdo.CatalogDevice = node;
                    ProcessImage.MarkSlaveDirty(sdo);
                    uint targetIndex = 1;
                    EcTree.IEntry sdoEntry = lastNewParent is EcGatewayEl6751Sdo ? Tree.Entries.FirstOrDefault((EcTree.IEntry entry) => entry.Src == lastNewParent) : null;
                    if (sdoEntry != null) targetIndex = sdoEntry.TypeDataAsUint + 1;
                    Tree.Add(calcParent, sdo, targetIndex);
                    newDevices.Add(sdo);
                    lastNewParent = sdo;
                }
                // Gateway PDO
                else if ((lastNewParent is EcGatewayEl6751Pdo || (lastNewParent is EcGatewayEl6751Node && node.Group.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_PDO_GROUP_NAME)) || (lastNewParent is EcGatewayEl6751Node && node.Group.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_RECEIVE_PDO_GROUP_NAME))))
                {
                    // PDO branch. The catalog group chooses the name pattern and the starting COB
                    // ID: 384 for the PDO group and 512 for any other group, which covers the
                    // receive-PDO group. Placement and numbering follow the variable branch: after
                    // a PDO the new one is its sibling at the next index, and after a node it is
                    // the node's child at index 1.
                    EcTreeDevice calcParent = lastNewParent;
                    if (lastNewParent is EcGatewayEl6751Pdo)
                    {
                        EcTree.IEntry parentEntry = Tree.Entries.FirstOrDefault((EcTree.IEntry entry) => (entry.Src == lastNewParent));
                        if (parentEntry != null) calcParent = parentEntry.Dst;
                    }
                    List<EcTree.IEntry> pdoEntries = Tree.Entries.Where((EcTree.IEntry entry) => (entry.Dst == calcParent)).ToList();
                    uint pdoNumber = 1;
                    if (pdoEntries.Count > 0) pdoNumber = pdoEntries.Max(entry => entry.TypeDataAsUint) + 1;
                    var pdo = new EcGatewayEl6751Pdo(this);
                    pdo.Name = node.Group.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_PDO_GROUP_NAME) ? string.Format(AppStrings.ResourceStrings.EC_GN_EL6751_PDO, pdoNumber) : string.Format(AppStrings.ResourceStrings.EC_GN_EL6751_RECEIVE_PDO, pdoNumber);
                    pdo.Settings.CobId = (uint)(node.Group.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_PDO_GROUP_NAME) ? 384 : 512);
                    pdo.CatalogDevice = node;
                    ProcessImage.MarkSlaveDirty(pdo);
                    uint targetIndex = 1;
                    EcTree.IEntry pdoEntry = lastNewParent is EcGatewayEl6751Pdo ? Tree.Entries.FirstOrDefault((EcTree.IEntry entry) => entry.Src == lastNewParent) : null;
                    if (pdoEntry != null) targetIndex = pdoEntry.TypeDataAsUint + 1;
                    Tree.Add(calcParent, pdo, targetIndex);
                    newDevices.Add(pdo);
                    lastNewParent = pdo;
                }
                // Gateway Node
                else if ((lastNewParent is EcGatewayEl6751Node) || (lastNewParent is EcGatewayEl6751Slave && node.Group.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_GROUP_NAME)))
                {
                    // Node branch. After a node, the new node joins the same slave at the next
                    // index; after a slave, it becomes that slave's child at index 1. Unlike the
                    // other branches, the name is copied from the catalog device instead of being
                    // numbered.
                    EcTreeDevice calcParent = lastNewParent;
                    if (lastNewParent is EcGatewayEl6751Node)
                    {
                        EcTree.IEntry parentEntry = Tree.Entries.FirstOrDefault((EcTree.IEntry entry) => (entry.Src == lastNewParent));
                        if (parentEntry != null) calcParent = parentEntry.Dst;
                    }
                    var nodeG = new EcGatewayEl6751Node(this);
                    nodeG.Name = node.Name;
                    nodeG.CatalogDevice = node;
                    ProcessImage.MarkSlaveDirty(nodeG);
                    uint targetIndex = 1;
                    EcTree.IEntry nodeEntry = lastNewParent is EcGatewayEl6751Node
                        ? Tree.Entries.FirstOrDefault((EcTree.IEntry entry) => entry.Src == lastNewParent)
                        : null;
                    if (nodeEntry != null) targetIndex = nodeEntry.TypeDataAsUint + 1;
                    Tree.Add(calcParent, nodeG, targetIndex);
                    newDevices.Add(nodeG);
                    lastNewParent = nodeG;
                }
                // Gateway Filter
                else if (lastNewParent is EcGatewayEl6751Filter || (lastNewParent is EcGatewayEl6751 && node.Group.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_USE_AS_CAN_INTERFACE)))
                {
                    // Filter branch. Filters always hang directly under the gateway, so after a
                    // filter calcParent is reset to this. The number is the highest index among
                    // the gateway's direct entries plus one and doubles as the tree index. New
                    // filters therefore go to the end rather than next to the previous filter.
                    EcTreeDevice calcParent = lastNewParent;
                    if (lastNewParent is EcGatewayEl6751Filter) calcParent = this;
                    List<EcTree.IEntry> filterEntries = Tree.Entries.Where((EcTree.IEntry entry) => (entry.Dst == calcParent)).ToList();
                    uint filterNumber = 1;
                    if (filterEntries.Count > 0) filterNumber = filterEntries.Max(entry => entry.TypeDataAsUint) + 1;
                    var filter = new EcGatewayEl6751Filter(this);
                    filter.Name = string.Format(AppStrings.ResourceStrings.EC_GN_EL6751_FILTER_INSTANCE, filterNumber);
                    filter.CatalogDevice = node;
                    filter.LoadCatalogData();
                    AddFilter(filter);
                    ProcessImage.MarkSlaveDirty(filter);
                    Tree.Add(this, filter, filterNumber);
                    newDevices.Add(filter);
                    lastNewParent = filter;
                }
                // Gateway Slave
                else
                {
                    // create slot number
                    int slotNr = 1;
                    // Slave branch. The name number and NodeId are the highest NodeId among
                    // existing slaves plus one, whatever the tree position: slaves with NodeIds 1,
                    // 2 and 5 give the new slave 6. Default nodes are attached before the slave
                    // itself is placed in the tree.
                    List<EcTree.IEntry> slaveEntries = Tree.Entries.Where((EcTree.IEntry entry) => (entry.Src is EcGatewayEl6751Slave)).ToList();
                    if (slaveEntries.Count > 0)
                        slotNr = slaveEntries.Max(entry => ((EcGatewayEl6751Slave)entry.Src).Settings.NodeId) + 1;

                    var slave = new EcGatewayEl6751Slave(this);
                    slave.Name = string.Format(AppStrings.ResourceStrings.EC_GN_EL6751_SLAVE, slotNr);
                    slave.CatalogDevice = node;
                    slave.Settings.NodeId = (ushort)slotNr;
                    slave.LoadCatalogData();
                    AddSlave(slave);
                    AddDefaultNodes(slave);
                    ProcessImage.MarkSlaveDirty(slave);

                    // The tree position is one past lastNewParent's own index, or 1 when no entry
                    // has lastNewParent as source. If a slave already sits at that index,
                    // MoveSubsequentSlaves is asked to shift from that index by +1, and the new
                    // entry is inserted at the occupied entry's list position; otherwise it is
                    // simply added. Example: with slaves at 1, 2 and 3 and the slave at 2 as
                    // lastNewParent, index 3 is taken, so the shift runs and the new slave takes
                    // index 3.
                    uint targetIndex = 1;
                    EcTree.IEntry slaveEntry = Tree.Entries.FirstOrDefault((entry) => (entry.Src == lastNewParent));
                    if (slaveEntry != null) targetIndex = slaveEntry.TypeDataAsUint + 1;
                    EcTree.IEntry slotEntry = Tree.Entries.FirstOrDefault((entry) => (entry.Src is EcGatewayEl6751Slave && entry.TypeDataAsUint == targetIndex));
                    if (slotEntry != null)
                    {
                        MoveSubsequentSlaves(slave, targetIndex, 1);
                        Tree.Insert(Tree.Entries.IndexOf(slotEntry), this, slave, targetIndex);
                    }
                    else
                    {
                        Tree.Add(this, slave, targetIndex);
                    }

                    newDevices.Add(slave);
                    lastNewParent = slave;
                }
            }

            // dispatch events
            Slave.Device.Notifier.Add(NotificationCode.EOnAppendGatewayDevice, newDevices.ToArray());

            // The append notification above lists only devices created in this call, so nodes from
            // AddDefaultNodes are not in it. skipUpdateDependencies is passed through to the final
            // dependency update.
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Removal is refused on an inactive gateway and for any node, so a slave's default nodes
        /// stay in place while the slave exists. Every other device type may be removed.
        /// </summary>
        public override bool CanRemove(EcTreeDevice parent)
        {
            if (!Settings.Activated) return false;
            if (parent is EcGatewayEl6751Node) return false;
            return true;
        }

        /// <summary>
        /// Removes a device with its subtree. RemoveChildren takes the descendants first.
        /// MoveSubsequentSlaves then gets the next index and step -1: removing the slave at index 2
        /// passes 3 and -1. Only after that are the entry and the device dropped. A device without
        /// a tree entry returns false with nothing changed.
        /// </summary>
        public override bool Remove(EcTreeDevice device, bool skipUpdateDependencies = false)
        {
            EcTree.IEntry entry = Tree.Entries.FirstOrDefault((itEntry) => (itEntry.Src == device));
            if (entry == null) return false;
            uint targetIndex = entry.TypeDataAsUint;

            RemoveChildren(device);
            MoveSubsequentSlaves(device, targetIndex + 1, -1);

            // remove device from tree
            Tree.Remove(entry);
            // remove device from gateway
            Children.Remove(entry.Src);
            
            // rebuild process image
            ProcessImage.MarkSlaveDirty(entry.Src as EcGatewaySlave);

            // dispatch events
            Slave.Device.Notifier.Add(NotificationCode.EOnRemoveGatewayDevice, entry.Src);
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        public override bool CanCopy(EcTreeDevice src, EcTreeDevice dst)
        {
            // Any pair is accepted here. Copy itself returns false when src is not a slave or dst
            // has no tree entry.
            return true;
        }

        /// <summary>
        /// Duplicates slave src directly after dst, where dst must own a tree entry
        /// (WriteFilterData passes the last slave). The new slave's tree index, name number and
        /// NodeId are all dst's index plus one, so dst at 3 gives a slave numbered 4 with NodeId 4.
        /// The copy is a serialize/deserialize round trip. The unique id from the constructor is
        /// saved before Deserialize and restored after it, so the copy does not take over the
        /// source's id.
        /// </summary>
        public override bool Copy(EcTreeDevice src, EcTreeDevice dst, bool skipUpdateDependencies = false)
        {
            ReadOnlyCollection<EcTree.IEntry> sortedEntries = Tree.SortedEntries;
            EcTree.IEntry lastEntry = sortedEntries.FirstOrDefault((EcTree.IEntry entry) => (entry.Src == dst));
            if (lastEntry == null)
                return false;

            EcGatewayEl6751Slave srcSlave = src as EcGatewayEl6751Slave;
            if (srcSlave == null)
                return false;

            uint numb = lastEntry.TypeDataAsUint + 1;

            var slave = new EcGatewayEl6751Slave(this);
            object copiedData = EcTypeSerializer.Instance.CopySerializedData(srcSlave.Serialize());
            uint uniqueId = slave.UniqueId;
            slave.Deserialize(copiedData);
            slave.UniqueId = uniqueId;
            slave.Name = String.Format(AppStrings.ResourceStrings.EC_GN_EL6751_SLAVE, numb);
            slave.Settings.NodeId = (ushort)numb;
            AddSlave(slave);
            Tree.Add(this, slave, numb);
            // The copy gets its own freshly created default nodes. The loops below fill them by
            // matching node indexes instead of copying the source's node objects.
            AddDefaultNodes(slave);

            var deviceMapping = new Dictionary<EcGatewayDevice, EcGatewayDevice>();
            // for each pdo belonging to the given node, copy the pdo
            foreach (EcTree.IEntry subEntry in sortedEntries)
            {
                // First pass: only entries whose parent is a node belonging to src are taken, and
                // of those only PDOs, SDOs and filters. Each copy keeps its own unique id and its
                // index under the node. It is attached to the new slave's node with the same
                // index, so a PDO under src's node 1 ends up under the copy's node 1.
                EcGatewayDevice subDevice = subEntry.Src as EcGatewayDevice;
                if (subDevice == null) continue;

                EcGatewayEl6751Node node = subEntry.Dst as EcGatewayEl6751Node;
                if (node == null) continue;

                EcTree.IEntry nodeEntry = sortedEntries.FirstOrDefault((EcTree.IEntry entry) => (entry.Src == node));
                if (nodeEntry == null) continue;
                if (nodeEntry.Dst != src) continue;

                object copiedDevice = EcTypeSerializer.Instance.CopySerializedData(subDevice.Serialize());

                EcGatewayDevice newDevice;
                if (subEntry.Src is EcGatewayEl6751Pdo) newDevice = new EcGatewayEl6751Pdo(this);
                else if (subEntry.Src is EcGatewayEl6751Sdo) newDevice = new EcGatewayEl6751Sdo(this);
                else if (subEntry.Src is EcGatewayEl6751Filter) newDevice = new EcGatewayEl6751Filter(this);
                else continue;

                // Unique ids are handled as for the slave above. A copied PDO then has its COB ID
                // moved by the difference of node ids: COB ID 385 from a source with NodeId 1
                // becomes 385 - 1 + 4 = 388 in a copy with NodeId 4.
                uint subUniqueId = newDevice.UniqueId;
                newDevice.Deserialize(copiedDevice);
                newDevice.UniqueId = subUniqueId;

                // correct the COB ID of the newly copied PDO
                if (newDevice is EcGatewayEl6751Pdo)
                {
                    ((EcGatewayEl6751Pdo)newDevice).Settings.CobId = ((EcGatewayEl6751Pdo)newDevice).Settings.CobId - srcSlave.Settings.NodeId + slave.Settings.NodeId;
                }

                // If the new slave has no node at the matching index, the method stops here with
                // false.
                EcTree.IEntry newParent = Tree.Entries.FirstOrDefault((EcTree.IEntry entry) => (entry.Dst == slave && entry.TypeDataAsUint == nodeEntry.TypeDataAsUint));
                if (newParent == null) return false;
                Tree.Add(newParent.Src, newDevice, subEntry.TypeDataAsUint);
                Children.Add(newDevice);

                // Old-to-new pairs let the variable pass find the copied PDO that replaces each
                // original parent.
                deviceMapping.Add(subDevice, newDevice);
            }

            // for each variable belonging to the given (copied) nodes, copy the variables
            foreach (EcTree.IEntry subEntry in sortedEntries)
            {
                // Second pass: only variables whose parent PDO was copied above are duplicated.
                // Each goes under the mapped PDO at its original index with a fresh unique id, and
                // all other variables are passed over.
                EcGatewayEl6751Variable variable = subEntry.Src as EcGatewayEl6751Variable;
                if (variable == null) continue;

                EcGatewayEl6751Pdo oldPdo = subEntry.Dst as EcGatewayEl6751Pdo;
                if (oldPdo == null || !deviceMapping.ContainsKey(oldPdo)) continue;

                object copiedDevice = EcTypeSerializer.Instance.CopySerializedData(variable.Serialize());
                var newVariable = new EcGatewayEl6751Variable(this);
                uint variableUniqueId = newVariable.UniqueId;
                newVariable.Deserialize(copiedDevice);
                newVariable.UniqueId = variableUniqueId;
                Tree.Add(deviceMapping[oldPdo], newVariable, subEntry.TypeDataAsUint);
                AddVariable(newVariable);
            }

            // Don't update dependencies, when skip is true.
            if (skipUpdateDependencies) return true;
            // With skipUpdateDependencies set, the method has already returned true before this
            // point and the process image is not marked. Otherwise the new slave is marked dirty
            // and dependencies are updated, and the update's result does not affect the returned
            // true.
            ProcessImage.MarkSlaveDirty(slave);

            // update gateway dependencies
            UpdateGatewayDependencies(false);

            return true;
        }

        /// <summary>
        /// Only a slave yields PDOs: its ENI twin from the last rebuild supplies ProcessImagePdos,
        /// converted to EcSlaveCfgPdo form. Any other device, or a slave not yet in the map, gets
        /// an empty list.
        /// </summary>
        public override List<EcSlaveCfgPdo.Pdo> GetPdosOfSlotModuleEntry(EcTreeDevice device)
        {
            EcGatewayEl6751Slave castedSlave = device as EcGatewayEl6751Slave;
            if (castedSlave != null)
            {
                var eniDevice = GetProcessImageDevice(castedSlave) as EcEni.EcEniGatewaySlave;
                if (eniDevice != null)
                    return eniDevice.ProcessImagePdos.Select((EcEni.EcEniSlavePdo.Pdo pdo) => EcSlaveCfgPdo.ConvertPdo(pdo)).ToList();
            }
            return new List<EcSlaveCfgPdo.Pdo>();
        }

        /// <summary>
        /// Any EcGateway argument maps to this gateway's EniGateway. Devices resolve through
        /// m_GatewaySlaveMap, so results reflect the last OnRebuildProcessImage and are null for
        /// devices created since.
        /// </summary>
        public override EcEni.EcEniGatewayDevice GetProcessImageDevice(EcGatewayDevice gatewayDevice)
        {
            if (gatewayDevice is EcGateway) return EniGateway;
            if (gatewayDevice is EcGatewaySlave && m_GatewaySlaveMap.ContainsKey((EcGatewaySlave)gatewayDevice)) return m_GatewaySlaveMap[(EcGatewaySlave)gatewayDevice];
            return null;
        }

        /// <summary>
        /// The result is a new list, so adding to or removing from it leaves the ENI object's PDO
        /// collection as it is. Unmapped slaves give an empty list.
        /// </summary>
        public override List<EcEni.EcEniSlavePdo.Pdo> GetProcessImagePdosOfSlave(EcGatewaySlave gatewaySlave)
        {
            var retList = new List<EcEni.EcEniSlavePdo.Pdo>();
            if (m_GatewaySlaveMap.ContainsKey(gatewaySlave))
                retList.AddRange(m_GatewaySlaveMap[gatewaySlave].ProcessImagePdos);
            return retList;
        }

        /// <summary>
        /// Builds the EL6751 part of another ENI slave from this gateway's settings and tree. It
        /// uses a local map, so m_GatewaySlaveMap is left untouched.
        /// </summary>
        public override void ConfigureEsiSlave(EcEni.EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            var gatewaySlaveMap = new Dictionary<EcGatewaySlave, EcEni.EcEniGatewaySlave>();
            var eniGateway = slave.Gateways.GetByType(EcEni.EcEniGateway.EGatewayType.EL6751) as EcEni.EcEniGatewayEl6751;
            ConfigureEniGatewaySlave(eniGateway, gatewaySlaveMap);
        }

        /// <summary>
        /// Takes only the gateway-level PDO list and init commands from the ENI slave; tree devices
        /// and the other settings are not imported. Without an EL6751 gateway in that slave,
        /// nothing changes.
        /// </summary>
        public override void ImportEniSlave(EcEni.EcEniSlave slave)
        {
            var eniGateway = slave.Gateways.GetByType(EcEni.EcEniGateway.EGatewayType.EL6751) as EcEni.EcEniGatewayEl6751;
            if (eniGateway == null)
                return;

            Settings.Pdos = eniGateway.Settings.Pdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo)).ToList();
            Settings.InitCmds = eniGateway.Settings.InitCmds.Select(initCmd => EcSlaveCfgCoe.CreateEniInitCmd(initCmd)).ToList();
        }

        public override List<EcEni.EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            // The entries reflect the ENI gateway's values, which ConfigureEniGatewaySlave
            // refreshes from Settings on each rebuild.
            return EniGateway.ReadOdEntries();
        }

        public override bool WriteOdEntries(List<OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // Reads the settings back from object-dictionary entries. Index 1, sub-indexes 0 to 2,
            // holds the Activated, Control and Fixed flags. Index 0x1000, sub-indexes 0 to 15,
            // holds the bus and queue settings, in the same order ConfigureEniGatewaySlave copies
            // them. Boolean settings become true only when the text parses to exactly 1. Text that
            // does not parse into the target type throws, and settings assigned before that point
            // keep their new values.
            Settings.Activated = (UInt32.Parse(EcEni.EcEniGateway.GetOdValue(entries, 1u, 0u, AppStrings.ResourceStrings.EC_RC_UINT)) == 1);
            Settings.Control = (UInt32.Parse(EcEni.EcEniGateway.GetOdValue(entries, 1u, 1u, AppStrings.ResourceStrings.EC_RC_UINT)) == 1);
            Settings.Fixed = (UInt32.Parse(EcEni.EcEniGateway.GetOdValue(entries, 1u, 2u, AppStrings.ResourceStrings.EC_RC_UINT)) == 1);
            Settings.CanBusParameterSet = UInt16.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 0u, AppStrings.ResourceStrings.EC_GN_EL6751_CAN_SETTINGS));
            Settings.MasterNodeAddress = Byte.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 1u, AppStrings.ResourceStrings.EC_RC_UINT8));
            Settings.Baudrate = Byte.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 2u, AppStrings.ResourceStrings.EC_FM_EL6751_EL6752_BAUDRATE));
            Settings.CobIdSync = UInt16.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 3u, AppStrings.ResourceStrings.EC_RC_UINT16));
            Settings.SyncCycleMultiplier = UInt16.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 4u, AppStrings.ResourceStrings.EC_FM_MULTIPLICATOR));
            Settings.BustimingRegisters = UInt32.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 5u, AppStrings.ResourceStrings.EC_RC_UINT));
            Settings.PdoAlignBytes = (UInt32.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 6u, AppStrings.ResourceStrings.EC_RC_UINT)) == 1);
            Settings.TxPdoDelay = Byte.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 7u, AppStrings.ResourceStrings.EC_FM_EL6751_EL6752_MS));
            Settings.CanMessageQueueSize = UInt16.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 8u, AppStrings.ResourceStrings.EC_FM_EL6751_EL6752_QUEUE_SIZE));
            Settings.InputShiftTimeInPercent = Byte.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 9u, AppStrings.ResourceStrings.EC_FM_EL6751_EL6752_INPUT_SHIFT_TIME_IN_PERCENT));
            Settings.UseAsCanInterface = (UInt32.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 10u, AppStrings.ResourceStrings.EC_RC_UINT)) == 1);
            Settings.TxQueueMessages = Byte.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 11u, AppStrings.ResourceStrings.EC_FM_EL6751_EL6752_MESSAGES));
            Settings.RxQueueMessages = Byte.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 12u, AppStrings.ResourceStrings.EC_FM_EL6751_EL6752_MESSAGES));
            Settings.CanQueue = Byte.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 13u, AppStrings.ResourceStrings.EC_RC_UINT));
            Settings.QueueMode = Byte.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 14u, AppStrings.ResourceStrings.EC_RC_UINT));
            Settings.TransactionNumber = (UInt32.Parse(EcEni.EcEniGateway.GetOdValue(entries, 0x1000u, 15u, AppStrings.ResourceStrings.EC_RC_UINT)) == 1);
            ProcessImage.MarkDirty();
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        public override GatewayFilterData ReadFilterData()
        {
            // Callers get a separate copy of the ENI gateway's filter data, so editing the
            // returned structure changes nothing until the WriteFilterData calls act on it.
            return CloneFilterData(EniGateway.ReadFilterData());
        }

        /// <summary>
        /// First step of a two-step write: the chosen sub-entry is stored in filterData.Data and
        /// given the new value. The second WriteFilterData overload then acts on that stored
        /// sub-entry.
        /// </summary>
        public override bool WriteFilterData(GatewayFilterData filterData, OdSubEntry subEntry, string value)
        {
            // reject any other value besides 'null' - it only indicates that this method was called before
            if (filterData.Data != null) return false;
            filterData.Data = subEntry;
            subEntry.Value = value;
            return true;
        }

        /// <summary>
        /// Second step: dispatches on the name of the sub-entry stored by the first step. The
        /// creating branches (slave node address, filter acceptance code, PDO and receive-PDO COB
        /// ID, SDO index, variable data type) each add one device. The remaining branches rename,
        /// remove, append a copy, set a variable's data type, or hand the value to the owning
        /// device. A stored object that is not an OdSubEntry gives false, and a name matching no
        /// branch without a parent entry also gives false.
        /// </summary>
        public override bool WriteFilterData(GatewayFilterData filterData, bool skipUpdateDependencies = false)
        {
            // check whether devices should be added/updated
            if (filterData.Data == null) return true;

            // Test, whether the inserted data is correct -> get OdSubEntry
            OdSubEntry odSubEntry = filterData.Data as OdSubEntry;
            if (odSubEntry == null) return false;

            // add/update a device
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_SLAVE_NODE_ADDRESS))
            {
                // The entered value is the node address. It becomes the NodeId, the name number
                // and the tree index under the gateway at once, so address 5 yields a slave
                // numbered 5 at index 5. With skipUpdateDependencies set, the slave is in the tree
                // but not marked dirty.
                uint slaveNodeAdress = uint.Parse(odSubEntry.Value);

                // create slave, set its node address and append it
                var slave = new EcGatewayEl6751Slave(this);
                slave.Name = string.Format(AppStrings.ResourceStrings.EC_GN_EL6751_SLAVE, slaveNodeAdress);
                slave.Settings.NodeId = (ushort)slaveNodeAdress;
                slave.LoadCatalogData();
                AddSlave(slave);
                AddDefaultNodes(slave);

                // add to tree
                Tree.Add(this, slave, slaveNodeAdress);

                // Don't update dependencies, when skip is true.
                if (skipUpdateDependencies) return true;
                ProcessImage.MarkSlaveDirty(slave);

                // update gateway dependencies
                UpdateGatewayDependencies(false);

                return true;
            }
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_FILTER_ACCEPTANCE_CODE))
            {
                // The value serves only as the slot, used for the filter's name number and its
                // tree index under the gateway.
                uint filterSlot = uint.Parse(odSubEntry.Value);

                // create filter, insert complete filter data and append it
                var filter = new EcGatewayEl6751Filter(this);
                filter.Name = string.Format(AppStrings.ResourceStrings.EC_GN_EL6751_FILTER_INSTANCE, filterSlot);
                filter.LoadCatalogData();
                AddFilter(filter);

                // add to tree
                Tree.Add(this, filter, filterSlot);

                // Don't update dependencies, when skip is true.
                if (skipUpdateDependencies) return true;
                ProcessImage.MarkSlaveDirty(filter);

                // update gateway dependencies
                UpdateGatewayDependencies(false);

                return true;
            }
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_PDO_COB_ID))
            {
                // The sub-entry's parent entry carries the ENI object being edited, which is
                // mapped back to a slave through m_GatewaySlaveMap; only slaves present at the
                // last rebuild are found. The PDO goes under the slave's node at index 1, numbered
                // one past the highest index there. Its COB ID is generated from NodeId and that
                // number, and its name from the pattern, the number and the names already under
                // the node.
                EcGatewayEl6751Slave gatewaySlave = GetEcGatewaySlaveFromOdEntry(odSubEntry.Parent.Data as EcEni.EcEniGatewayDevice) as EcGatewayEl6751Slave;
                if (gatewaySlave == null) return false;

                // get corresponding node
                EcTree.IEntry nodeEntry = Tree.Entries.FirstOrDefault((entry) => (entry.Dst == gatewaySlave && entry.TypeDataAsUint == 1));
                if (nodeEntry == null) return false;
                EcGatewayEl6751Node node = nodeEntry.Src as EcGatewayEl6751Node;
                if (node == null) return false;

                // create pdo, insert complete filter data and append it
                List<EcTree.IEntry> pdoEntries = Tree.Entries.Where((entry) => (entry.Dst == nodeEntry.Src)).ToList();
                // This query is evaluated lazily when GenerateDeviceName enumerates it, which
                // happens before the new PDO enters the tree.
                IEnumerable<String> oldPdos = Tree.Entries.Where((entry) => (entry.Dst == nodeEntry.Src)).Select((entry) => ((EcGatewayEl6751Pdo)entry.Src).Name);
                uint pdoNumber = (uint)((pdoEntries.Count > 0) ? pdoEntries.Max(entry => entry.TypeDataAsUint) + 1 : 1);
                var pdo = new EcGatewayEl6751Pdo(this);
                pdo.Settings.CobId = EcEni.EcEniGatewayEl6751Pdo.GenCobId(gatewaySlave.Settings.NodeId, pdoNumber, false);
                pdo.Name = EcEni.EcEniGateway.GenerateDeviceName(AppStrings.ResourceStrings.EC_GN_EL6751_PDO, (int)pdoNumber, oldPdos);
                pdo.LoadCatalogData();
                AddPdo(pdo);

                // add to tree
                Tree.Add(node, pdo, pdoNumber);

                // Don't update dependencies, when skip is true.
                if (skipUpdateDependencies) return true;
                ProcessImage.MarkSlaveDirty(pdo);

                // update gateway dependencies
                UpdateGatewayDependencies(false);

                return true;
            }
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_PDO_RESPONSE_COB_ID))
            {
                // Receive-PDO counterpart of the branch above: node index 2 instead of 1, GenCobId
                // called with true, and the receive-PDO name pattern.
                EcGatewayEl6751Slave gatewaySlave = GetEcGatewaySlaveFromOdEntry(odSubEntry.Parent.Data as EcEni.EcEniGatewayDevice) as EcGatewayEl6751Slave;
                if (gatewaySlave == null) return false;

                // get corresponding node
                EcTree.IEntry nodeEntry = Tree.Entries.FirstOrDefault((entry) => (entry.Dst == gatewaySlave && entry.TypeDataAsUint == 2));
                if (nodeEntry == null) return false;
                EcGatewayEl6751Node node = nodeEntry.Src as EcGatewayEl6751Node;
                if (node == null) return false;

                // create pdo, insert complete filter data and append it
                List<EcTree.IEntry> pdoEntries = Tree.Entries.Where((entry) => (entry.Dst == nodeEntry.Src)).ToList();
                IEnumerable<String> oldPdos = Tree.Entries.Where((entry) => (entry.Dst == nodeEntry.Src)).Select((entry) => ((EcGatewayEl6751Pdo)entry.Src).Name);
                uint pdoNumber = (uint)((pdoEntries.Count > 0) ? pdoEntries.Max(entry => entry.TypeDataAsUint) + 1 : 1);
                var pdo = new EcGatewayEl6751Pdo(this);
                pdo.Settings.CobId = EcEni.EcEniGatewayEl6751Pdo.GenCobId(gatewaySlave.Settings.NodeId, pdoNumber, true);
                pdo.Name = EcEni.EcEniGateway.GenerateDeviceName(AppStrings.ResourceStrings.EC_GN_EL6751_RECEIVE_PDO, (int)pdoNumber, oldPdos);
                pdo.LoadCatalogData();
                AddPdo(pdo);

                // add to tree
                Tree.Add(node, pdo, pdoNumber);

                // Don't update dependencies, when skip is true.
                if (skipUpdateDependencies) return true;
                ProcessImage.MarkSlaveDirty(pdo);

                // update gateway dependencies
                UpdateGatewayDependencies(false);

                return true;
            }
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_SDO_INDEX))
            {
                // SDO branch: same slave lookup, but the SDO goes under node index 3 and gets only
                // a generated name; its index, sub-index, length and value are not set here.
                EcGatewayEl6751Slave gatewaySlave = GetEcGatewaySlaveFromOdEntry(odSubEntry.Parent.Data as EcEni.EcEniGatewayDevice) as EcGatewayEl6751Slave;
                if (gatewaySlave == null) return false;

                // get corresponding node
                EcTree.IEntry nodeEntry = Tree.Entries.FirstOrDefault((entry) => (entry.Dst == gatewaySlave && entry.TypeDataAsUint == 3));
                if (nodeEntry == null) return false;
                EcGatewayEl6751Node node = nodeEntry.Src as EcGatewayEl6751Node;
                if (node == null) return false;

                // create sdo, insert complete filter data and append it
                List<EcTree.IEntry> sdoEntries = Tree.Entries.Where((entry) => (entry.Dst == nodeEntry.Src)).ToList();
                IEnumerable<String> oldSdos = Tree.Entries.Where((entry) => (entry.Dst == nodeEntry.Src)).Select((entry) => ((EcGatewayEl6751Sdo)entry.Src).Name);
                uint sdoNumber = (uint)((sdoEntries.Count > 0) ? sdoEntries.Max(entry => entry.TypeDataAsUint) + 1 : 1);
                var sdo = new EcGatewayEl6751Sdo(this);
                sdo.Name = EcEni.EcEniGateway.GenerateDeviceName( AppStrings.ResourceStrings.EC_GN_EL6751_SDO, (int)sdoNumber, oldSdos);
                sdo.LoadCatalogData();
                AddSdo(sdo);

                // add to tree
                Tree.Add(node, sdo, sdoNumber);

                // Don't update dependencies, when skip is true.
                if (skipUpdateDependencies) return true;
                ProcessImage.MarkSlaveDirty(sdo);

                // update gateway dependencies
                UpdateGatewayDependencies(false);

                return true;
            }
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_VARIABLE_DATA_TYPE))
            {
                // Variable branch: the edited object must map back to a PDO, and the new variable
                // is appended under it, numbered one past the highest index already there.
                EcGatewayEl6751Pdo pdo = GetEcGatewaySlaveFromOdEntry(odSubEntry.Parent.Data as EcEni.EcEniGatewayDevice) as EcGatewayEl6751Pdo;
                if (pdo == null) return false;

                // create variable, insert complete filter data and append it
                List<EcTree.IEntry> variableEntries = Tree.Entries.Where((entry) => (entry.Dst == pdo)).ToList();
                IEnumerable<String> oldVariables = Tree.Entries.Where((entry) => (entry.Dst == pdo)).Select((entry) => ((EcGatewayEl6751Variable)entry.Src).Name);
                uint variableNumber = (uint)((variableEntries.Count > 0) ? variableEntries.Max(entry => entry.TypeDataAsUint) + 1 : 1);
                var variable = new EcGatewayEl6751Variable(this);
                variable.Name = EcEni.EcEniGateway.GenerateDeviceName(AppStrings.ResourceStrings.EC_GN_EL6751_VARIABLE, (int)variableNumber, oldVariables);
                variable.LoadCatalogData();
                AddVariable(variable);

                // add to tree
                Tree.Add(pdo, variable, variableNumber);

                // Don't update dependencies, when skip is true.
                if (skipUpdateDependencies) return true;
                ProcessImage.MarkSlaveDirty(variable);

                // update gateway dependencies
                UpdateGatewayDependencies(false);

                return true;

            }
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.EC_GN_SUB_ENTRY_NAME))
            {
                // Renaming works for any device found in m_GatewaySlaveMap and runs the dependency
                // update unconditionally.
                EcGatewaySlave gatewaySlave = GetEcGatewaySlaveFromOdEntry(odSubEntry.Parent.Data as EcEni.EcEniGatewayDevice) as EcGatewaySlave;
                if (gatewaySlave == null) return false;
                gatewaySlave.Name = odSubEntry.Value;
                ProcessImage.MarkSlaveDirty(gatewaySlave);

                // update gateway dependencies
                UpdateGatewayDependencies(false);

                return true;
            }
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.EC_CTX_REMOVE))
            {
                // Removal goes through CanRemove first, so nodes, and anything on an inactive
                // gateway, are refused with false.
                EcGatewayDevice device = GetEcGatewaySlaveFromOdEntry(odSubEntry.Parent.Data as EcEni.EcEniGatewayDevice);
                if (device == null) return false;
                if (!CanRemove(device)) return false;
                return Remove(device, skipUpdateDependencies);
            }
            if (odSubEntry.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_APPEND))
            {
                // Appends a copy of the edited device after the last slave in sorted order. With
                // no slave present, the parent stays the gateway itself, and Copy returns false
                // unless the gateway has a tree entry as source. A device that is not a slave is
                // refused by Copy as well.
                EcGatewayDevice device = GetEcGatewaySlaveFromOdEntry(odSubEntry.Parent.Data as EcEni.EcEniGatewayDevice);
                if (device == null) return false;
                EcTreeDevice parent = this;
                List<EcTree.IEntry> entries = Tree.SortedEntries.Where((EcTree.IEntry entry) => entry.Src is EcGatewayEl6751Slave).ToList();
                if (entries.Count > 0)
                {
                    parent = entries[entries.Count - 1].Src;
                }
                if (!CanCopy(device, parent)) return false;
                return Copy(device, parent, skipUpdateDependencies);
            }
            // Fallback for any other sub-entry name. When the edited object maps back to a
            // variable, the value is parsed as its new data type. Otherwise the owning device
            // rereads its own OD entries, applies this one sub-entry and writes all of them back,
            // so its other values stay as they were.
            if (odSubEntry.Parent != null)
            {
                EcGatewayEl6751Variable variable = GetEcGatewaySlaveFromOdEntry(odSubEntry.Parent.Data as EcEni.EcEniGatewayEl6751Variable) as EcGatewayEl6751Variable;
                if (variable != null)
                {
                    variable.DataType = UInt32.Parse(odSubEntry.Value);
                    ProcessImage.MarkSlaveDirty(variable);
                    // update gateway dependencies
                    UpdateGatewayDependencies(false);
                    return true;
                }

                EcGatewayDevice gatewayDevice = GetEcGatewaySlaveFromOdEntry(odSubEntry.Parent.Data as EcEni.EcEniGatewayDevice);
                if (gatewayDevice != null)
                {
                    var entries = gatewayDevice.ReadOdEntries();
                    if (!gatewayDevice.WriteOdSubEntry(entries, odSubEntry, odSubEntry.Value))
                        return false;
                    return gatewayDevice.WriteOdEntries(entries, skipUpdateDependencies);
                }
            }
            return false;
        }

        public override OdAction[] GetOdActions()
        {
            return EniGateway.GetOdActions();
        }

        /// <summary>
        /// Only the CANopen scan action is handled; every other action returns false. Variables are
        /// read during the scan only when args contains the variables resource string.
        /// </summary>
        public override bool RunOdAction(OdAction action, string[] args = null, bool skipUpdateDependencies = false)
        {
            if (action.Name == EcEni.EcEniGatewayDevice.EGatewayAction.CanopenScanGateway)
            {
                bool flashVariables = (args != null && args.Contains(AppStrings.ResourceStrings.EC_GN_EL6751_VARIABLES));
                return ScanGateway(flashVariables, skipUpdateDependencies);
            }
            return false;
        }

        /// <summary>
        /// The Add* helpers only register a device in Children; callers place it in Tree and mark
        /// it dirty themselves.
        /// </summary>
        public void AddSlave(EcGatewayEl6751Slave slave)
        {
            Children.Add(slave);
        }

        public void AddPdo(EcGatewayEl6751Pdo pdo)
        {
            Children.Add(pdo);
        }

        public void AddSdo(EcGatewayEl6751Sdo sdo)
        {
            Children.Add(sdo);
        }

        public void AddVariable(EcGatewayEl6751Variable variable)
        {
            Children.Add(variable);
        }

        public void AddFilter(EcGatewayEl6751Filter filter)
        {
            Children.Add(filter);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Creates a slave from the catalog device whose numeric Id equals moduleIdent and places
        /// it under the gateway at slotNr. Unlike Append, it adds no default nodes and does not set
        /// NodeId. When no catalog Id matches, CatalogDevice stays null.
        /// </summary>
        public EcGatewayEl6751Slave AppendSlave(uint slotNr, uint moduleIdent, String name, bool skipUpdateDependencies = false)
        {
            EcEni.EcEniGateway.CatalogDevice catalogDevice = EniGateway.GetCatalogDevices().FirstOrDefault(itemCatalogDevice => UInt32.Parse(itemCatalogDevice.Id) == moduleIdent);
            var slave = new EcGatewayEl6751Slave(this);
            slave.Name = name;
            slave.CatalogDevice = catalogDevice;
            slave.LoadCatalogData();
            AddSlave(slave);

            Tree.Add(this, slave, slotNr);
            ProcessImage.MarkSlaveDirty(slave);

            UpdateGatewayDependencies(false);
            return slave;
        }

        public bool UpdateSettings(bool skipUpdateDependencies = false)
        {
            // Marks the whole process image dirty after Settings were changed in place;
            // ScanGateway uses this after switching Activated on.
            ProcessImage.MarkDirty();
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Mirrors this gateway into eniGw. Settings are copied one by one and pushed with
        /// eniGw.UpdateSettings before any child is built. Then map, eniGw.Children and eniGw.Tree
        /// are cleared, so nothing from an earlier rebuild survives. The tree is rebuilt in passes
        /// over the sorted entries, parents before children, because each pass finds the ENI parent
        /// through map entries written by an earlier pass. Reordering the passes would leave
        /// children without a mapped parent, and they would be skipped.
        /// </summary>
        private void ConfigureEniGatewaySlave(EcEni.EcEniGatewayEl6751 eniGw, Dictionary<EcGatewaySlave, EcEni.EcEniGatewaySlave> map)
        {
            // Configure EniGateway
            eniGw.Settings.Activated = Settings.Activated;
            eniGw.Settings.Control = Settings.Control;
            eniGw.Settings.Fixed = Settings.Fixed;
            eniGw.Settings.CanBusParameterSet = Settings.CanBusParameterSet;
            eniGw.Settings.MasterNodeAddress = Settings.MasterNodeAddress;
            eniGw.Settings.Baudrate = Settings.Baudrate;
            eniGw.Settings.CobIdSync = Settings.CobIdSync;
            eniGw.Settings.SyncCycleMultiplier = Settings.SyncCycleMultiplier;
            eniGw.Settings.BustimingRegisters = Settings.BustimingRegisters;
            eniGw.Settings.PdoAlignBytes = Settings.PdoAlignBytes;
            eniGw.Settings.TxPdoDelay = Settings.TxPdoDelay;
            eniGw.Settings.CanMessageQueueSize = Settings.CanMessageQueueSize;
            eniGw.Settings.InputShiftTimeInPercent = Settings.InputShiftTimeInPercent;
            eniGw.Settings.UseAsCanInterface = Settings.UseAsCanInterface;
            eniGw.Settings.TxQueueMessages = Settings.TxQueueMessages;
            eniGw.Settings.RxQueueMessages = Settings.RxQueueMessages;
            eniGw.Settings.CanQueue = Settings.CanQueue;
            eniGw.Settings.QueueMode = Settings.QueueMode;
            eniGw.Settings.TransactionNumber = Settings.TransactionNumber;
            // The gateway-level PDO list is converted with the extra flag set to true, while
            // ImportEniSlave converts in the opposite direction.
            eniGw.Settings.Pdos = Settings.Pdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo, true)).ToList();
            eniGw.Settings.InitCmds = Settings.InitCmds.Select(initCmd => EcSlaveCfgCoe.CreateEniInitCmd(initCmd)).ToList();
            eniGw.UpdateSettings(false);

            // Configure EniGatewaySlaves
            map.Clear();
            eniGw.Children.Clear();
            eniGw.Tree.Clear();
            ReadOnlyCollection<EcTree.IEntry> sortedEntries = Tree.SortedEntries;

            // In CAN-interface mode only filters are mirrored, each under the ENI gateway at its
            // own index; slaves, nodes, PDOs, variables and SDOs are not mirrored. A filter entry
            // with index 0 ends the pass, so filters after it in sorted order are not mirrored.
            if (Settings.UseAsCanInterface)
            {
                // create all filter devices
                foreach (EcTree.IEntry entry in sortedEntries)
                {
                    EcGatewayEl6751Filter device = entry.Src as EcGatewayEl6751Filter;
                    if (device != null)
                    {
                        uint index = entry.TypeDataAsUint;
                        if (index == 0) break;
                        var el6751Slave = new EcEni.EcEniGatewayEl6751Filter(eniGw);
                        el6751Slave.Name = device.Name;
                        el6751Slave.CatalogDevice = device.CatalogDevice;
                        el6751Slave.Settings.AcceptanceStart = device.Settings.AcceptanceStart;
                        el6751Slave.Settings.AcceptanceEnd = device.Settings.AcceptanceEnd;
                        eniGw.Children.Add(el6751Slave);
                        eniGw.Tree.Add(eniGw, el6751Slave, index);
                        eniGw.UpdateGatewaySlaveDependencies(el6751Slave, true);
                        map.Add(device, el6751Slave);
                    }
                }
            }
            else
            {
                // create all slave devices (first slaves, then pdos, variables and sdos)
                foreach (EcTree.IEntry entry in sortedEntries)
                {
                    // Slave pass: each slave gets an ENI twin at its index. Its three default
                    // nodes are recreated from the catalog at indexes 1, 2 and 3 and mapped to the
                    // tree nodes found at those indexes. The ENI nodes take their name and catalog
                    // device from the catalog rather than from the tree node.
                    EcGatewayEl6751Slave device = entry.Src as EcGatewayEl6751Slave;
                    if (device != null)
                    {
                        uint index = entry.TypeDataAsUint;
                        if (index == 0) break;
                        var el6751Slave = new EcEni.EcEniGatewayEl6751Slave(eniGw);
                        el6751Slave.Name = device.Name;
                        el6751Slave.CatalogDevice = device.CatalogDevice;
                        el6751Slave.Settings.NodeId = device.Settings.NodeId;
                        el6751Slave.Settings.GuardTime = device.Settings.GuardTime;
                        el6751Slave.Settings.LifeTimeFactor = device.Settings.LifeTimeFactor;
                        el6751Slave.Settings.UseHeartbeat = device.Settings.UseHeartbeat;
                        el6751Slave.Settings.SdoTimeout = device.Settings.SdoTimeout;
                        el6751Slave.Settings.BootTimeout = device.Settings.BootTimeout;
                        eniGw.AddSlave(el6751Slave);
                        eniGw.Tree.Add(eniGw, el6751Slave, index);

                        // lock standard node (at first) so that pdos and sdos could be added afterwards
                        EcEni.EcEniGateway.CatalogDevice element = EniGateway.GetCatalogDevices().FirstOrDefault((itemCatalogDevice) => itemCatalogDevice.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_NODE));
                        // If the catalog has this node type but the slave has no node at the
                        // matching index, continue skips the rest of this slave. The slave is then
                        // never added to map, so GetProcessImageDevice and
                        // GetProcessImagePdosOfSlave find nothing for it. Nodes mapped before the
                        // skip still receive their PDOs or SDOs in later passes.
                        if (element != null)
                        {
                            EcTree.IEntry nodeEntry = Tree.Entries.FirstOrDefault((EcTree.IEntry itEntry) => (itEntry.Dst == device && itEntry.TypeDataAsUint == 1));
                            if (nodeEntry == null || !(nodeEntry.Src is EcGatewayEl6751Node)) continue;
                            var node = new EcEni.EcEniGatewayEl6751Node(eniGw);
                            node.Name = element.Name;
                            node.CatalogDevice = element;
                            eniGw.Children.Add(node);
                            eniGw.Tree.Add(el6751Slave, node, 1);
                            map.Add(nodeEntry.Src as EcGatewayEl6751Node, node);
                        }

                        // lock standard node (at second) so that pdos and sdos could be added afterwards
                        element = EniGateway.GetCatalogDevices().FirstOrDefault((itemCatalogDevice) => itemCatalogDevice.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_CONFIGURATION));
                        if (element != null)
                        {
                            EcTree.IEntry nodeEntry = Tree.Entries.FirstOrDefault((EcTree.IEntry itEntry) => (itEntry.Dst == device && itEntry.TypeDataAsUint == 2));
                            if (nodeEntry == null || !(nodeEntry.Src is EcGatewayEl6751Node)) continue;
                            var node = new EcEni.EcEniGatewayEl6751Node(eniGw);
                            node.Name = element.Name;
                            node.CatalogDevice = element;
                            eniGw.Children.Add(node);
                            eniGw.Tree.Add(el6751Slave, node, 2);
                            map.Add(nodeEntry.Src as EcGatewayEl6751Node, node);
                        }

                        // lock standard node (at third) so that pdos and sdos could be added afterwards
                        element = EniGateway.GetCatalogDevices().FirstOrDefault((itemCatalogDevice) => itemCatalogDevice.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_PROCESS_DATA));
                        if (element != null)
                        {
                            EcTree.IEntry nodeEntry = Tree.Entries.FirstOrDefault((EcTree.IEntry itEntry) => (itEntry.Dst == device && itEntry.TypeDataAsUint == 3));
                            if (nodeEntry == null || !(nodeEntry.Src is EcGatewayEl6751Node)) continue;
                            var node = new EcEni.EcEniGatewayEl6751Node(eniGw);
                            node.Name = element.Name;
                            node.CatalogDevice = element;
                            eniGw.Children.Add(node);
                            eniGw.Tree.Add(el6751Slave, node, 3);
                            map.Add(nodeEntry.Src as EcGatewayEl6751Node, node);
                        }

                        // The slave's dependencies are updated only after its nodes exist, and the
                        // slave itself is mapped last.
                        eniGw.UpdateGatewaySlaveDependencies(el6751Slave, true);
                        map.Add(device, el6751Slave);
                    }
                }
                // create all pdo related devices
                foreach (EcTree.IEntry entry in sortedEntries)
                {
                    // PDO pass: only PDOs whose parent node is in map are mirrored, keeping their
                    // tree index. The ENI PDO copies the COB ID, TransType, inhibit and event
                    // times and the UseOwnCobId flag. As in the other passes, a zero index ends
                    // the pass.
                    EcGatewayEl6751Pdo device = entry.Src as EcGatewayEl6751Pdo;
                    if (device != null)
                    {
                        uint index = entry.TypeDataAsUint;
                        if (index == 0) break;
                        EcGatewayEl6751Node node = entry.Dst as EcGatewayEl6751Node;
                        if (node != null && map.ContainsKey(node))
                        {
                            var eniNode = map[node] as EcEni.EcEniGatewayEl6751Node;
                            var el6751Pdo = new EcEni.EcEniGatewayEl6751Pdo(eniGw);
                            el6751Pdo.Name = device.Name;
                            el6751Pdo.CatalogDevice = device.CatalogDevice;
                            el6751Pdo.Settings.CobId = device.Settings.CobId;
                            el6751Pdo.Settings.TransType = device.Settings.TransType;
                            el6751Pdo.Settings.InhibitTime = device.Settings.InhibitTime;
                            el6751Pdo.Settings.EventTime = device.Settings.EventTime;
                            el6751Pdo.Settings.UseOwnCobId = device.Settings.UseOwnCobId;
                            eniGw.Children.Add(el6751Pdo);
                            eniGw.Tree.Add(eniNode, el6751Pdo, index);
                            eniGw.UpdateGatewaySlaveDependencies(el6751Pdo, true);
                            map.Add(device, el6751Pdo);
                        }
                    }
                }

                // create all variable devices
                foreach (EcTree.IEntry entry in sortedEntries)
                {
                    // Variable pass: it must follow the PDO pass because it looks parents up in
                    // map, and variables whose PDO was not mirrored are skipped.
                    EcGatewayEl6751Variable device = entry.Src as EcGatewayEl6751Variable;
                    if (device != null)
                    {
                        uint index = entry.TypeDataAsUint;
                        if (index == 0) break;
                        EcGatewayEl6751Pdo parent = entry.Dst as EcGatewayEl6751Pdo;
                        if (parent != null && map.ContainsKey(parent))
                        {
                            var pdo = map[parent] as EcEni.EcEniGatewayEl6751Pdo;
                            var variable = new EcEni.EcEniGatewayEl6751Variable(eniGw);
                            variable.Name = device.Name;
                            variable.DataType = device.DataType;
                            variable.CatalogDevice = device.CatalogDevice;
                            eniGw.Children.Add(variable);
                            eniGw.Tree.Add(pdo, variable, index);
                            eniGw.UpdateGatewaySlaveDependencies(variable, true);
                            map.Add(device, variable);
                        }
                    }
                }
                //  create all sdo related devices
                foreach (EcTree.IEntry entry in sortedEntries)
                {
                    // SDO pass: SDOs are attached under mapped nodes, copying index, sub-index,
                    // length and value.
                    EcGatewayEl6751Sdo device = entry.Src as EcGatewayEl6751Sdo;
                    if (device != null)
                    {
                        uint index = entry.TypeDataAsUint;
                        if (index == 0) break;
                        EcGatewayEl6751Node node = entry.Dst as EcGatewayEl6751Node;
                        if (node != null && map.ContainsKey(node))
                        {
                            var eniNode = map[node] as EcEni.EcEniGatewayEl6751Node;
                            var el6751Sdo = new EcEni.EcEniGatewayEl6751Sdo(eniGw);
                            el6751Sdo.Name = device.Name;
                            el6751Sdo.CatalogDevice = device.CatalogDevice;
                            el6751Sdo.Settings.Index = device.Settings.Index;
                            el6751Sdo.Settings.SubIndex = device.Settings.SubIndex;
                            el6751Sdo.Settings.Length = device.Settings.Length;
                            el6751Sdo.Settings.Value = device.Settings.Value;
                            eniGw.Children.Add(el6751Sdo);
                            eniGw.Tree.Add(eniNode, el6751Sdo, index);
                            eniGw.UpdateGatewaySlaveDependencies(el6751Sdo, true);
                            map.Add(device, el6751Sdo);
                        }
                    }
                }
            }
            // One gateway-wide dependency update runs after every pass and after the per-device
            // updates above.
            eniGw.UpdateGatewayDependencies(false);
        }

        /// <summary>
        /// Scans the bus and replaces the configuration. Discovery returns the node ids, then two
        /// reads fetch the save and the restore data for them; any null result returns false before
        /// anything changes. Only then is the gateway activated if needed and every child cleared.
        /// One slave is created per discovered id, and PDOs with variables are built first from the
        /// save data under node 1, then from the restore data under node 2.
        /// </summary>
        private bool ScanGateway(bool flashVariables, bool skipUpdateDependencies)
        {
            List<int> lookupCanIdList = ScanDiscover(flashVariables);
            if (lookupCanIdList == null)
                return false;

            var sdoValuesSaveDict = ScanRead(lookupCanIdList, false);
            var sdoValuesRestoreDict = ScanRead(lookupCanIdList, true);
            if (sdoValuesSaveDict == null || sdoValuesRestoreDict == null)
                return false;

            if (Settings.Activated == false)
            {
                Settings.Activated = true;
                UpdateSettings(false);
            }
            ClearChildren(false);
            ScanCreateSlaves(lookupCanIdList);
            ScanCreatePdosVariables(sdoValuesSaveDict, false);
            ScanCreatePdosVariables(sdoValuesRestoreDict, true);
            ProcessImage.MarkDirty();

            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Builds PDOs and variables from the raw bytes read per node id. Byte 0 holds the PDO
        /// count, and each PDO takes 12 bytes starting at offset 2. Within those 12: COB ID at +0
        /// (4 bytes), TransType at +4, variable count at +5, inhibit time at +6 and event time at
        /// +8 (2 bytes each). For the second PDO (idx 1) that puts the COB ID in bytes 14 to 17 and
        /// the variable count in byte 19. Null data and ids with no slave of that NodeId are
        /// skipped.
        /// </summary>
        private void ScanCreatePdosVariables(Dictionary<int, byte[]> decSdoValuesDict, bool isRestoreOnDemandDecSdoValues)
        {
            string baseName = isRestoreOnDemandDecSdoValues ? AppStrings.ResourceStrings.EC_GN_EL6751_RESTOOR_ON_DEMAND_RECEIVE_PDO : AppStrings.ResourceStrings.EC_GN_EL6751_SAVE_ON_DEMAND_PDO;
            // descriptorOffset selects the default node: 1 for save data, 2 for restore data.
            int descriptorOffset = isRestoreOnDemandDecSdoValues ? 2 : 1;
            foreach (var decSdoValues in decSdoValuesDict)
            {
                if (decSdoValues.Value != null)
                {
                    foreach (var treeEntry in Tree.SortedEntries)
                    {
                        EcGatewayEl6751Slave gatewaySlave = treeEntry.Src as EcGatewayEl6751Slave;
                        if (gatewaySlave != null && gatewaySlave.Settings.NodeId == decSdoValues.Key)
                        {
                            // get corresponding node
                            EcTree.IEntry nodeEntry = Tree.Entries.FirstOrDefault((entry) => (entry.Dst == gatewaySlave && entry.TypeDataAsUint == descriptorOffset));
                            if (nodeEntry != null)
                            {
                                EcGatewayEl6751Node node = nodeEntry.Src as EcGatewayEl6751Node;
                                if (node != null)
                                {
                                    // Existing children are counted rather than their highest
                                    // index taken: with two PDOs already under the node, the batch
                                    // starts at index 3.
                                    List<EcTree.IEntry> pdoEntries = Tree.Entries.Where((entry) => (entry.Dst == nodeEntry.Src)).ToList();
                                    // The first slot is computed once before the loop; each PDO of
                                    // one batch takes the next slot after it.
                                    uint targetIndex = (uint)(pdoEntries.Count + 1);

                                    // build all pdos
                                    var flashPdos = new Dictionary<int, EcGatewayEl6751Pdo>();
                                    var numOfVariables = new Dictionary<int, int>();
                                    // A PDO count of zero creates nothing for this slave, though
                                    // the dependency update below still runs.
                                    byte numOfPdos = decSdoValues.Value[0];
                                    for (int pdoV = 0; pdoV < numOfPdos; pdoV++)
                                    {
                                        int idx = pdoV;
                                        uint num = (uint)(pdoV + 1);
                                        var pdo = new EcGatewayEl6751Pdo(this);
                                        pdo.Settings.CobId = BitConverter.ToUInt32(decSdoValues.Value, 2 + 12 * idx);
                                        pdo.Settings.TransType = decSdoValues.Value[6 + 12 * idx];
                                        pdo.Settings.InhibitTime = BitConverter.ToUInt16(decSdoValues.Value, 8 + 12 * idx);
                                        pdo.Settings.EventTime = BitConverter.ToUInt16(decSdoValues.Value, 10 + 12 * idx);
                                        // Names combine the save or restore base name with the
                                        // PDO's position in this batch, so numbering starts again
                                        // at 1 for each slave and batch.
                                        pdo.Name = String.Format(AppStrings.ResourceStrings.EC_FM_EL6751_EL6752_POD_NUMB, baseName, num);
                                        pdo.LoadCatalogData();
                                        AddPdo(pdo);

                                        // add to tree
                                        Tree.Add(node, pdo, targetIndex + (uint)pdoV);

                                        ProcessImage.MarkSlaveDirty(pdo);

                                        // The variable count is kept per PDO position for the
                                        // second loop, which runs only once every PDO of the batch
                                        // is in the tree.
                                        byte nmv = decSdoValues.Value[7 + 12 * idx];
                                        numOfVariables.Add(idx, nmv);
                                        flashPdos.Add(idx, pdo);
                                    }

                                    // build all variable belonging to the according pdo
                                    for (int pdoV = 0; pdoV < numOfPdos; pdoV++)
                                    {
                                        EcGatewayEl6751Pdo pdo = flashPdos[pdoV];
                                        int nmv = numOfVariables[pdoV];
                                        for (int u = 0; u < nmv; u++)
                                        {
                                            uint num = (uint)(u + 1);
                                            var variable = new EcGatewayEl6751Variable(this);
                                            // Variables get only a number counted from 1 under
                                            // their PDO, plus catalog data; no data type is taken
                                            // from the scan bytes.
                                            variable.Name = String.Format(AppStrings.ResourceStrings.EC_GN_EL6751_VARIABLE, num);
                                            variable.LoadCatalogData();
                                            AddVariable(variable);

                                            // add to tree
                                            Tree.Add(pdo, variable, num);

                                            ProcessImage.MarkSlaveDirty(variable);
                                        }
                                    }

                                    // update gateway dependencies
                                    UpdateGatewayDependencies(false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one slave per scanned node id, in list order, at consecutive tree indexes
        /// starting after the highest existing slave index (1 when none remain after
        /// ClearChildren). The name uses the tree index while NodeId takes the scanned id: ids [5,
        /// 9] on an empty gateway give slaves numbered 1 and 2 with NodeIds 5 and 9.
        /// ScanCreatePdosVariables later finds these slaves by NodeId.
        /// </summary>
        private void ScanCreateSlaves(List<int> canopenNodeIds)
        {
            uint targetIndex = 1;
            // create slot number
            List<EcTree.IEntry> slaveEntries = Tree.Entries.Where((EcTree.IEntry entry) => (entry.Src is EcGatewayEl6751Slave)).ToList();
            if (slaveEntries.Count > 0)
                targetIndex = slaveEntries.Max(entry => entry.TypeDataAsUint) + 1;

            foreach (var canopenNodeId in canopenNodeIds)
            {
                var slave = new EcGatewayEl6751Slave(this);
                slave.Name = string.Format(AppStrings.ResourceStrings.EC_GN_EL6751_SLAVE, targetIndex);
                slave.Settings.NodeId = (ushort)canopenNodeId;
                slave.LoadCatalogData();
                AddSlave(slave);
                Tree.Add(this, slave, targetIndex);
                AddDefaultNodes(slave);
                ProcessImage.MarkSlaveDirty(slave);
                targetIndex++;
            }
        }

        /// <summary>
        /// Discover slaves and if flag is on find complete variables configuration of the slave.
        /// </summary>
        /// <param name="flagVariables">Discover only slaves or also read configuration of variables?</param>
        /// <returns>The slaves which have been found.</returns>
        private List<int> ScanDiscover(bool flagVariables)
        {
            // The gateway slave must be at least in PreOp for the read, and a lower state is
            // raised first. A failed state change raises a debug notification carrying the
            // master's error text and code and returns null, which ScanGateway treats as failure.
            EcDevice device = Slave.Device;
            EtherCatMaster.Master master = device.GetMasterUnit();

            if (master.GetState(device.GetSlaveId(Slave)) < EcEtherCatState.EPreop && !master.ChangeState(device.GetSlaveId(Slave), EcEtherCatState.EPreop))
            {
                device.AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, string.Format(AppStrings.ResourceStrings.EC_JB_ESM_CFG_STATE_ERROR, master.GetErrorMessage(), master.GetErrorCode()));
                return null;
            }

            return master.ReadSyncManagerPdoList(Slave.Address, Settings.Baudrate, flagVariables);
        }

        /// <summary>
        /// Retrieve basic configuration data, which is usually located in sdos
        /// </summary>
        /// <param name="lookupNodeIds">Node ids of the slaves to read.</param>
        /// <param name="flagReadRestore">Read by default or on demand?</param>
        /// <returns>The read data per node id, or null when the gateway is not in a suitable state.</returns>
        private Dictionary<int, byte[]> ScanRead(List<int> lookupNodeIds, bool flagReadRestore)
        {
            // Same state precondition as ScanDiscover. ScanGateway calls this twice, with
            // flagReadRestore false and then true, and both results are keyed by node id.
            EcDevice device = Slave.Device;
            EtherCatMaster.Master master = device.GetMasterUnit();

            if (master.GetState(device.GetSlaveId(Slave)) < EcEtherCatState.EPreop && !master.ChangeState(device.GetSlaveId(Slave), EcEtherCatState.EPreop))
            {
                device.AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, string.Format(AppStrings.ResourceStrings.EC_JB_ESM_CFG_STATE_ERROR, master.GetErrorMessage(), master.GetErrorCode()));
                return null;
            }

            return master.ReadPdoContents(Slave.Address, lookupNodeIds, flagReadRestore);
        }

        /// <summary>
        /// Reverse lookup from an ENI object to its tree device. The ENI gateway itself maps to
        /// this gateway; otherwise m_GatewaySlaveMap is searched linearly by value. Each rebuild
        /// creates new ENI objects, so objects taken from filter data read before a later rebuild
        /// no longer resolve and yield null.
        /// </summary>
        private EcGatewayDevice GetEcGatewaySlaveFromOdEntry(EcEni.EcEniGatewayDevice eniDevice)
        {
            if (eniDevice == null) return null;
            if (EniGateway == eniDevice) return this;
            foreach (KeyValuePair<EcGatewaySlave, EcEni.EcEniGatewaySlave> pair in m_GatewaySlaveMap)
            {
                if (pair.Value == eniDevice) return pair.Key;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Copies the filter tree to a fixed depth. Top-level filters keep only Name and ReadOnly,
        /// and the next three levels also get copies of their OD entries and sub-entries. Settings
        /// of top-level filters, and anything below these four levels, are not copied. Each copied
        /// sub-entry's Parent points at the copied entry while Data is carried over, so
        /// WriteFilterData can still reach the ENI object through odSubEntry.Parent.Data.
        /// </summary>
        internal static GatewayFilterData CloneFilterData(GatewayFilterData srcFilterData)
        {
            GatewayFilterData dstFilterData = new GatewayFilterData();

            List<GatewayFilter> filterList = new List<GatewayFilter>();
            foreach (GatewayFilter filter in srcFilterData.FilterCollection)
            {
                var copyFilter = new GatewayFilter { Name = filter.Name, ReadOnly = filter.ReadOnly };
                filterList.Add(copyFilter);
                foreach (GatewayFilter clzFilter in filter.FilterChildrenCollection)
                {
                    var copyClzFilter = new GatewayFilter { Name = clzFilter.Name, ReadOnly = clzFilter.ReadOnly };
                    copyFilter.FilterChildrenCollection.Add(copyClzFilter);
                    foreach (OdEntry entry in clzFilter.FilterSettings)
                    {
                        var copyEntry = new OdEntry { Data = entry.Data, Index = entry.Index, Name = entry.Name, Visible = entry.Visible };
                        foreach (OdSubEntry subEntry in entry.SubEntries)
                        {
                            var copySubEntry = new OdSubEntry { Name = subEntry.Name, EnumValues = subEntry.EnumValues, Parent = copyEntry, ReadOnly = subEntry.ReadOnly, Value = subEntry.Value, MinValue = subEntry.MinValue, MaxValue = subEntry.MaxValue, DataType = subEntry.DataType, Visible = subEntry.Visible };
                            copyEntry.SubEntries.Add(copySubEntry);
                        }
                        copyClzFilter.FilterSettings.Add(copyEntry);
                    }
                    foreach (GatewayFilter clzClzFilter in clzFilter.FilterChildrenCollection)
                    {
                        var copyClzClzFilter = new GatewayFilter { Name = clzClzFilter.Name, ReadOnly = clzClzFilter.ReadOnly };
                        copyClzFilter.FilterChildrenCollection.Add(copyClzClzFilter);
                        foreach (OdEntry entry in clzClzFilter.FilterSettings)
                        {
                            var copyEntry = new OdEntry { Data = entry.Data, Index = entry.Index, Name = entry.Name, Visible = entry.Visible };
                            foreach (OdSubEntry subEntry in entry.SubEntries)
                            {
                                var copySubEntry = new OdSubEntry { Name = subEntry.Name, EnumValues = subEntry.EnumValues, Parent = copyEntry, ReadOnly = subEntry.ReadOnly, Value = subEntry.Value, MinValue = subEntry.MinValue, MaxValue = subEntry.MaxValue, DataType = subEntry.DataType, Visible = subEntry.Visible };
                                copyEntry.SubEntries.Add(copySubEntry);
                            }
                            copyClzClzFilter.FilterSettings.Add(copyEntry);
                        }
                        foreach (GatewayFilter deepFilter in clzClzFilter.FilterChildrenCollection)
                        {
                            var copyDeepFilter = new GatewayFilter { Name = deepFilter.Name, ReadOnly = deepFilter.ReadOnly };
                            copyClzClzFilter.FilterChildrenCollection.Add(copyDeepFilter);
                            foreach (OdEntry entry in deepFilter.FilterSettings)
                            {
                                var copyEntry = new OdEntry { Data = entry.Data, Index = entry.Index, Name = entry.Name, Visible = entry.Visible };
                                foreach (OdSubEntry subEntry in entry.SubEntries)
                                {
                                    var copySubEntry = new OdSubEntry { Name = subEntry.Name, EnumValues = subEntry.EnumValues, Parent = copyEntry, ReadOnly = subEntry.ReadOnly, Value = subEntry.Value, MinValue = subEntry.MinValue, MaxValue = subEntry.MaxValue, DataType = subEntry.DataType, Visible = subEntry.Visible };
                                    copyEntry.SubEntries.Add(copySubEntry);
                                }
                                copyDeepFilter.FilterSettings.Add(copyEntry);
                            }
                        }
                    }
                }
            }
            dstFilterData.FilterCollection = filterList;
            return dstFilterData;
        }

        /// <summary>
        /// Generate default nodes and attach them to given slave.
        /// </summary>
        /// <param name="slave">Slave, to which the default nodes should be added.</param>
        internal void AddDefaultNodes(EcGatewayEl6751Slave slave)
        {
            // Each node is created only if the catalog offers a device with that name, at the
            // fixed indexes 1, 2 and 3. Other code finds the nodes by these indexes:
            // WriteFilterData and ScanCreatePdosVariables put PDOs at 1, receive or restore PDOs
            // at 2 and SDOs at 3, and ConfigureEniGatewaySlave mirrors the same layout.
            EcEni.EcEniGateway.CatalogDevice element = EniGateway.GetCatalogDevices().FirstOrDefault((itemCatalogDevice) => itemCatalogDevice.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_NODE));
            if (element != null)
            {
                var node = new EcGatewayEl6751Node(this);
                node.Name = element.Name;
                node.CatalogDevice = element;
                Children.Add(node);
                Tree.Add(slave, node, 1);
            }

            element = EniGateway.GetCatalogDevices().FirstOrDefault((itemCatalogDevice) => itemCatalogDevice.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_CONFIGURATION));
            if (element != null)
            {
                EcGatewayEl6751Node node = new EcGatewayEl6751Node(this);
                node.Name = element.Name;
                node.CatalogDevice = element;
                Children.Add(node);
                Tree.Add(slave, node, 2);
            }

            element = EniGateway.GetCatalogDevices().FirstOrDefault((itemCatalogDevice) => itemCatalogDevice.Name.Equals(AppStrings.ResourceStrings.EC_GN_EL6751_NODE_PROCESS_DATA));
            if (element != null)
            {
                EcGatewayEl6751Node node = new EcGatewayEl6751Node(this);
                node.Name = element.Name;
                node.CatalogDevice = element;
                Children.Add(node);
                Tree.Add(slave, node, 3);
            }
        }

        /// <summary>
        /// Serializable configuration of the gateway.
        /// </summary>
        public class El6751ConfigDevice
        {
            /// <summary>
            /// Persisted form of the gateway: one list per child device type, plus the tree entries
            /// that link those devices by parent and index. Deserialize iterates every list, so
            /// none of them may be null.
            /// </summary>
            public El6751Settings Settings { get; set; }
            public List<EcGatewayEl6751Filter.El6751ConfigFilter> Filters { get; set; }
            public List<EcGatewayEl6751Slave.El6751ConfigSlave> Slaves { get; set; }
            public List<EcGatewayEl6751Node.El6751ConfigNode> Nodes { get; set; }
            public List<EcGatewayEl6751Pdo.El6751ConfigPdo> Pdos { get; set; }
            public List<EcGatewayEl6751Variable.El6751ConfigVariable> Variables { get; set; }
            public List<EcGatewayEl6751Sdo.El6751ConfigSdo> Sdos { get; set; }
            public List<EcTree.ConfigEntry> Tree { get; set; }
        }

        /// <summary>
        /// Settings of the gateway.
        /// </summary>
        public class El6751Settings
        {
            /// <summary>
            /// When WriteOdEntries reads the boolean settings back from the object dictionary, they
            /// are true only for the value 1.
            /// </summary>
            public bool Activated { get; set; }
            public bool Control { get; set; }
            public bool Fixed { get; set; }
            public ushort CanBusParameterSet { get; set; }
            public byte MasterNodeAddress { get; set; }
            public byte Baudrate { get; set; }
            public ushort CobIdSync { get; set; }
            /// <summary>
            /// Legacy value: XmlElement keeps the old element name SyncCycleTime, and the nullable
            /// type lets Deserialize tell whether a file supplied it. It feeds the
            /// SyncCycleMultiplier conversion and is cleared afterwards.
            /// </summary>
            [XmlElement("SyncCycleTime")]
            public uint? SyncCycleTimeUntilV372 { get; set; }
            public ushort SyncCycleMultiplier { get; set; }
            public uint BustimingRegisters { get; set; }
            public bool PdoAlignBytes { get; set; }
            public byte TxPdoDelay { get; set; }
            public ushort CanMessageQueueSize { get; set; }
            /// <summary>
            /// Legacy CycleTime element and divisor of both conversions in Deserialize; as with
            /// SyncCycleTime, null means the file did not carry it.
            /// </summary>
            [XmlElement("CycleTime")]
            public uint? CycleTimeUntilV372 { get; set; }
            /// <summary>
            /// Legacy InputShiftTime element, converted into InputShiftTimeInPercent relative to
            /// CycleTime.
            /// </summary>
            [XmlElement("InputShiftTime")]
            public uint? InputShiftTimeUntilV372 { get; set; }
            public byte InputShiftTimeInPercent { get; set; }
            public bool UseAsCanInterface { get; set; }
            public byte TxQueueMessages { get; set; }
            public byte RxQueueMessages { get; set; }
            public byte CanQueue { get; set; }
            public byte QueueMode { get; set; }
            public bool TransactionNumber { get; set; }
            public List<EcSlaveCfgPdo.Pdo> Pdos { get; set; }
            public List<EcSlaveCfgCoe.InitCmd> InitCmds { get; set; }

            /// <summary>
            /// Defaults for a new gateway. When loaded through XmlSerializer, which runs this
            /// constructor first, elements missing from a file keep these values. Activated,
            /// Control and Fixed stay false and the three legacy values stay null, so no conversion
            /// runs for a new gateway.
            /// </summary>
            public El6751Settings()
            {
                CanBusParameterSet = 17;
                MasterNodeAddress = 127;
                Baudrate = 2;
                CobIdSync = 128;
                SyncCycleMultiplier = 1;
                BustimingRegisters = 0;
                PdoAlignBytes = false;
                TxPdoDelay = 30;
                CanMessageQueueSize = 100;
                InputShiftTimeInPercent = 60;
                UseAsCanInterface = false;
                TxQueueMessages = 10;
                RxQueueMessages = 10;
                CanQueue = 0;
                QueueMode = 0;
                TransactionNumber = false;
                // Both lists start empty rather than null because ConfigureEniGatewaySlave
                // enumerates them on every rebuild.
                Pdos = new List<EcSlaveCfgPdo.Pdo>();
                InitCmds = new List<EcSlaveCfgCoe.InitCmd>();
            }
        }
    }
}
