/*
 * Configures a gateway whose child slave and module objects are linked in Tree by entries that
 * each hold a source, a destination and a numeric position. Append, AppendSlave, WriteOdEntries
 * and Deserialize build children from catalog devices, register them through AddSlave or
 * AddModule, link them in Tree and mark the process image dirty. Append, AppendSlave and
 * WriteOdEntries then end with UpdateGatewayDependencies. Serialize writes the V2 shape, and
 * Deserialize accepts either that shape or the older El67310010ConfigDevice shape. With
 * SlotModuleInterface on, slot edits go through EniGateway, and the children are rebuilt from the
 * object dictionary entries read back from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    public class EcGatewayEl67310010 : EcGatewayEl6731Base
    {
        /// <summary>
        /// Settings of the older serialized shape; Deserialize only reads them, spreading their
        /// values over the gateway Settings and the new master slave.
        /// </summary>
        public class El67310010Settings
        {
            #region Members

            private bool _activated;
            private UInt16 _stationAddress;
            private UInt32 _deviceType;
            private sbyte _changeOfDpInputs;
            private List<EcSlaveCfgPdo.Pdo> _pdos;
            private List<EcConfiguration.KeyValue<string, string>> _pdoEntryNames;
            private List<EcSlaveCfgCoe.InitCmd> _initCmds;

            #endregion

            #region Properties

            public bool Activated 
            { 
                get { return _activated; }
                set { _activated = value; } 
            }

            public UInt16 StationAddress
            {
                get { return _stationAddress; }
                set { _stationAddress = value; }
            }

            public UInt32 DeviceType
            {
                get { return _deviceType; }
                set { _deviceType = value; }
            }

            public sbyte ChangeOfDpInputs
            {
                get { return _changeOfDpInputs; }
                set { _changeOfDpInputs = value; }
            }

            public List<EcSlaveCfgPdo.Pdo> Pdos
            {
                get { return _pdos; }
                set { _pdos = value; }
            }

            public List<EcConfiguration.KeyValue<string, string>> PdoEntryNames
            {
                get { return _pdoEntryNames; }
                set { _pdoEntryNames = value; }
            }
            
            public List<EcSlaveCfgCoe.InitCmd> InitCmds
            {
                get { return _initCmds; }
                set { _initCmds = value; }
            }

            #endregion

            #region Methods

            public El67310010Settings()
            {
                // Default for new instances; Deserialize copies a loaded DeviceType into the
                // master slave's IdentNo.
                DeviceType = 0x95f;
                // Every list starts empty rather than null, so a fresh instance can be enumerated
                // or added to directly.
                Pdos = new List<EcSlaveCfgPdo.Pdo>();
                PdoEntryNames = new List<EcConfiguration.KeyValue<string, string>>();
                InitCmds = new List<EcSlaveCfgCoe.InitCmd>();
            }

            #endregion
        }

        /// <summary>
        /// Older serialized shape, only read: Serialize in this class always writes
        /// El67310010ConfigDeviceV2 instead.
        /// </summary>
        public class El67310010ConfigDevice
        {
            #region Members

            private El67310010Settings _settings;
            private List<EcGatewayEl67310010Slave.El67310010ConfigSlave> _slaves;
            /// <summary>
            /// In this shape each entry's Src matches an old slave's UniqueId and TypeData holds
            /// the position as a decimal string.
            /// </summary>
            private List<EcTree.ConfigEntry> _tree;

            #endregion

            #region Properties

            public El67310010Settings Settings 
            { 
                get { return _settings; }
                set { _settings = value; } 
            }

            public List<EcGatewayEl67310010Slave.El67310010ConfigSlave> Slaves 
            { 
                get { return _slaves; }
                set { _slaves = value; } 
            }

            public List<EcTree.ConfigEntry> Tree 
            { 
                get { return _tree; }
                set { _tree = value; }
            }

            #endregion
        }

        /// <summary>
        /// Shape written by Serialize; each module's ModuleIndex later selects its catalog device
        /// from the parent slave's catalog list.
        /// </summary>
        public class El67310010ConfigDeviceV2
        {
            #region Members

            private EcGatewayEl6731Base.El6731Settings _settings;
            private List<EcGatewayEl67310010Slave.El67310010ConfigSlaveV2> _slaves;
            private List<EcGatewayEl67310010Module.El67310010ConfigModule> _modules;
            private List<EcTree.ConfigEntry> _tree;

            #endregion

            #region Properties

            public El6731Settings Settings
            {
                get { return _settings; }
                set { _settings = value; }
            }

            public List<EcGatewayEl67310010Slave.El67310010ConfigSlaveV2> Slaves
            {
                get { return _slaves; }
                set { _slaves = value; }
            }

            public List<EcGatewayEl67310010Module.El67310010ConfigModule> Modules
            {
                get { return _modules; }
                set { _modules = value; }
            }

            public List<EcTree.ConfigEntry> Tree
            {
                get { return _tree; }
                set { _tree = value; }
            }

            #endregion
        }

        #region Members

        /// <summary>
        /// Read directly by WriteOdEntries, ReadSlotModuleData, ApplySlot and ClearSlot to switch
        /// them between slot behavior and the base or null/false paths.
        /// </summary>
        private bool _slotModuleInterface;

        #endregion

        #region Properties

        public bool SlotModuleInterface
        {
            get { return _slotModuleInterface; }
            set
            {
                // Setting the same value again does nothing, so a master slave is never created
                // twice and EniGateway is not updated again.
                if (_slotModuleInterface == value)
                {
                    return;
                }

                _slotModuleInterface = value;

                // The value is mirrored only when EniGateway is the El67310010 ENI type; other
                // gateway types keep their own state.
                if (EniGateway is EcEniEngine.EcEniGatewayEl67310010)
                {
                    ((EcEniEngine.EcEniGatewayEl67310010)EniGateway).SlotModuleInterface = value;
                }

                // A master slave is created only when switching on with no children; switching off
                // leaves existing children in place.
                if (_slotModuleInterface && Children.Count == 0)
                {
                    // uint.Parse throws if an examined catalog Id is not a decimal number.
                    var catalogEntry = EniGateway.GetCatalogDevices().FirstOrDefault(c => uint.Parse(c.Id) == 0x00000001);
                    if (catalogEntry == null)
                    {
                        // Without a matching catalog entry the flag stays set but no master slave
                        // exists, so WriteOdEntries later returns false.
                        return;
                    }

                    var slave = new EcGatewayEl67310010Slave(this);
                    slave.Name = Resources.TextEl6731Master;
                    slave.CatalogDevice = catalogEntry;
                    slave.LoadCatalogData();
                    AddSlave(slave);

                    // The master is linked directly under the gateway at position 1.
                    Tree.Add(this, slave, 1);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A true result from AssertArgument on the non-null condition rejects the slave; otherwise
        /// both the engine defaults and the slave's own gateway list must support EL6731_0010.
        /// </summary>
        public static bool IsSupportedGateway(EcEniEngine.EcEniSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, Constants.Message.ArgumentNull))
            {
                return false;
            }

            if (!EcEniEngine.EcEniEngineDefaults.IsSupported(EcEniEngine.EcEniGateway.EGatewayType.EL6731_0010))
            {
                return false;
            }
            if (!slave.Gateways.IsSupported(EcEniEngine.EcEniGateway.EGatewayType.EL6731_0010))
            {
                return false;
            }
            return true;
        }

        internal EcGatewayEl67310010(EcSlave slave)
            : base(slave)
        {
        }

        public override string ToString()
        {
            return Name;
        }
        
        /// <summary>
        /// Fixed label used in the tree, unlike ToString, which returns Name.
        /// </summary>
        public override string ToTreeName()
        {
            return "PROFIBUS IL";
        }
        
        /// <summary>
        /// Each child's serialized object is sorted into Slaves or Modules by its runtime type;
        /// OfType already drops null results.
        /// </summary>
        public override object Serialize()
        {
            return new El67310010ConfigDeviceV2
            {
                Settings = Settings,
                Slaves = Children.Select(c => c.Serialize()).OfType<EcGatewayEl67310010Slave.El67310010ConfigSlaveV2>().Where(s => s != null).ToList(),
                Modules = Children.Select(c => c.Serialize()).OfType<EcGatewayEl67310010Module.El67310010ConfigModule>().Where(m => m != null).ToList(),
                Tree = Tree.Serialize() as List<EcTree.ConfigEntry>
            };
        }
        
        /// <summary>
        /// The old shape is tried first and fully handled before returning; only otherwise is the
        /// data read as V2, and any other type is ignored.
        /// </summary>
        public override void Deserialize(object data)
        {
            var oldConfig = data as El67310010ConfigDevice;
            if (oldConfig != null)
            {
                // At gateway level only Activated and PdoEntryNames carry over; station address,
                // device type and change-of-DP-inputs move to the master slave below.
                Settings.Activated = oldConfig.Settings.Activated;
                Settings.PdoEntryNames = oldConfig.Settings.PdoEntryNames;
                // With no old slaves, nothing is built and only the two settings above are kept.
                if (oldConfig.Slaves.Count > 0)
                {
                    var slaveCatalogEntry = EniGateway.GetCatalogDevices().FirstOrDefault(c => uint.Parse(c.Id) == 0x00000001);
                    if (slaveCatalogEntry == null)
                    {
                        return;
                    }

                    var slave = new EcGatewayEl67310010Slave(this);
                    slave.Name = Resources.TextEl6731Master;
                    slave.CatalogDevice = slaveCatalogEntry;
                    slave.LoadCatalogData();
                    AddSlave(slave);

                    Tree.Add(this, slave, 1);

                    slave.Settings.StationNo = oldConfig.Settings.StationAddress;
                    slave.Settings.IdentNo = oldConfig.Settings.DeviceType;
                    slave.Settings.ChangeOfDpInputs = oldConfig.Settings.ChangeOfDpInputs;
                    // The old shape has no values for these, so fixed values are set.
                    slave.Settings.MaxDiagDataLength = 244;
                    slave.Settings.MaxChannelDataLength = 240;
                    slave.Settings.C1Timeout = 1000;

                    // Each old tree entry becomes a module under the single new master; entries
                    // whose Src matches no old slave, or whose catalog lookup fails, are skipped.
                    foreach (var entry in oldConfig.Tree)
                    {
                        var oldSlave = oldConfig.Slaves.FirstOrDefault(s => s.UniqueId == entry.Src);
                        if (oldSlave == null)
                        {
                            continue;
                        }

                        // TypeData gives the module's position under the master and also the
                        // number in its name; a non-numeric value throws.
                        uint devId = uint.Parse(entry.TypeData);

                        // Type fills the upper 16 bits and SubType the lower, e.g. Type 3 and
                        // SubType 5 give 0x00030005; WriteOdEntries builds ids the same way.
                        var id = (uint)(oldSlave.Type << 16 | oldSlave.SubType);
                        // The search uses the master's own catalog list, and the match must be an
                        // El6731CatalogDevice or the entry is skipped.
                        var catalogDevice = slave.CatalogDevices.FirstOrDefault(c => uint.Parse(c.Id) == id) as EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice;
                        if (catalogDevice == null)
                        {
                            continue;
                        }

                        var module = new EcGatewayEl67310010Module(this);
                        module.Name = string.Format(Resources.TextModuleFormat, devId, catalogDevice.Name);
                        module.CatalogDevice = catalogDevice;
                        module.LoadCatalogData(slave, null);
                        AddModule(module);

                        Tree.Add(slave, module, devId);
                    }
                }
                return;
            }

            var configDev = data as El67310010ConfigDeviceV2;
            if (configDev == null)
            {
                return;
            }

            Settings = configDev.Settings;

            // All children are replaced, slaves first and then modules, so a saved slave ends up
            // at Children[0], where WriteOdEntries looks for the master.
            Children.Clear();
            foreach (var configSlave in configDev.Slaves)
            {
                var slave = new EcGatewayEl67310010Slave(this);
                slave.Deserialize(configSlave);
                Children.Add(slave);
            }

            // Catalog devices for modules can only be chosen once the tree shows their parent
            // slave, so each module's ModuleIndex is kept until then.
            Dictionary<EcGatewayEl67310010Module, uint> moduleSlotIndexDict = new Dictionary<EcGatewayEl67310010Module, uint>();
            foreach (var configModule in configDev.Modules)
            {
                var module = new EcGatewayEl67310010Module(this);
                module.Deserialize(configModule);
                Children.Add(module);
                moduleSlotIndexDict.Add(module, configModule.ModuleIndex);
            }

            SyncUniqueIdCounter();

            // Tree entries are resolved against this gateway plus every child just created.
            var treeDevices = new List<EcTreeDevice> { this };
            treeDevices.AddRange(Children);
            Tree = new EcTree();
            Tree.Deserialize(configDev.Tree, treeDevices);

            // Only entries that link a module (Src) to a slave (Dst) are handled; other modules
            // keep the catalog device set by their own Deserialize.
            foreach (var pair in Tree.SortedEntries)
            {
                var slave = pair.Dst as EcGatewayEl67310010Slave;
                if (slave == null)
                {
                    continue;
                }

                var module = pair.Src as EcGatewayEl67310010Module;
                if (module != null)
                {
                    if (moduleSlotIndexDict.ContainsKey(module))
                    {
                        // ModuleIndex is an index into the slave's catalog list, so a value beyond
                        // its end throws.
                        module.CatalogDevice = slave.CatalogDevices[(int)moduleSlotIndexDict[module]];
                        module.LoadCatalogData(slave, null);
                    }
                }
            }
            // One dirty mark covers the whole rebuild.
            ProcessImage.MarkDirty();
        }

        /// <summary>
        /// Refuses everything while Settings.Activated is false, a sub-module under a module, and a
        /// non-sub-module append under the gateway or a slave once any slave child exists.
        /// </summary>
        public override bool CanAppend(EcTreeDevice parent, bool subModule)
        {
            if (!Settings.Activated)
            {
                return false;
            }

            if (parent is EcGatewayEl67310010Module && subModule)
            {
                return false;
            }

            if (parent is EcGatewayEl67310010 && !subModule && Children.OfType<EcGatewayEl67310010Slave>().Any())
            {
                return false;
            }

            if (parent is EcGatewayEl67310010Slave && !subModule)
            {
                if (Children.OfType<EcGatewayEl67310010Slave>().Any())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Devices are appended as a chain: each new slave or module becomes the parent of the next
        /// device in the array.
        /// </summary>
        public override bool Append(EcTreeDevice parent, EcEniEngine.EcEniGateway.CatalogDevice[] devices, bool skipUpdateDependencies = false)
        {
            var tmpParent = parent;
            if (devices == null || devices.Length == 0)
            {
                return false;
            }

            // Directly under the gateway, only one device per call is accepted.
            if (tmpParent is EcGatewayEl67310010 && devices.Length > 1)
            {
                return false;
            }

            // Only devices[0] is checked here; later devices in the group are sorted by the branch
            // test in the loop.
            if (tmpParent is EcGatewayEl67310010Slave && devices[0].Group.Name.Equals(Constants.Predefine.Service))
            {
                return false;
            }

            var newGWSlaves = new List<EcGatewaySlave>();

            foreach (var catalogDevice in devices)
            {
                // A module is created under a module parent, or under a slave parent for any
                // non-Service device; every other case creates a slave.
                if (tmpParent is EcGatewayEl67310010Module ||
                    (tmpParent is EcGatewayEl67310010Slave && !catalogDevice.Group.Name.Equals(Constants.Predefine.Service)))
                {
                    // devId numbers the name only: one past the highest position under the
                    // resolved parent, e.g. positions 1, 2 and 4 give 5.
                    uint devId = 1;
                    var newTmpParent = tmpParent;
                    // A module parent is replaced by the slave it hangs under, so the new module
                    // becomes its sibling.
                    if (tmpParent is EcGatewayEl67310010Module)
                    {
                        var conDstParent = Tree.Entries.FirstOrDefault(e => e.Src == tmpParent);
                        if (conDstParent != null)
                        {
                            newTmpParent = conDstParent.Dst;
                        }
                    }

                    var parentEntries = Tree.Entries.Where(e => e.Dst == newTmpParent).ToList();
                    if (parentEntries.Count > 0)
                    {
                        devId = (uint)(parentEntries.Max(e => e.TypeDataAsUint) + 1);
                    }

                    var module = new EcGatewayEl67310010Module(this);
                    module.Name = string.Format(Resources.TextModuleFormat, devId, catalogDevice.Name);
                    module.CatalogDevice = catalogDevice;
                    module.LoadCatalogData(newTmpParent as EcGatewayEl6731BaseSlave, null);

                    AddModule(module);
                    ProcessImage.MarkSlaveDirty(module);

                    // The tree position is 1 under a slave, or one after the module parent's own
                    // position, e.g. a parent at 3 gives 4; it can differ from the number in the
                    // name.
                    uint entryDevId = 1;
                    if (tmpParent is EcGatewayEl67310010Module)
                    {
                        var conSrcEntry = Tree.Entries.FirstOrDefault(e => e.Src == tmpParent);
                        if (conSrcEntry != null)
                        {
                            entryDevId = conSrcEntry.TypeDataAsUint + 1;
                        }
                    }

                    // If that position is taken, the modules from there on are shifted up by one
                    // and the new module goes before the old occupant; otherwise it is appended.
                    var nextEntry = Tree.Entries.FirstOrDefault(e => e.Dst == newTmpParent && e.TypeDataAsUint == entryDevId);
                    if (nextEntry != null)
                    {
                        MoveSubsequentModules(newTmpParent, entryDevId, 1);
                        Tree.Insert(Tree.Entries.IndexOf(nextEntry), newTmpParent, module, entryDevId);
                    }
                    else
                    {
                        Tree.Add(newTmpParent, module, entryDevId);
                    }

                    newGWSlaves.Add(module);

                    tmpParent = module;
                }
                else
                {
                    // Station numbers start at 2, otherwise one above the highest StationNo among
                    // linked slaves; the name shows one less, e.g. a highest of 4 gives StationNo
                    // 5 and name number 4.
                    int stationNo = 2;
                    var stationNoEntries = Tree.Entries.Where(e => e.Src is EcGatewayEl67310010Slave).ToList();
                    if (stationNoEntries.Count > 0)
                    {
                        stationNo = stationNoEntries.Max(e => ((EcGatewayEl67310010Slave)e.Src).Settings.StationNo) + 1;
                    }

                    var slave = new EcGatewayEl67310010Slave(this);
                    slave.Name = string.Format(Resources.TextDpV0SlaveFormat, stationNo - 1);
                    slave.CatalogDevice = catalogDevice;
                    slave.Settings.StationNo = (ushort)stationNo;
                    slave.LoadCatalogData();

                    AddSlave(slave);
                    ProcessImage.MarkSlaveDirty(slave);

                    // The position is one after the parent's own entry, or 1 when the parent has
                    // no entry as source.
                    uint devId = 1;
                    var conSrcEntry = Tree.Entries.FirstOrDefault(e => e.Src == tmpParent);
                    if (conSrcEntry != null)
                    {
                        devId = conSrcEntry.TypeDataAsUint + 1;
                    }

                    // Occupancy is checked among all slave entries at that position, whatever
                    // their destination.
                    var nextEntry = Tree.Entries.FirstOrDefault(e => e.Src is EcGatewayEl67310010Slave && e.TypeDataAsUint == devId);
                    if (nextEntry != null)
                    {
                        MoveSubsequentSlaves(slave, devId, 1);
                        Tree.Insert(Tree.Entries.IndexOf(nextEntry), this, slave, devId);
                    }
                    else
                    {
                        Tree.Add(this, slave, devId);
                    }

                    newGWSlaves.Add(slave);

                    tmpParent = slave;
                }
            }

            // One notification carries every object created in this call, before dependencies are
            // updated and their result returned.
            Slave.Device.Notifier.Add(SeldaLor.NotificationCode.EOnAppendGatewayDevice, newGWSlaves.ToArray());
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Gets the EL6731_0010 gateway of the ENI slave and passes it, with a new empty slave map,
        /// to ConfigureEniGateway.
        /// </summary>
        public override void ConfigureEsiSlave(EcEniEngine.EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            var devDict = new Dictionary<EcGatewaySlave, EcEniEngine.EcEniGatewaySlave>();

            var gateway = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.EL6731_0010) as EcEniEngine.EcEniGatewayEl67310010;
            ConfigureEniGateway(gateway, devDict);
        }

        /// <summary>
        /// Replaces the PDO and init-command lists with converted copies from the ENI slave; if it
        /// has no such gateway, nothing changes.
        /// </summary>
        public override void ImportEniSlave(EcEniEngine.EcEniSlave slave)
        {
            var gatewayEl67310010 = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.EL6731_0010) as EcEniEngine.EcEniGatewayEl67310010;
            if (gatewayEl67310010 == null)
            {
                return;
            }

            Settings.Pdos = gatewayEl67310010.Settings.Pdos.Select(EcSlaveCfgPdo.ConvertPdo).ToList();
            Settings.InitCmds = gatewayEl67310010.Settings.InitCmds.Select(EcSlaveCfgCoe.CreateEniInitCmd).ToList();
        }
        
        public override List<EcEniEngine.EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            return EniGateway.ReadOdEntries();
        }

        /// <summary>
        /// With the slot interface off the base handles the entries; otherwise the whole child set
        /// is rebuilt from them around the master slave.
        /// </summary>
        public override bool WriteOdEntries(List<EcEniEngine.EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            if (!_slotModuleInterface)
            {
                return base.WriteOdEntries(entries, skipUpdateDependencies);
            }

            if (Children.Count == 0)
            {
                return false;
            }

            // The master is taken as the first child, which holds after the SlotModuleInterface
            // setter or V2 Deserialize has created it.
            var masterSlave = Children[0] as EcGatewayEl67310010Slave;
            if (masterSlave == null)
            {
                return false;
            }

            // The master's own tree entry is kept and re-added after clearing, so it keeps its
            // position.
            var infoEntry = Tree.Entries.FirstOrDefault(e => e.Src == masterSlave);
            if (infoEntry == null)
            {
                return false;
            }

            Tree.Clear();
            Tree.Add(infoEntry);
            Children.Clear();
            Children.Add(masterSlave);

            // Activated is true only when the value read at index 0x0001, subindex 0 parses to 1.
            Settings.Activated = uint.Parse(EcEniEngine.EcEniGateway.GetOdValue(entries, 0x0001u, 0u, EcEniEngine.ByteOrder.LittleEndian)) == 1;
            masterSlave.Settings.StationNo = ushort.Parse(EcEniEngine.EcEniGateway.GetOdValue(entries, 0x8000u, 0u, EcEniEngine.ByteOrder.LittleEndian));
            // IdentNo is read big-endian while the other values are little-endian; a value that
            // does not parse into its target type throws.
            masterSlave.Settings.IdentNo = uint.Parse(EcEniEngine.EcEniGateway.GetOdValue(entries, 0x8000u, 1u, EcEniEngine.ByteOrder.BigEndian));
            masterSlave.Settings.ChangeOfDpInputs = sbyte.Parse(EcEniEngine.EcEniGateway.GetOdValue(entries, 0x8000u, 2u, EcEniEngine.ByteOrder.LittleEndian));

            const uint subIndexStartCount = 1;
            // Each of the 256 indices 0x1000 to 0x10FF describes one slot, and a slot whose two
            // values are both zero is empty and skipped.
            for (uint subIndex = 0x1000u; subIndex < 0x1100u; subIndex++)
            {
                var nr = uint.Parse(EcEniEngine.EcEniGateway.GetOdValue(entries, subIndex, 0u, EcEniEngine.ByteOrder.LittleEndian));
                var status = uint.Parse(EcEniEngine.EcEniGateway.GetOdValue(entries, subIndex, 1u, EcEniEngine.ByteOrder.LittleEndian));
                if (nr == 0 && status == 0)
                {
                    continue;
                }

                // Positions count from 1, e.g. index 0x1000 gives 1 and 0x1005 gives 6.
                uint devId = subIndex - 0x1000u + subIndexStartCount;

                // For example nr 2 and status 7 give 0x00020007, which must equal a catalog Id of
                // type El6731CatalogDevice or the slot is skipped.
                var id = (nr << 16 | status);
                var catalogDevice = EniGateway.GetCatalogDevices().FirstOrDefault(c => uint.Parse(c.Id) == id) as EcEniEngine.EcEniGatewayEl6731Base.El6731CatalogDevice;
                if (catalogDevice == null)
                {
                    continue;
                }

                var module = new EcGatewayEl67310010Module(this);
                module.Name = string.Format(Resources.TextModuleFormat, devId, catalogDevice.Name);
                module.CatalogDevice = catalogDevice;
                module.LoadCatalogData(masterSlave, null);
                AddModule(module);
                ProcessImage.MarkSlaveDirty(module);

                Tree.Add(masterSlave, module, devId);
            }
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Returns null while the slot interface is off.
        /// </summary>
        public override EcEniEngine.EcEniGatewayDevice.GatewaySlotModuleData ReadSlotModuleData()
        {
            if (!_slotModuleInterface)
            {
                return null;
            }
            return EniGateway.ReadSlotModuleData();
        }

        /// <summary>
        /// After the ENI gateway accepts the slot, its entries are read back and the children
        /// rebuilt; that rebuild always updates dependencies, since skipUpdateDependencies is not
        /// passed on.
        /// </summary>
        public override bool ApplySlot(EcEniEngine.EcEniGatewayDevice.GatewaySlot slot, EcEniEngine.EcEniGatewayDevice.GatewayModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            if (!_slotModuleInterface)
            {
                return false;
            }

            if (!EniGateway.ApplySlot(slot, moduleEntry, skipUpdateDependencies))
            {
                return false;
            }

            var entries = EniGateway.ReadOdEntries();
            return WriteOdEntries(entries);
        }

        /// <summary>
        /// Mirrors ApplySlot: returns false while the slot interface is off or when the ENI gateway
        /// refuses, otherwise rebuilds from read-back entries.
        /// </summary>
        public override bool ClearSlot(EcEniEngine.EcEniGatewayDevice.GatewaySlot slot, bool skipUpdateDependencies = false)
        {
            if (!_slotModuleInterface)
            {
                return false;
            }

            if (!EniGateway.ClearSlot(slot, skipUpdateDependencies))
            {
                return false;
            }

            var entries = EniGateway.ReadOdEntries();
            return WriteOdEntries(entries);
        }

        /// <summary>
        /// Only EWritePdos is handled, and data[0] must be the PDO list or the cast throws.
        /// </summary>
        protected override void OnObjectChanged(EObjectType type, object[] data)
        {
            if (type == EObjectType.EWritePdos)
            {
                WritePdoSettings((List<EcSlaveCfgPdo.Pdo>)data[0]);
            }
        }

        protected override EcEniEngine.EcEniGatewayEl6731BaseSlave CreateEniGatewayEl6731BaseSlave(EcEniEngine.EcEniGatewayEl6731Base eniGateway)
        {
            // If eniGateway is not the El67310010 type, the as cast gives null and that null is
            // passed on.
            return new EcEniEngine.EcEniGatewayEl67310010Slave(eniGateway as EcEniEngine.EcEniGatewayEl67310010);
        }

        protected override EcEniEngine.EcEniGatewayEl6731BaseModule CreateEniGatewayEl6731BaseModule(EcEniEngine.EcEniGatewayEl6731Base eniGateway)
        {
            return new EcEniEngine.EcEniGatewayEl67310010Module(eniGateway as EcEniEngine.EcEniGatewayEl67310010);
        }

        /// <summary>
        /// Adds to Children only; callers link the slave into Tree separately.
        /// </summary>
        public void AddSlave(EcGatewayEl67310010Slave slave)
        {
            Children.Add(slave);
        }

        public void AddModule(EcGatewayEl67310010Module module)
        {
            Children.Add(module);
        }

        /// <summary>
        /// The catalog device is the entry whose Id equals moduleIdent, or null if none; the slave
        /// goes to slotNr under the gateway with no occupancy check, and the dependency result is
        /// not returned.
        /// </summary>
        public EcGatewayEl67310010Slave AppendSlave(uint slotNr, uint moduleIdent, string name, bool skipUpdateDependencies = false)
        {
            var slave = new EcGatewayEl67310010Slave(this);
            slave.Name = name;
            slave.CatalogDevice = EniGateway.GetCatalogDevices().FirstOrDefault(e => uint.Parse(e.Id) == moduleIdent);
            slave.LoadCatalogData();

            AddSlave(slave);
            Tree.Add(this, slave, slotNr);

            ProcessImage.MarkSlaveDirty(slave);

            UpdateGatewayDependencies(false);

            return slave;
        }

        /// <summary>
        /// While inactive, the list is stored as given; once activated, only entry names that
        /// differ from the gateway slave's own PDO entries are recorded in PdoEntryNames.
        /// </summary>
        internal void WritePdoSettings(List<EcSlaveCfgPdo.Pdo> pdos)
        {
            if (!Settings.Activated)
            {
                Settings.Pdos = pdos;
                ProcessImage.MarkDirty();
                return;
            }

            foreach (var tmp in pdos)
            {
                var srcPdo = tmp;
                // Each source PDO is matched by index against the PDOs of the gateway's ENI slave;
                // unmatched PDOs are skipped.
                var gwPdo = Slave.EniSlave.PdosData.Pdos.FirstOrDefault(p => (p.Index == srcPdo.Index));
                if (gwPdo == null)
                {
                    continue;
                }

                foreach (var srcPdoEntry in srcPdo.PdoEntries)
                {
                    // Padding entries with index 0, entries with subindex 0 or none, and unnamed
                    // entries carry no name to record.
                    if (srcPdoEntry.Index == 0)
                    {
                        continue;
                    }

                    if (srcPdoEntry.Subindex.GetValueOrDefault() == 0 ||
                        string.IsNullOrEmpty(srcPdoEntry.Name))
                    {
                        continue;
                    }

                    var gwPdoEntry = gwPdo.PdoEntries.FirstOrDefault(p => p.Index == srcPdoEntry.Index &&
                                                                          p.Subindex == srcPdoEntry.Subindex);
                    if (gwPdoEntry == null)
                    {
                        continue;
                    }

                    // kommunikationszyklische PDOs müssen den RootVarName behalten
                    var srcVarName = srcPdoEntry.Name;
                    var gwVarName = gwPdoEntry.Name;

                    // When suppressed, custom process variable names are compared instead, with a
                    // fallback text when they are missing.
                    if (IsSuppressed())
                    {
                        srcVarName = srcPdoEntry.CustomProcessVariableName ?? Constants.Text.UnknownName;
                        gwVarName = gwPdoEntry.CustomProcessVariableName ?? Constants.Text.UnknownName;
                    }

                    if (gwVarName.Equals(srcVarName))
                    {
                        continue;
                    }

                    // Outside suppression, an entry whose RootVarName is set and differs from its
                    // current name is skipped.
                    if (!IsSuppressed() && !string.IsNullOrEmpty(srcPdoEntry.RootVarName) && !srcPdoEntry.RootVarName.Equals(srcVarName))
                    {
                        continue;
                    }

                    // E.g. PDO 0x1A00 and entry 0x6000:01 give
                    // "pdoIndex_0x1A00_24576_subIndex_0x0001", because the entry index has no
                    // format and prints in decimal.
                    var pdoEntryId = string.Format("pdoIndex_0x{0:X04}_{1}_subIndex_0x{2:X04}", srcPdo.Index, srcPdoEntry.Index, srcPdoEntry.Subindex);
                    // Any earlier name under the same key is removed first, so each key appears
                    // once.
                    var foundEntry = Settings.PdoEntryNames.FirstOrDefault(p => p.Key.Equals(pdoEntryId));
                    if (foundEntry != null)
                    {
                        Settings.PdoEntryNames.Remove(foundEntry);
                    }
                    Settings.PdoEntryNames.Add(new EcConfiguration.KeyValue<string, string>(pdoEntryId, srcVarName));

                    // Each recorded rename marks the process image dirty.
                    ProcessImage.MarkDirty();
                }
            }
        }
        #endregion
    }
}
