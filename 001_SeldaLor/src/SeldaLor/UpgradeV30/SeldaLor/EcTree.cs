namespace SeldaLor.UpgradeV30.SeldaLor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// The topology of a device of the older project format (entries hold its devices and slaves).
    /// The topology of a device (or gateway): one entry per attached device, naming the device
    /// (Src), the device it hangs from (Dst), the kind of link (Type) and the link data (TypeData:
    /// the parent port or slot, or for a detached sub-tree head the values group id, unique id of
    /// the former parent and former port).
    /// </summary>
    public class EcTree : ICloneable
    {
        #region Types

        public enum EntryType
        {
            EUnknown,
            EMaster,
            ESlave,
            EHcSlave,
            EDisconnected,
            EDisabled,
        }

        public interface IEntry
        {
            EcTreeDevice Src { get; }
            EcTreeDevice Dst { get; }
            EntryType Type { get; }
            string TypeData { get; }
        }

        public class Entry : IEntry
        {
            public EcTreeDevice Src { get; set; }
            public EcTreeDevice Dst { get; set; }
            public EntryType Type { get; set; }
            public string TypeData { get; set; }

            /// <summary>
            /// Position of the entry among the entries of its group; 0 is the head.
            /// </summary>
            public uint SortPosition { get; set; }

            /// <summary>
            /// The link data as one number; uint.MaxValue when the data is not a single number.
            /// </summary>
            public uint TypeDataAsUint
            {
                get
                {
                    uint value;
                    return uint.TryParse(TypeData, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : uint.MaxValue;
                }
                set { TypeData = value.ToString(CultureInfo.InvariantCulture); }
            }

            public uint[] TypeDataAsUintArray
            {
                get
                {
                    if (string.IsNullOrEmpty(TypeData))
                    {
                        return new uint[0];
                    }
                    return TypeData.Split(TypeDataSeparator).Select(t => uint.Parse(t, CultureInfo.InvariantCulture)).ToArray();
                }
                set { TypeData = value == null ? null : string.Join(TypeDataSeparator.ToString(), value.Select(t => t.ToString(CultureInfo.InvariantCulture))); }
            }

            public Entry Copy()
            {
                return new Entry { Src = Src, Dst = Dst, Type = Type, TypeData = TypeData, SortPosition = SortPosition };
            }
        }

        /// <summary>
        /// Stored form of an entry: the devices are kept by their unique ids.
        /// </summary>
        public class ConfigEntry
        {
            public uint Src { get; set; }
            public uint Dst { get; set; }
            public EntryType Type { get; set; }
            public string TypeData { get; set; }
        }

        /// <summary>
        /// A port of a device in the tree.
        /// </summary>
        public class Port
        {
            public EcTreeDevice Slave { get; set; }
            public EcSlave.SlavePort.PortName PortName { get; set; }
        }

        /// <summary>
        /// One way to connect a sub-tree: the parent port it goes to (InputPort) and the ports of the
        /// sub-tree that can take the device now connected there (OutputPorts).
        /// </summary>
        public class PortConnection
        {
            public PortConnection()
            {
                OutputPorts = new List<Port>();
            }

            public Port InputPort { get; set; }
            public List<Port> OutputPorts { get; set; }
        }

        #endregion

        private const char TypeDataSeparator = ',';

        private readonly List<Entry> _entries = new List<Entry>();

        public EcTree()
        {
        }

        #region Properties

        public List<Entry> Entries
        {
            get { return _entries; }
        }

        /// <summary>
        /// Entries in tree order, every parent before its children: first the sub-trees hanging from
        /// the master, then detached hot connect groups, then all other detached sub-trees.
        /// </summary>
        public List<Entry> SortedEntries
        {
            get
            {
                var sorted = new List<IEntry>();
                var srcs = new HashSet<EcTreeDevice>(_entries.Select(e => e.Src));
                var heads = _entries.Where(e => e.Dst == null || !srcs.Contains(e.Dst)).ToList();
                foreach (var head in heads.Where(e => e.Type == EntryType.EMaster || e.Type == EntryType.ESlave)
                    .Concat(heads.Where(e => e.Type == EntryType.EHcSlave))
                    .Concat(heads.Where(e => e.Type != EntryType.EMaster && e.Type != EntryType.ESlave && e.Type != EntryType.EHcSlave)))
                {
                    AddSorted(head, sorted);
                }
                return sorted.Cast<Entry>().ToList();
            }
        }

        public ETreeOpErrCode LastOpErrCode { get; private set; }

        #endregion

        #region Error code

        public void SetLastErrCode(ETreeOpErrCode errCode)
        {
            LastOpErrCode = errCode;
        }

        #endregion

        #region Port mapping

        public static uint PortNameToPort(EcSlave.SlavePort.PortName portName)
        {
            return (uint)portName;
        }

        public static uint PortNameToPort(EcEniEngine.EcEniSlave.SlavePort.PortName portName)
        {
            return (uint)portName;
        }

        /// <summary>
        /// The port of a short port name ("A" to "D"); an unknown name gives the undefined port.
        /// </summary>
        public static uint PortNameToPort(string portName)
        {
            return PortNameToPort(EcEniEngine.EcEniSlave.SlavePort.ParseShortName(portName));
        }

        public static EcSlave.SlavePort.PortName PortNameFromPort(uint port)
        {
            return (EcSlave.SlavePort.PortName)(int)port;
        }

        public static EcEniEngine.EcEniSlave.SlavePort.PortName EniPortNameFromPort(uint port)
        {
            return (EcEniEngine.EcEniSlave.SlavePort.PortName)(int)port;
        }

        #endregion

        #region Entry list

        public void Add(IEntry entry)
        {
            _entries.Add(entry as Entry ?? new Entry { Src = entry.Src, Dst = entry.Dst, Type = entry.Type, TypeData = entry.TypeData });
        }

        public void Add(EcTreeDevice dst, EcTreeDevice src, uint typeData)
        {
            _entries.Add(CreateEntry(dst, src, typeData));
        }

        public void Clear()
        {
            _entries.Clear();
        }

        /// <summary>
        /// Returns the changeable entry of this tree for the given one (the same object, or the entry
        /// of the same device).
        /// </summary>
        public Entry GetEntry(IEntry entry)
        {
            if (entry == null)
            {
                return null;
            }
            return _entries.FirstOrDefault(e => ReferenceEquals(e, entry)) ?? _entries.FirstOrDefault(e => e.Src == entry.Src && e.Dst == entry.Dst);
        }

        public object Clone()
        {
            var tree = new EcTree();
            tree._entries.AddRange(_entries.Select(e => e.Copy()));
            tree.LastOpErrCode = LastOpErrCode;
            return tree;
        }

        public object Serialize()
        {
            return _entries.Where(e => e.Src != null && e.Dst != null).Select(e => new ConfigEntry
            {
                Src = e.Src.UniqueId,
                Dst = e.Dst.UniqueId,
                Type = e.Type,
                TypeData = e.TypeData
            }).ToList();
        }

        /// <summary>
        /// Rebuilds the entries from their stored form; devices are looked up by unique id in the
        /// given list, entries naming an unknown device are dropped.
        /// </summary>
        /// <summary>
        /// Rebuilds the entries of the given device's tree; the devices are the device and its
        /// children.
        /// </summary>
        public void Deserialize(List<ConfigEntry> entries, EcDevice device)
        {
            var devices = new List<EcTreeDevice> { device };
            devices.AddRange(device.Children);
            Deserialize(entries, devices);
        }

        public void Deserialize(List<ConfigEntry> entries, List<EcTreeDevice> devices)
        {
            _entries.Clear();
            if (entries == null || devices == null)
            {
                return;
            }
            foreach (var configEntry in entries)
            {
                var src = devices.FirstOrDefault(d => d != null && d.UniqueId == configEntry.Src);
                var dst = devices.FirstOrDefault(d => d != null && d.UniqueId == configEntry.Dst);
                if (src == null || dst == null)
                {
                    continue;
                }
                _entries.Add(new Entry { Src = src, Dst = dst, Type = configEntry.Type, TypeData = configEntry.TypeData });
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// The device the given one is connected to, or null when it is not connected.
        /// </summary>
        public EcTreeDevice GetParentSlave(EcTreeDevice device)
        {
            var entry = _entries.FirstOrDefault(e => e.Src == device);
            return entry != null && IsConnection(entry) ? entry.Dst : null;
        }

        /// <summary>
        /// The device on the given port: for the input port of a slave its parent, for an output port
        /// the child connected there.
        /// </summary>
        public EcTreeDevice GetConnectedSlave(EcTreeDevice device, EcSlave.SlavePort.PortName portName)
        {
            var slave = device as EcSlave;
            if (slave != null && !slave.IsRootSlave)
            {
                var port = slave.Ports.FirstOrDefault(p => p.Name == portName);
                if (port != null && !port.IsOutput)
                {
                    return GetParentSlave(device);
                }
            }
            var entry = _entries.FirstOrDefault(e => IsChildOn(e, device, portName));
            return entry != null ? entry.Src : null;
        }

        /// <summary>
        /// True when the device belongs to a sub-tree whose head entry is of the given type.
        /// </summary>
        public bool IsSubTreeMember(EcTreeDevice device, EntryType type)
        {
            var entry = _entries.FirstOrDefault(e => e.Src == device);
            for (int i = 0; entry != null && i <= _entries.Count; i++)
            {
                if (entry.Type == type)
                {
                    return true;
                }
                if (!IsConnection(entry))
                {
                    return false;
                }
                var dst = entry.Dst;
                entry = _entries.FirstOrDefault(e => e.Src == dst);
            }
            return false;
        }

        /// <summary>
        /// The next free group id among the detached sub-trees of the given type (first value of
        /// their link data).
        /// </summary>
        public uint GenNextGroupId(EntryType type)
        {
            uint max = 0;
            foreach (var entry in _entries.Where(e => e.Type == type))
            {
                var data = entry.TypeDataAsUintArray;
                if (data.Length > 0 && data[0] != uint.MaxValue && data[0] > max)
                {
                    max = data[0];
                }
            }
            return max + 1;
        }

        #endregion

        #region Port compatibility

        public EcSlave.SlavePort.PortName FindCompatiblePort(EcTreeDevice src, EcTreeDevice dst, bool free)
        {
            return GetCompatiblePorts(src, dst, free).DefaultIfEmpty(EcSlave.SlavePort.PortName.EPortUndef).First();
        }

        /// <summary>
        /// The output ports of dst that match the input port of src; with free only those nothing
        /// else is connected to. The master offers its port B to a slave with an Ethernet input.
        /// </summary>
        public IEnumerable<EcSlave.SlavePort.PortName> GetCompatiblePorts(EcTreeDevice src, EcTreeDevice dst, bool free)
        {
            return GetCompatiblePorts(src, dst, free ? _entries : null);
        }

        private static List<EcSlave.SlavePort.PortName> GetCompatiblePorts(EcTreeDevice src, EcTreeDevice dst, List<Entry> used)
        {
            var result = new List<EcSlave.SlavePort.PortName>();
            var srcSlave = src as EcSlave;
            if (srcSlave == null || srcSlave.Ports == null)
            {
                return result;
            }
            var input = srcSlave.Ports.FirstOrDefault(p => !p.IsOutput);
            if (input == null)
            {
                return result;
            }
            var dstSlave = dst as EcSlave;
            if (dst is EcDevice || (dstSlave != null && dstSlave.IsRootSlave))
            {
                if (input.Type == EcSlave.SlavePort.PortType.EEthernet &&
                    (used == null || !used.Any(e => e.Src != src && e.Type == EntryType.EMaster)))
                {
                    result.Add(EcSlave.SlavePort.PortName.EPortB);
                }
                return result;
            }
            if (dstSlave == null || dstSlave.Ports == null)
            {
                return result;
            }
            foreach (var port in dstSlave.Ports.Where(p => p.IsOutput && p.Type == input.Type))
            {
                if (used == null || !used.Any(e => e.Src != src && IsChildOn(e, dst, port.Name)))
                {
                    result.Add(port.Name);
                }
            }
            return result;
        }

        public List<PortConnection> GetPossiblePortConnections(EcTreeDevice parentSlave, List<EcSlave> slaves, EcTree subTree, bool free)
        {
            var result = new List<PortConnection>();
            var head = subTree == null ? null : subTree.GetHeads().FirstOrDefault();
            if (head == null)
            {
                return result;
            }
            var members = new HashSet<EcTreeDevice>(subTree._entries.Select(e => e.Src));
            foreach (var portName in GetCompatiblePorts(head.Src, parentSlave, false))
            {
                var occupant = _entries.FirstOrDefault(e => !members.Contains(e.Src) && IsChildOn(e, parentSlave, portName));
                var connection = new PortConnection { InputPort = new Port { Slave = parentSlave, PortName = portName } };
                if (occupant == null)
                {
                    result.Add(connection);
                }
                else if (!free)
                {
                    connection.OutputPorts.AddRange(GetOutputPorts(subTree, occupant.Src));
                    if (connection.OutputPorts.Count > 0)
                    {
                        result.Add(connection);
                    }
                }
            }
            return result;
        }

        private static IEnumerable<Port> GetOutputPorts(EcTree subTree, EcTreeDevice occupant)
        {
            return subTree.SortedEntries.Select(e => e.Src).SelectMany(member =>
                GetCompatiblePorts(occupant, member, subTree._entries).Select(p => new Port { Slave = member, PortName = p }));
        }

        #endregion

        #region Sub-trees

        /// <summary>
        /// A sub-tree of the given entry and all entries below it (the same entry objects).
        /// </summary>
        public EcTree BuildSubTree(IEntry entry)
        {
            var head = GetEntry(entry);
            if (head == null)
            {
                return null;
            }
            var tree = new EcTree();
            var list = new List<IEntry>();
            AddSorted(head, list);
            tree._entries.AddRange(list.Cast<Entry>());
            return tree;
        }

        /// <summary>
        /// A detached copy of the entries of the given slaves; entries pointing out of the set become
        /// detached heads keeping their former parent and port. With singleRef exactly one head is
        /// allowed.
        /// </summary>
        public EcTree BuildSubTree(List<EcSlave> slaves, bool singleRef)
        {
            if (slaves == null || slaves.Count == 0)
            {
                SetLastErrCode(ETreeOpErrCode.EBuildSubTree);
                return null;
            }
            var members = new HashSet<EcTreeDevice>(slaves.Cast<EcTreeDevice>());
            var tree = new EcTree();
            foreach (var slave in slaves.Distinct())
            {
                var entry = _entries.FirstOrDefault(e => e.Src == slave);
                if (entry != null && members.Contains(entry.Dst))
                {
                    tree._entries.Add(entry.Copy());
                    continue;
                }
                var head = entry != null ? entry.Copy() : new Entry { Src = slave, Dst = slave.Device };
                Detach(head, GetRoot(head.Dst) ?? slave.Device, EntryType.EUnknown);
                tree._entries.Add(head);
            }
            if (singleRef && tree.GetHeads().Count() != 1)
            {
                SetLastErrCode(ETreeOpErrCode.EInvalidRefSlaveCount);
                return null;
            }
            return tree;
        }

        /// <summary>
        /// A sub-tree of slaves not yet connected: each slave is hung to the latest slave before it
        /// that has a matching free port. Null when a slave fits nowhere.
        /// </summary>
        public static EcTree BuildSubTreeOfSingleSlaves(List<EcSlave> slaves)
        {
            if (slaves == null || slaves.Count == 0)
            {
                return null;
            }
            var tree = new EcTree();
            var head = new Entry { Src = slaves[0], Dst = slaves[0].Device };
            Detach(head, slaves[0].Device, EntryType.EUnknown);
            tree._entries.Add(head);
            for (int i = 1; i < slaves.Count; i++)
            {
                bool added = false;
                for (int j = i - 1; j >= 0 && !added; j--)
                {
                    var ports = GetCompatiblePorts(slaves[i], slaves[j], tree._entries);
                    if (ports.Count > 0)
                    {
                        tree._entries.Add(CreateEntry(slaves[j], slaves[i], PortNameToPort(ports[0])));
                        added = true;
                    }
                }
                if (!added)
                {
                    return null;
                }
            }
            return tree;
        }

        /// <summary>
        /// Takes the given slaves out of the topology. The devices hanging below them from outside the
        /// set take the place of the sub-tree (when one fits there) or become disconnected. The head of
        /// the sub-tree stays in the tree as a detached entry of the given type keeping its former
        /// parent and port. Returns the sub-tree (the entries of the slaves), or null on error.
        /// </summary>
        public EcTree DisconnectSlaves(List<EcSlave> slaves, bool remove, EcSlave.SlavePort.PortName parentPort, EntryType type)
        {
            if (slaves == null || slaves.Count == 0)
            {
                SetLastErrCode(ETreeOpErrCode.EBuildSubTree);
                return null;
            }
            var members = new HashSet<EcTreeDevice>(slaves.Cast<EcTreeDevice>());
            var memberEntries = _entries.Where(e => members.Contains(e.Src)).ToList();
            if (!remove && memberEntries.Count != members.Count)
            {
                SetLastErrCode(ETreeOpErrCode.EBuildSubTree);
                return null;
            }
            var heads = memberEntries.Where(e => !members.Contains(e.Dst)).ToList();
            if (!remove && heads.Count != 1)
            {
                SetLastErrCode(ETreeOpErrCode.EInvalidRefSlaveCount);
                return null;
            }
            var outside = _entries.Where(e => members.Contains(e.Dst) && !members.Contains(e.Src)).ToList();
            if (parentPort != EcSlave.SlavePort.PortName.EPortUndef)
            {
                outside = outside.OrderBy(e => e.TypeDataAsUint == PortNameToPort(parentPort) ? 0 : 1).ToList();
            }
            if (!remove && outside.Count > 1)
            {
                SetLastErrCode(ETreeOpErrCode.EInvalidConnectionCount);
                return null;
            }

            var root = heads.Select(h => GetRoot(h.Dst)).FirstOrDefault(r => r != null) ?? slaves[0].Device;
            foreach (var head in heads)
            {
                // The first outside device below this head takes its place, when its input fits.
                var below = outside.Where(e => GetHeadOf(e.Dst, members) == head).ToList();
                var successor = below.FirstOrDefault();
                if (successor != null && IsConnection(head) &&
                    GetCompatiblePorts(successor.Src, head.Dst, null).Contains(PortNameFromPort(head.TypeDataAsUint)))
                {
                    successor.Dst = head.Dst;
                    successor.Type = head.Type;
                    successor.TypeData = head.TypeData;
                    below.Remove(successor);
                }
                foreach (var rest in below)
                {
                    Detach(rest, root, EntryType.EDisconnected);
                }
                Detach(head, root, type);
            }

            var tree = new EcTree();
            var sorted = new List<IEntry>();
            foreach (var head in heads)
            {
                AddSorted(head, sorted);
            }
            tree._entries.AddRange(sorted.Cast<Entry>());
            return tree;
        }

        /// <summary>
        /// Connects the sub-tree to the port of the parent (the first free matching one when the port
        /// is undefined). A device already connected there is moved to parentSlave2/parentPort2.
        /// Entries of the sub-tree not yet in this tree are added.
        /// </summary>
        public bool ConnectSubTree(EcTreeDevice parentSlave, EcTree subTree, EcSlave.SlavePort.PortName parentPort, EcTreeDevice parentSlave2, EcSlave.SlavePort.PortName parentPort2)
        {
            return Connect(parentSlave, subTree, parentPort, parentSlave2, parentPort2, false);
        }

        /// <summary>
        /// Like ConnectSubTree, but when the port is taken and no second parent is given, the device
        /// connected there is moved to the first matching free port of the sub-tree.
        /// </summary>
        public bool AutoConnectSubTree(EcTreeDevice parentSlave, EcTree subTree, EcSlave.SlavePort.PortName parentPort, EcTreeDevice parentSlave2, EcSlave.SlavePort.PortName parentPort2)
        {
            return Connect(parentSlave, subTree, parentPort, parentSlave2, parentPort2, true);
        }

        private bool Connect(EcTreeDevice parentSlave, EcTree subTree, EcSlave.SlavePort.PortName parentPort, EcTreeDevice parentSlave2, EcSlave.SlavePort.PortName parentPort2, bool auto)
        {
            if (parentSlave == null || subTree == null || subTree._entries.Count == 0)
            {
                SetLastErrCode(ETreeOpErrCode.EInvalidSubTree);
                return false;
            }
            var heads = subTree.GetHeads().ToList();
            if (heads.Count != 1)
            {
                SetLastErrCode(ETreeOpErrCode.EInvalidRefSlaveCount);
                return false;
            }
            var head = heads[0];
            var members = new HashSet<EcTreeDevice>(subTree._entries.Select(e => e.Src));
            if (members.Contains(parentSlave))
            {
                SetLastErrCode(ETreeOpErrCode.EInvalidSubTree);
                return false;
            }
            var parentAsSlave = parentSlave as EcSlave;
            if (parentAsSlave != null && parentAsSlave.IsRootSlave)
            {
                parentSlave = parentAsSlave.Device;
            }

            var ports = GetCompatiblePorts(head.Src, parentSlave, (List<Entry>)null);
            if (parentPort == EcSlave.SlavePort.PortName.EPortUndef)
            {
                var freePorts = GetCompatiblePorts(head.Src, parentSlave, _entries.Where(e => !members.Contains(e.Src)).ToList());
                parentPort = freePorts.Count > 0 ? freePorts[0] : (auto && ports.Count > 0 ? ports[0] : EcSlave.SlavePort.PortName.EPortUndef);
            }
            if (!ports.Contains(parentPort))
            {
                SetLastErrCode(ETreeOpErrCode.ENoCompatiblePortFound);
                return false;
            }

            var occupant = _entries.FirstOrDefault(e => !members.Contains(e.Src) && IsChildOn(e, parentSlave, parentPort));
            if (occupant != null)
            {
                if (parentSlave2 == null && auto)
                {
                    var output = GetOutputPorts(subTree, occupant.Src).LastOrDefault();
                    if (output != null)
                    {
                        parentSlave2 = output.Slave;
                        parentPort2 = output.PortName;
                    }
                }
                if (parentSlave2 == null || !members.Contains(parentSlave2) ||
                    !GetCompatiblePorts(occupant.Src, parentSlave2, subTree._entries).Contains(parentPort2))
                {
                    SetLastErrCode(ETreeOpErrCode.ENoCompatiblePortFound);
                    return false;
                }
            }

            foreach (var entry in subTree._entries)
            {
                if (_entries.Any(e => ReferenceEquals(e, entry)))
                {
                    continue;
                }
                _entries.RemoveAll(e => e.Src == entry.Src);
                _entries.Add(entry);
            }
            head.Dst = parentSlave;
            head.Type = parentSlave is EcDevice ? EntryType.EMaster : EntryType.ESlave;
            head.TypeDataAsUint = PortNameToPort(parentPort);
            if (occupant != null)
            {
                occupant.Dst = parentSlave2;
                occupant.Type = EntryType.ESlave;
                occupant.TypeDataAsUint = PortNameToPort(parentPort2);
            }
            return true;
        }

        #endregion

        #region Helpers

        private static bool IsConnection(IEntry entry)
        {
            return entry.Type == EntryType.EMaster || entry.Type == EntryType.ESlave;
        }

        /// <summary>
        /// True when the entry connects a device to the given port of dst (any port of the master).
        /// </summary>
        private static bool IsChildOn(Entry entry, EcTreeDevice dst, EcSlave.SlavePort.PortName portName)
        {
            if (!IsConnection(entry))
            {
                return false;
            }
            var dstSlave = dst as EcSlave;
            if (dst is EcDevice || (dstSlave != null && dstSlave.IsRootSlave))
            {
                return entry.Type == EntryType.EMaster;
            }
            return entry.Dst == dst && entry.TypeDataAsUint == PortNameToPort(portName);
        }

        private static Entry CreateEntry(EcTreeDevice dst, EcTreeDevice src, uint typeData)
        {
            var entry = new Entry { Dst = dst, Src = src, Type = dst is EcDevice ? EntryType.EMaster : EntryType.ESlave };
            entry.TypeDataAsUint = typeData;
            return entry;
        }

        /// <summary>
        /// Makes the entry a detached head below the root, keeping the former parent and port.
        /// </summary>
        private static void Detach(Entry entry, EcTreeDevice root, EntryType type)
        {
            uint formerParent = uint.MaxValue;
            uint formerPort = uint.MaxValue;
            if (IsConnection(entry))
            {
                formerParent = entry.Dst != null ? entry.Dst.UniqueId : uint.MaxValue;
                formerPort = entry.TypeDataAsUint;
            }
            else if (!string.IsNullOrEmpty(entry.TypeData))
            {
                var data = entry.TypeDataAsUintArray;
                if (data.Length >= 3)
                {
                    formerParent = data[1];
                    formerPort = data[2];
                }
            }
            entry.Dst = root;
            entry.Type = type;
            entry.TypeDataAsUintArray = new uint[] { 0, formerParent, formerPort };
        }

        private IEnumerable<Entry> GetHeads()
        {
            var srcs = new HashSet<EcTreeDevice>(_entries.Select(e => e.Src));
            return _entries.Where(e => e.Dst == null || !srcs.Contains(e.Dst));
        }

        /// <summary>
        /// The topmost device above the given one (the device or gateway the tree belongs to).
        /// </summary>
        private EcTreeDevice GetRoot(EcTreeDevice device)
        {
            for (int i = 0; device != null && i <= _entries.Count; i++)
            {
                var entry = _entries.FirstOrDefault(e => e.Src == device);
                if (entry == null)
                {
                    return device;
                }
                device = entry.Dst;
            }
            return device;
        }

        /// <summary>
        /// The entry of the member at the top of the chain of members the device belongs to.
        /// </summary>
        private Entry GetHeadOf(EcTreeDevice device, HashSet<EcTreeDevice> members)
        {
            Entry head = null;
            for (int i = 0; device != null && members.Contains(device) && i <= _entries.Count; i++)
            {
                head = _entries.FirstOrDefault(e => e.Src == device);
                device = head != null ? head.Dst : null;
            }
            return head;
        }

        private void AddSorted(Entry entry, List<IEntry> sorted)
        {
            if (sorted.Contains(entry))
            {
                return;
            }
            sorted.Add(entry);
            foreach (var child in _entries.Where(e => e.Dst == entry.Src && e.Src != entry.Src).ToList())
            {
                AddSorted(child, sorted);
            }
        }

        #endregion
    }
}
