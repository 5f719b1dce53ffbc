using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using App.Engine;
using App.Outline;
using EcEniEngine;
using Topology;
using static SeldaLor.UpgradeV30.SeldaLor.UpgradeV15.EcConfiguration;
using ChangeKind = Topology.ChangeLog.ChangeKind;
using ChangeRecord = Topology.ChangeLog.ChangeRecord;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    /// <summary>
    /// The engine network of a device of the format below 15, built from the device's change log:
    /// every record is applied to the ENI slaves of the device's session in log order. The slaves
    /// keep the unique ids the records give them.
    /// </summary>
    internal class EniDocument
    {
        private readonly EcDevice device;
        /// <summary>
        /// Each slave made from records, with the unique id its record gave it.
        /// </summary>
        private readonly Dictionary<EcEniSlave, uint> slaveIds = new Dictionary<EcEniSlave, uint>();
        private readonly List<KeyValue<uint, List<KeyValue<string, string>>>> generalProperties = new List<KeyValue<uint, List<KeyValue<string, string>>>>();
        private readonly List<DisabledSlaveGroup> disabledGroups = new List<DisabledSlaveGroup>();
        /// <summary>
        /// The records applied so far, in log order; Rebuild compares them by reference with the
        /// start of the log.
        /// </summary>
        private readonly List<ChangeRecord> applied = new List<ChangeRecord>();
        /// <summary>
        /// Code123 records whose PDO entry did not exist when they were applied.
        /// </summary>
        private readonly List<ChangeRecord> pendingNames = new List<ChangeRecord>();

        public EniDocument(EcDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// A disabled slave with the slaves below it, kept out of the topology.
        /// </summary>
        internal class DisabledSlaveGroup
        {
            /// <summary>
            /// Each Key is the unique slave id.
            /// </summary>
            private readonly List<KeyValuePair<uint, EcEniSlave>> children = new List<KeyValuePair<uint, EcEniSlave>>();

            public DisabledSlaveGroup(KeyValuePair<uint, EcEniSlave> head)
            {
                Head = head;
            }

            private KeyValuePair<uint, EcEniSlave> Head { get; set; }

            public KeyValuePair<uint, EcEniSlave> GetHead() { return Head; }

            /// <summary>
            /// Returns the list itself, not a copy.
            /// </summary>
            public List<KeyValuePair<uint, EcEniSlave>> GetChildren() { return children; }
        }

        /// <summary>
        /// Returns the map itself, not a copy.
        /// </summary>
        public Dictionary<EcEniSlave, uint> GetSlaveIds() { return slaveIds; }

        /// <summary>
        /// The custom properties of slaves not created yet, by unique slave id.
        /// </summary>
        public List<KeyValue<uint, List<KeyValue<string, string>>>> GetGeneralProperties() { return generalProperties; }

        public List<DisabledSlaveGroup> GetDisabledSlaveGroups() { return disabledGroups; }

        /// <summary>
        /// True while custom variable names wait for a PDO entry they can be given to.
        /// </summary>
        public bool ContainsNameOnlyProcessVariableData() { return pendingNames.Count > 0; }

        private CoreSession Session
        {
            get { return device.GetEniEngine(); }
        }

        private ConfigHandle Network
        {
            get { return device.GetEniSlaveLocator(); }
        }

        /// <summary>
        /// Applies the records added since the last call. The whole log is applied again to an
        /// empty network when force is set or when records before them were replaced or removed.
        /// </summary>
        public bool Rebuild(bool force)
        {
            List<ChangeRecord> commands = device.GetChangeLog().Commands;
            // The log may only have grown since the last call. Every record applied so far must
            // still sit at its index, compared by reference, so an equal but replaced record
            // counts as a change. The && keeps commands[index] in range. Example: with 3 applied
            // and the log now holding the same 3 plus 2 more, start is 3 and only the 2 new ones
            // run; a log of 2 records forces a full replay.
            bool unchangedPrefix = applied.Count <= commands.Count && applied.Select((record, index) => ReferenceEquals(record, commands[index])).All(same => same);
            int start = applied.Count;
            if (force || !unchangedPrefix)
            {
                Reset();
                start = 0;
            }

            // ToList takes a copy, so records added to the log while these are applied wait for
            // the next call.
            foreach (ChangeRecord record in commands.Skip(start).ToList())
            {
                Apply(record);
                // A record counts as applied even when Apply ignored it, e.g. for an unknown slave
                // id, so it is not retried on the next call.
                applied.Add(record);
            }

            // Names recorded before their PDO entry existed are retried after every batch, since a
            // later record may add the entry. Iterating a copy lets matched records be removed
            // from pendingNames inside the loop.
            foreach (ChangeRecord record in pendingNames.ToList())
            {
                if (ApplyVariableName(device.GetChangeLog().GetValues(record)))
                {
                    pendingNames.Remove(record);
                }
            }

            // Runs on every call, also when no record was new.
            Network.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// Writes the records that rebuild the slaves of network in this device: each slave is
        /// added below its parent with the ESI data the session cached for it, then given its
        /// address and name. The slaves of network were cached in the order of network.GetSlaves(),
        /// with the addresses 1, 2, 3 ...
        /// </summary>
        public bool SetupEniCfgSlavePreparation(ConfigHandle network, bool skipUpdateDependencies)
        {
            if (network == null)
            {
                // No records are written for a missing network.
                return false;
            }

            var ids = new Dictionary<EcEniSlave, uint>();
            List<EcEniSlave> slaves = network.GetSlaves();
            for (int i = 0; i < slaves.Count; i++)
            {
                EcEniSlave slave = slaves[i];
                // The cache is paired with the slaves by position: the slave at index i goes with
                // the cached entry at address i + 1, e.g. the third slave with address 3. A slave
                // without such an entry gets no records.
                EcEniSlave cached = Session.EsiSlaveCache.Get().FirstOrDefault(item => item.Address == (uint)(i + 1));
                if (cached == null)
                {
                    continue;
                }

                // A cached entry without a unique id gets one here, so the Code31 record carries a
                // non-zero id and CreateSlave finds the entry again when the log is applied.
                if (cached.UniqueId == 0)
                {
                    cached.UniqueId = Session.EsiSlaveCache.NextUniqueId;
                }

                uint parentId = 0;
                uint port = unchecked((uint)EcEniSlave.SlavePort.PortName.EPortUndef);
                EcEniSlave parent = slave.Parent;
                // A root parent stays at id 0, which FindSlave turns into the root. A parent that
                // got no records, or that comes later in GetSlaves, also gives 0, so the slave is
                // then attached below the root.
                if (parent != null && !parent.IsRootSlave)
                {
                    if (!ids.TryGetValue(parent, out parentId))
                    {
                        parentId = 0;
                    }
                }

                if (parent != null)
                {
                    // The port is the parent's port connected to this slave; without one it stays
                    // EPortUndef.
                    EcEniSlave.SlavePort parentPort = parent.Ports.FirstOrDefault(item => item.ConnectedSlave == slave);
                    if (parentPort != null)
                    {
                        port = (uint)parentPort.Name;
                    }
                }

                uint id = device.NextUniqueSlaveId;
                // Each slave must appear once in GetSlaves, as Dictionary.Add throws on a second
                // one.
                ids.Add(slave, id);
                // Seven values, so AttachSlave reads the cached unique id at index 6. Address and
                // name follow as separate records for the new id.
                device.GetChangeLog().AddValues(ChangeKind.Code31, new object[] { parentId, port, id, slave.VendorId, slave.ProductCode, slave.RevisionNo, cached.UniqueId });
                // The address written is the slave's own, not the i + 1 used to find the cache
                // entry.
                device.GetChangeLog().AddValues(ChangeKind.Code121, new object[] { id, slave.Address });
                device.GetChangeLog().AddValues(ChangeKind.Code120, new object[] { id, slave.Name });
            }

            // Returns the result of the device's dependency update unless that update is skipped.
            if (!skipUpdateDependencies)
            {
                return device.UpdateDependencies(false);
            }

            return true;
        }

        private void Reset()
        {
            // slaveIds is filled only by CreateSlave and CopySlave. The list is taken before Clear
            // so those slaves can be removed from the network first.
            List<EcEniSlave> slaves = slaveIds.Keys.ToList();
            Network.RemoveSlaves(slaves, true);
            slaveIds.Clear();
            Network.Groups.Clear();
            Network.GetTopo().GetOtherPins().Clear();
            Network.GetTrace().GetMonitorSubscriptions().Clear();
            disabledGroups.Clear();
            // Clearing applied makes Rebuild replay from index 0. pendingNames goes too, since the
            // records holding those names are replayed.
            applied.Clear();
            pendingNames.Clear();
        }

        private EcEniSlave FindSlave(uint id)
        {
            // Id 0 names the root slave, so records can give the root as a parent.
            if (id == 0)
            {
                return Network.GetRootEniSlave();
            }

            // Linear search by value; when no slave has the id, the default pair gives a null Key.
            return slaveIds.FirstOrDefault(pair => pair.Value == id).Key;
        }

        private EcEniSlave FindSlaveByAddress(uint address)
        {
            // With duplicate addresses, the first slave in network order wins.
            return Network.GetSlaves().FirstOrDefault(slave => slave.Address == address);
        }

        /// <summary>
        /// A new ENI slave from the session's ESI data: the cached entry with the unique id when
        /// one is given, otherwise the one for the identity.
        /// </summary>
        private EcEniSlave CreateSlave(uint id, uint vendorId, uint productCode, uint revisionNo, uint esiId)
        {
            EcEniSlave slave = null;
            // An esi id of 0 means no cached entry. A cached entry that is not found also falls
            // back to creating a slave for the identity.
            if (esiId != 0)
            {
                slave = Session.EsiSlaveCache.FindEsiSlaveById(esiId);
            }

            if (slave == null)
            {
                slave = Session.CreateEsiSlave(vendorId, productCode, revisionNo);
            }

            // When neither source gives a slave, no id is registered and the caller skips the
            // record.
            if (slave == null)
            {
                return null;
            }

            // The slave is registered before it is placed, so a slave whose parent is missing
            // still exists and keeps its id, just without a position in the tree.
            Network.AddSlave(slave, true);
            slaveIds[slave] = id;
            // Keeps the device's id counter in step with the ids taken from the log.
            device.SyncUniqueSlaveIdCounter(id);
            return slave;
        }

        private static EcEniSlave.SlavePort.PortName ToPortName(object port)
        {
            // The value may be boxed as any integer type, which Convert.ToUInt32 reads. The cast
            // through int turns the uint written with unchecked in SetupEniCfgSlavePreparation
            // back into the enum.
            return (EcEniSlave.SlavePort.PortName)(int)Convert.ToUInt32(port);
        }

        private void Apply(ChangeRecord record)
        {
            // Values come from the record itself, otherwise from the change log when the record
            // holds arguments; with neither, the array is empty.
            object[] values = record.Values ?? (record.Args != null ? device.GetChangeLog().GetValues(record) : new object[0]);
            switch (record.Operation)
            {
                case ChangeKind.Code3:
                    AddGroup((EcDeviceCfgGroups.Group)values[0]);
                    break;
                case ChangeKind.Code4:
                    RemoveGroup((EcDeviceCfgGroups.Group)values[0]);
                    break;
                case ChangeKind.Code5:
                    // An edit replaces the group whose head is the first member's slave with one
                    // built from the new values.
                    RemoveGroup((EcDeviceCfgGroups.Group)values[0]);
                    AddGroup((EcDeviceCfgGroups.Group)values[0]);
                    break;
                case ChangeKind.Code6:
                    WithSlave(values, slave => slave.MoveHcGroupToEnd((bool)values[1]));
                    break;
                case ChangeKind.Code7:
                    WithSlave(values, slave => slave.RemoveHcGroup(false));
                    break;
                case ChangeKind.Code8:
                case ChangeKind.Code9:
                case ChangeKind.Code20:
                case ChangeKind.Code31:
                case ChangeKind.Code37:
                    AttachSlave(values, false);
                    break;
                case ChangeKind.Code10:
                case ChangeKind.Code32:
                    AttachSlave(values, true);
                    break;
                case ChangeKind.Code12:
                case ChangeKind.Code36:
                    InsertSlaveBefore(values);
                    break;
                case ChangeKind.Code11:
                    // Removes every slave made from records but leaves groups, copy links and
                    // trace subscriptions in place.
                    Network.RemoveSlaves(slaveIds.Keys.ToList(), true);
                    slaveIds.Clear();
                    disabledGroups.Clear();
                    break;
                case ChangeKind.Code13:
                case ChangeKind.Code27:
                    CopySlave(record.Operation, values);
                    break;
                case ChangeKind.Code30:
                case ChangeKind.Code33:
                    AddStoredSlave(record.Operation, values);
                    break;
                case ChangeKind.Code14:
                    MoveSlave(values);
                    break;
                case ChangeKind.Code17:
                    DisableSlave(values);
                    break;
                case ChangeKind.Code18:
                    EnableSlave(values);
                    break;
                case ChangeKind.Code19:
                    RebuildTree((EcDevice.DeviceTree)values[0]);
                    break;
                case ChangeKind.Code22:
                    ApplySettings((EcDeviceCfgSettings.DeviceSettings)values[0]);
                    break;
                case ChangeKind.Code23:
                    Network.GetTrace().GetMonitorSubscriptions().Add(EcDeviceCfgTraceData.ToEntry((EcDeviceCfgTraceData.Variable)values[0]));
                    break;
                case ChangeKind.Code24:
                    EditTraceVariable((EcDeviceCfgTraceData.Variable)values[0]);
                    break;
                case ChangeKind.Code25:
                    MoveTraceVariable((EcDeviceCfgTraceData.Variable)values[0], (int)values[1]);
                    break;
                case ChangeKind.Code26:
                    RemoveTraceVariable((EcDeviceCfgTraceData.Variable)values[0]);
                    break;
                case ChangeKind.Code34:
                    AddCopyLink(values);
                    break;
                case ChangeKind.Code35:
                    RemoveCopyLink(values);
                    break;
                default:
                    // Only kinds ordered above Code101 are slave records; every other kind not
                    // listed is ignored.
                    if (record.Operation > ChangeKind.Code101)
                    {
                        ApplySlaveRecord(record, values);
                    }
                    break;
            }
        }

        private void WithSlave(object[] values, Action<EcEniSlave> action)
        {
            // The (uint) cast is an unboxing: the value must be boxed as uint, and a boxed int
            // throws InvalidCastException. The same holds for every uint value read from records
            // here.
            EcEniSlave slave = FindSlave((uint)values[0]);
            if (slave != null)
            {
                action(slave);
            }
        }

        #region Topology

        /// <summary>
        /// Values: parent id, port, new id, vendor id, product code, revision and, for the kinds
        /// with a cached ESI entry, its unique id.
        /// </summary>
        private void AttachSlave(object[] values, bool insertAfter)
        {
            EcEniSlave parent = FindSlave((uint)values[0]);
            EcEniSlave.SlavePort.PortName port = ToPortName(values[1]);
            // The seventh value is optional; without it CreateSlave goes by the identity alone.
            uint esiId = values.Length > 6 ? (uint)values[6] : 0u;
            EcEniSlave slave = CreateSlave((uint)values[2], (uint)values[3], (uint)values[4], (uint)values[5], esiId);
            // The slave is already in the network and keeps its id when the parent is missing.
            if (parent == null || slave == null)
            {
                return;
            }

            if (insertAfter)
            {
                parent.InsertAfterSlave(slave, port, true);
            }
            else
            {
                parent.AppendSlave(slave, port);
            }
        }

        /// <summary>
        /// Values: id of the slave the new one goes before, new id, vendor id, product code,
        /// revision and, optionally, the unique id of the cached ESI entry.
        /// </summary>
        private void InsertSlaveBefore(object[] values)
        {
            EcEniSlave target = FindSlave((uint)values[0]);
            uint esiId = values.Length > 5 ? (uint)values[5] : 0u;
            EcEniSlave slave = CreateSlave((uint)values[1], (uint)values[2], (uint)values[3], (uint)values[4], esiId);
            if (target != null && slave != null)
            {
                target.InsertSlaveBefore(slave);
            }
        }

        /// <summary>
        /// Values: parent id, source slave id, new id, insert, device index, the stored
        /// configuration (its bytes, or its id in the configuration store; none means this device)
        /// and the port.
        /// </summary>
        private void CopySlave(ChangeKind kind, object[] values)
        {
            // Records with fewer than six values are ignored.
            if (values.Length < 6)
            {
                return;
            }

            uint sourceId = (uint)values[1];
            EcEniSlave source = null;
            EcConfiguration storedCfg = null;
            // Code13 carries the stored configuration as bytes, where null or empty means this
            // device. Code27 carries its id in the configuration store, where 0 means this device.
            if (kind == ChangeKind.Code13)
            {
                byte[] data = values[5] as byte[];
                if (data != null && data.Length != 0)
                {
                    storedCfg = EcConfiguration.LoadConfigurationForRead(data);
                }
            }
            else if ((uint)values[5] != 0u)
            {
                storedCfg = device.GetConfigurationStore().LoadConfiguration((uint)values[5]);
            }

            if (storedCfg != null)
            {
                int deviceIndex = (int)values[4];
                // A device index outside the stored configuration leaves no source, and the record
                // is ignored.
                if (deviceIndex >= 0 && deviceIndex < storedCfg.Devices.Count)
                {
                    // The source is found by its unique slave id inside the stored device, not in
                    // this network.
                    EcSlave stored = storedCfg.Devices[deviceIndex].Slaves.FirstOrDefault(item => item.UniqueSlaveId == sourceId);
                    source = stored != null ? stored.GetEniSlave() : null;
                }
            }
            else
            {
                source = FindSlave(sourceId);
            }

            if (source == null)
            {
                return;
            }

            EcEniSlave slave = source.Copy();
            // The copy is registered under the new id from the record before it is placed, so it
            // stays in the network even if the parent id is not found.
            slave.ResetCopySlave();
            Network.AddSlave(slave, true);
            slaveIds[slave] = (uint)values[2];
            device.SyncUniqueSlaveIdCounter((uint)values[2]);
            // The port is optional; without it the copy is appended at an undefined port.
            EcEniSlave.SlavePort.PortName port = values.Length > 6 ? ToPortName(values[6]) : EcEniSlave.SlavePort.PortName.EPortUndef;
            Place(FindSlave((uint)values[0]), slave, (bool)values[3], port);
        }

        /// <summary>
        /// Values: parent id, new id, insert, vendor id, product code, revision, (unique id of the
        /// cached ESI entry,) port.
        /// </summary>
        private void AddStoredSlave(ChangeKind kind, object[] values)
        {
            // Code33 adds the cached ESI unique id at index 6, which moves the port from index 6
            // to 7.
            bool withEsiId = kind == ChangeKind.Code33;
            uint esiId = withEsiId ? (uint)values[6] : 0u;
            EcEniSlave.SlavePort.PortName port = ToPortName(values[withEsiId ? 7 : 6]);
            EcEniSlave slave = CreateSlave((uint)values[1], (uint)values[3], (uint)values[4], (uint)values[5], esiId);
            if (slave != null)
            {
                Place(FindSlave((uint)values[0]), slave, (bool)values[2], port);
            }
        }

        private static void Place(EcEniSlave parent, EcEniSlave slave, bool insert, EcEniSlave.SlavePort.PortName port)
        {
            // A missing parent leaves the slave in the network without a place in the tree.
            if (parent == null)
            {
                return;
            }

            // The slave goes before the parent only when insert is set, the parent is not the root
            // and the call with true returns true. In every other case it is appended at port.
            if (insert && !parent.IsRootSlave && parent.InsertSlaveBefore(slave, true))
            {
                parent.InsertSlaveBefore(slave);
            }
            else
            {
                parent.AppendSlave(slave, port);
            }
        }

        /// <summary>
        /// Values: id of the slave to move, id of the target, insert before the target.
        /// </summary>
        private void MoveSlave(object[] values)
        {
            EcEniSlave slave = FindSlave((uint)values[0]);
            EcEniSlave target = FindSlave((uint)values[1]);
            if (slave != null && target != null)
            {
                slave.MoveSlave(target, (bool)values[2], true);
            }
        }

        /// <summary>
        /// Takes the slave and the slaves below it out of the topology.
        /// </summary>
        private void DisableSlave(object[] values)
        {
            EcEniSlave slave = FindSlave((uint)values[0]);
            // The root cannot be disabled.
            if (slave == null || slave.IsRootSlave)
            {
                return;
            }

            // The group keeps the unique ids so EnableSlave can find it by the head's id. The
            // slaves stay in slaveIds, so records still reach them while disabled.
            var group = new DisabledSlaveGroup(new KeyValuePair<uint, EcEniSlave>(slaveIds[slave], slave));
            var children = new List<EcEniSlave>();
            // The children are collected while the slave is still attached. The slave itself and
            // slaves without an id are left out.
            slave.CollectChildren(children);
            foreach (EcEniSlave child in children.Where(item => item != slave && slaveIds.ContainsKey(item)))
            {
                group.GetChildren().Add(new KeyValuePair<uint, EcEniSlave>(slaveIds[child], child));
            }

            Detach(slave);
            disabledGroups.Add(group);
        }

        /// <summary>
        /// Plugs a disabled slave (with the slaves below it) into the first slave with a free
        /// port that fits.
        /// </summary>
        private void EnableSlave(object[] values)
        {
            DisabledSlaveGroup group = disabledGroups.FirstOrDefault(item => item.GetHead().Key == (uint)values[0]);
            if (group == null)
            {
                return;
            }

            EcEniSlave parent;
            EcEniSlave.SlavePort.PortName port;
            // When no slave has a free fitting port, the group stays disabled and a later record
            // can try again.
            if (ConfigHandle.FindSlavePortForConnect(Network.AllSlaves, group.GetHead().Value, false, out parent, out port))
            {
                parent.AppendSlave(group.GetHead().Value, port);
                disabledGroups.Remove(group);
            }
        }

        private static void Detach(EcEniSlave slave)
        {
            App.Upgrade.IPhysicalNode node = slave.GetPhysicalNode();
            // A slave without a parent node is left as it is.
            if (node != null && node.GetParentNode() != null)
            {
                node.GetParentNode().DetachNode(node);
            }
        }

        /// <summary>
        /// Links every slave of the tree to the parent (by address) and port it names.
        /// </summary>
        private void RebuildTree(EcDevice.DeviceTree tree)
        {
            // The tree names slaves by address, not by unique id, so earlier records must already
            // have set the addresses.
            foreach (EcDevice.DeviceTree.Entry entry in tree.Entries)
            {
                EcEniSlave slave = FindSlaveByAddress(entry.Slave);
                if (slave == null)
                {
                    continue;
                }

                // Every listed slave is detached first; one whose parent is not found stays
                // detached.
                Detach(slave);
                if (entry.Type == EcDevice.DeviceTree.EntryType.EHcSlave)
                {
                    // A hot connect slave is kept detached from any parent.
                    slave.AddAsDetachedHcNode();
                    continue;
                }

                // A master entry hangs the slave directly below the root.
                EcEniSlave parent = entry.Type == EcDevice.DeviceTree.EntryType.EMaster ? Network.GetRootEniSlave() : FindSlaveByAddress(entry.ParentSlave);
                if (parent != null)
                {
                    parent.AppendSlave(slave, EcEniSlave.SlavePort.ParseShortName(entry.ParentPort));
                }
            }
        }

        #endregion

        #region Device settings, groups, links and trace

        private void AddGroup(EcDeviceCfgGroups.Group group)
        {
            // Ids that name no slave are dropped, and the first slave found becomes the head.
            // Example: members 5, 9, 12 with 9 unknown give head 5, Members [12] and MemberCount
            // 2.
            List<EcEniSlave> members = group.Members.Select(FindSlave).Where(slave => slave != null).ToList();
            if (members.Count == 0)
            {
                return;
            }

            var eniGroup = new ConfigHandle.EniGroup();
            eniGroup.Head = members[0];
            eniGroup.Members.AddRange(members.Skip(1));
            // MemberCount includes the head.
            eniGroup.MemberCount = (uint)members.Count;
            eniGroup.PinGroup = group.PinGroup;
            eniGroup.PdiInOffset = group.PdiInOffset;
            eniGroup.PdiOutOffset = group.PdiOutOffset;
            eniGroup.HcIdent = group.HcIdentificationValue;
            eniGroup.Name = group.HcGroupName;
            Network.AddGroup(eniGroup, true);
        }

        private void RemoveGroup(EcDeviceCfgGroups.Group group)
        {
            EcEniSlave head = group.Members.Count > 0 ? FindSlave(group.Members[0]) : null;
            // Groups are matched by head only, and the head is found from the first member id.
            Network.Groups.RemoveAll(item => item.Head == head);
        }

        private void ApplySettings(EcDeviceCfgSettings.DeviceSettings settings)
        {
            ConfigHandle.EniSettings eniSettings = Network.GetSettings();
            eniSettings.SetCycleTime(settings.CycleTimeUs);
            eniSettings.SetInitCmdRetries(settings.InitCmdsRetries);
            eniSettings.SetLocalEniFile(settings.LocalEniFile);
            eniSettings.SetDcMode((ConfigHandle.MasterDcMode)settings.DcMode);
            eniSettings.SetContinuousRunTimeMeasuring(settings.ContinuousRunTimeMeasuring);
            eniSettings.SetSyncWindowMonitoring(settings.SyncWindowMonitoring);
            eniSettings.SetSystemTime64Bit(settings.SystemTime64Bit);
            eniSettings.SetExternalSyncSlaveAddress(settings.ExternalSyncSlaveAddress);
            eniSettings.SetSourceMacAddress(settings.SourceMacAddress);
            // A reference clock of 0, or an address no slave has, means none.
            eniSettings.ReferenceClock = settings.ReferenceClock == 0 ? null : FindSlaveByAddress(settings.ReferenceClock);
            // Parameters and tasks are replaced as a whole, not merged.
            eniSettings.GetParameters().Clear();
            eniSettings.GetParameters().AddRange(settings.MasterProperties.Select(property => new ConfigHandle.MasterSettings.MasterParameter { Name = property.Name, Value = property.Value }));
            eniSettings.GetTasks().Clear();
            eniSettings.GetTasks().AddRange(settings.CyclicTasks.Select(EcDeviceCfgSettings.ToEniTask));
            Network.SetMasterSettings(eniSettings, true);
        }

        /// <summary>
        /// Values: source id, destination id, source and destination bit offset (relative to the
        /// slaves' process data), bit size, read only.
        /// </summary>
        private void AddCopyLink(object[] values)
        {
            EcEniSlave src = FindSlave((uint)values[0]);
            EcEniSlave dst = FindSlave((uint)values[1]);
            if (src != null && dst != null)
            {
                Network.GetTopo().Add(src, dst, (uint)values[2], (uint)values[3], (uint)values[4], (bool)values[5], true);
            }
        }

        /// <summary>
        /// Values: source id, source bit offset.
        /// </summary>
        private void RemoveCopyLink(object[] values)
        {
            EcEniSlave src = FindSlave((uint)values[0]);
            if (src != null)
            {
                // Links are matched by the source slave's current address and the source bit
                // offset, and every match is removed.
                Network.GetTopo().GetOtherPins().RemoveAll(link => link.Source.Index == src.Address && link.Source.SubIndex == (uint)values[1]);
            }
        }

        private void EditTraceVariable(EcDeviceCfgTraceData.Variable variable)
        {
            App.Engine.Tracing.VariableRecord entry = EcDeviceCfgTraceData.FindEntry(Network, variable);
            if (entry != null)
            {
                entry.Name = variable.Name;
                entry.BitSize = variable.BitSize;
                entry.DataType = variable.DataType;
            }
        }

        private void MoveTraceVariable(EcDeviceCfgTraceData.Variable variable, int step)
        {
            App.Engine.Tracing.VariableRecord entry = EcDeviceCfgTraceData.FindEntry(Network, variable);
            if (entry != null)
            {
                // Moves by step from the entry's current index.
                Network.GetTrace().TryMoveMonitorSubscription(Network.GetTrace().GetMonitorSubscriptions().IndexOf(entry), step, false);
            }
        }

        private void RemoveTraceVariable(EcDeviceCfgTraceData.Variable variable)
        {
            App.Engine.Tracing.VariableRecord entry = EcDeviceCfgTraceData.FindEntry(Network, variable);
            if (entry != null)
            {
                Network.GetTrace().GetMonitorSubscriptions().Remove(entry);
            }
        }

        #endregion

        #region Slave records

        /// <summary>
        /// Applies a record of one slave; its first value is the slave's unique id.
        /// </summary>
        private void ApplySlaveRecord(ChangeRecord record, object[] values)
        {
            EcEniSlave slave = FindSlave((uint)values[0]);
            // Records for an unknown or removed slave id are ignored.
            if (slave == null)
            {
                return;
            }

            switch (record.Operation)
            {
                case ChangeKind.Code102:
                    var aoe = (EcSlaveCfgAoe.AoeSettings)values[1];
                    slave.AoeData.Settings.NetId = aoe.NetId;
                    // Only the net id fields are taken from the record; the other AoE settings
                    // keep their values.
                    slave.AoeData.Settings.UserdefinedNetId = aoe.UserdefinedNetId;
                    slave.AoeData.Write(slave.AoeData.Settings);
                    break;
                case ChangeKind.Code103:
                    slave.AoeData.AddInitCmd(EcSlaveCfgAoe.ToEniInitCmd((EcSlaveCfgAoe.InitCmd)values[1]));
                    break;
                case ChangeKind.Code104:
                    EditAoeInitCmd(slave, (EcSlaveCfgAoe.InitCmd)values[1]);
                    break;
                case ChangeKind.Code105:
                    var movedAoe = EcSlaveCfgAoe.FindEniInitCmd(slave, (EcSlaveCfgAoe.InitCmd)values[1]);
                    if (movedAoe != null)
                    {
                        slave.AoeData.MoveInitCmd(movedAoe, (int)values[2]);
                    }
                    break;
                case ChangeKind.Code114:
                    var removedAoe = EcSlaveCfgAoe.FindEniInitCmd(slave, (EcSlaveCfgAoe.InitCmd)values[1]);
                    if (removedAoe != null)
                    {
                        slave.AoeData.RemoveInitCmd(removedAoe);
                    }
                    break;
                case ChangeKind.Code106:
                    var addedPdo = (EcSlaveCfgPdo.Pdo)values[1];
                    slave.PdosData.Add(EcSlaveCfgPdo.ToEniPdo(addedPdo), addedPdo.Excluded, EcSlaveCfgPdo.ToEniPdoEntry(addedPdo.PdoEntries), addedPdo.IsOutput, true);
                    break;
                case ChangeKind.Code107:
                    var writtenPdo = (EcSlaveCfgPdo.Pdo)values[1];
                    slave.PdosData.Write(EcSlaveCfgPdo.ToEniPdo(writtenPdo), writtenPdo.Excluded, EcSlaveCfgPdo.ToEniPdoEntry(writtenPdo.PdoEntries), true);
                    break;
                case ChangeKind.Code108:
                    var deletedPdo = (EcSlaveCfgPdo.Pdo)values[1];
                    var eniDeleted = FindPdo(slave, deletedPdo.Index, deletedPdo.IsOutput);
                    if (eniDeleted != null)
                    {
                        slave.PdosData.Delete(eniDeleted);
                    }
                    break;
                case ChangeKind.Code109:
                    slave.PdosData.ClearPdos(false, true);
                    slave.PdosData.ClearPdos(true, true);
                    break;
                case ChangeKind.Code110:
                    var assigned = FindPdo(slave, (uint)values[1], (bool)values[2]);
                    if (assigned != null)
                    {
                        slave.PdosData.ChangeAssignment(assigned, (bool)values[3], false);
                    }
                    break;
                case ChangeKind.Code111:
                    var moved = FindPdo(slave, (uint)values[1], (bool)values[2]);
                    if (moved != null)
                    {
                        slave.PdosData.MovePdo(moved, (int)values[3], false);
                    }
                    break;
                case ChangeKind.Code112:
                    int suIdx = (int)values[1];
                    var su = (EcSlaveCfgPdo.SyncUnit)values[2];
                    // An index outside the slave's sync units leaves them unchanged.
                    if (suIdx >= 0 && suIdx < slave.PdosData.SyncUnits.Count)
                    {
                        EcEniSlavePdo.SyncUnit eniSu = slave.PdosData.SyncUnits[suIdx];
                        eniSu.Content = su.Content;
                        eniSu.CyclicTaskIdx = su.CyclicTaskIdx;
                        slave.PdosData.UpdateSyncUnit(eniSu, true);
                    }
                    break;
                case ChangeKind.Code113:
                    // Working on a clone keeps the settings the record does not carry, and leaves
                    // the slave's own settings untouched until Write.
                    EcEniSlaveSettings.SlaveSettings eniSettings = slave.SettingsData.Settings.Clone();
                    EcSlaveCfgSettings.ApplySettingsToEni((EcSlaveCfgSettings.SlaveSettings)values[1], eniSettings);
                    slave.SettingsData.Write(eniSettings, true);
                    break;
                case ChangeKind.Code115:
                    slave.CoeData.AddInitCmd(EcSlaveCfgCoe.ToCfgInitCmd((EcSlaveCfgCoe.InitCmd)values[1]));
                    break;
                case ChangeKind.Code116:
                    EditCoeInitCmd(slave, (EcSlaveCfgCoe.InitCmd)values[1]);
                    break;
                case ChangeKind.Code117:
                    var movedCoe = EcSlaveCfgCoe.FindEniCoeInitCmd(slave, (EcSlaveCfgCoe.InitCmd)values[1]);
                    if (movedCoe != null)
                    {
                        slave.CoeData.MoveInitCmd(movedCoe, (int)values[2]);
                    }
                    break;
                case ChangeKind.Code118:
                    var removedCoe = EcSlaveCfgCoe.FindEniCoeInitCmd(slave, (EcSlaveCfgCoe.InitCmd)values[1]);
                    if (removedCoe != null)
                    {
                        slave.CoeData.RemoveInitCmd(removedCoe);
                    }
                    break;
                case ChangeKind.Code119:
                    // The new parent is given by address, and a slave cannot become its own
                    // parent.
                    EcEniSlave parent = FindSlaveByAddress((uint)values[1]);
                    if (parent != null && parent != slave)
                    {
                        Detach(slave);
                        parent.AppendSlave(slave, ToPortName(values[2]));
                    }
                    break;
                case ChangeKind.Code120:
                    slave.Name = (string)values[1];
                    break;
                case ChangeKind.Code121:
                    slave.Address = (uint)values[1];
                    break;
                case ChangeKind.Code122:
                    Network.RemoveSlave(slave, true);
                    // Later records with this id no longer find the slave.
                    slaveIds.Remove(slave);
                    break;
                case ChangeKind.Code123:
                    // The PDO entry may not exist yet; the record then waits in pendingNames until
                    // Rebuild can apply it.
                    if (!ApplyVariableName(values))
                    {
                        pendingNames.Add(record);
                    }
                    break;
                case ChangeKind.Code124:
                    slave.SoeData.AddInitCmd(EcSlaveCfgSoe.FromEniInitCmd((EcSlaveCfgSoe.InitCmd)values[1]));
                    break;
                case ChangeKind.Code125:
                    EditSoeInitCmd(slave, (EcSlaveCfgSoe.InitCmd)values[1]);
                    break;
                case ChangeKind.Code126:
                    var movedSoe = EcSlaveCfgSoe.FindEniInitCmd(slave, (EcSlaveCfgSoe.InitCmd)values[1]);
                    if (movedSoe != null)
                    {
                        slave.SoeData.MoveInitCmd(movedSoe, (int)values[2]);
                    }
                    break;
                case ChangeKind.Code127:
                    var removedSoe = EcSlaveCfgSoe.FindEniInitCmd(slave, (EcSlaveCfgSoe.InitCmd)values[1]);
                    if (removedSoe != null)
                    {
                        slave.SoeData.RemoveInitCmd(removedSoe);
                    }
                    break;
                case ChangeKind.Code128:
                    WriteEoeSettings(slave, (EcSlaveCfgEoe.EoeSettings)values[1]);
                    break;
                case ChangeKind.Code129:
                    var dc = (EcSlaveCfgDc.DcSettings)values[1];
                    slave.DcData.Settings.OpMode = EcSlaveCfgDc.Convert(dc.OpMode);
                    slave.DcData.Settings.DcActive = dc.DcActive;
                    slave.DcData.Write(slave.DcData.Settings, true);
                    break;
                case ChangeKind.Code130:
                    EcEniSlaveMdp.Slot slot = slave.MdpData.FindSlot((uint)values[1]);
                    EcEniSlaveMdp.ModuleEntry module = slave.MdpData.FindModuleEntry((uint)values[2]);
                    if (slot != null && module != null)
                    {
                        slave.MdpData.ApplySlot(slot, module, null);
                    }
                    break;
                case ChangeKind.Code131:
                    EcEniSlaveMdp.Slot cleared = slave.MdpData.FindSlot((uint)values[1]);
                    if (cleared != null)
                    {
                        slave.MdpData.ClearSlot(cleared, null, (bool)values[2]);
                    }
                    break;
                case ChangeKind.Code132:
                    foreach (EcEniSlaveMdp.Slot each in slave.MdpData.Slots.ToList())
                    {
                        slave.MdpData.ClearSlot(each);
                    }
                    break;
                case ChangeKind.Code133:
                case ChangeKind.Code134:
                    EcEniSlaveMdp.Slot src = slave.MdpData.FindSlot((uint)values[1]);
                    EcEniSlaveMdp.Slot dst = slave.MdpData.FindSlot((uint)values[2]);
                    if (src != null && dst != null)
                    {
                        if (record.Operation == ChangeKind.Code133)
                        {
                            slave.MdpData.MoveModule(src, dst);
                        }
                        else
                        {
                            slave.MdpData.CopyModule(src, dst);
                        }
                    }
                    break;
                case ChangeKind.Code135:
                    EcEniSlaveMdp.Slot named = slave.MdpData.FindSlot((uint)values[1]);
                    if (named != null)
                    {
                        slave.MdpData.SetCustomModuleName(named, (string)values[2]);
                    }
                    break;
                case ChangeKind.Code136:
                    slave.MdpData.SetDownloadSlotConfiguration(((EcSlaveCfgMdp.MdpSettings)values[1]).DownloadSlotCfg);
                    break;
                case ChangeKind.Code137:
                    // Convert.ToUInt32 accepts index and sub index boxed as any integer type.
                    slave.GetXmlSlaveSource().SetEntryValueByIndex(Convert.ToUInt32(values[1]), Convert.ToUInt32(values[2]), values[3], false);
                    break;
                case ChangeKind.Code138:
                    var variablePdo = (EcSlaveCfgPdo.Pdo)values[1];
                    EcEniSlavePdo.Pdo eniVariablePdo = FindPdo(slave, variablePdo.Index, variablePdo.IsOutput);
                    if (eniVariablePdo != null)
                    {
                        slave.VariablesData.AddVariable(eniVariablePdo, (string)values[2], (string)values[3], (uint)values[4], (uint)values[5]);
                    }
                    break;
                case ChangeKind.Code139:
                case ChangeKind.Code140:
                    var entryPdo = (EcSlaveCfgPdo.Pdo)values[1];
                    var entry = (EcSlaveCfgPdo.PdoEntry)values[2];
                    EcEniSlavePdo.Pdo eniEntryPdo = FindPdo(slave, entryPdo.Index, entryPdo.IsOutput);
                    // The entry must match in index, sub index and name.
                    EcEniSlavePdo.PdoEntry eniEntry = eniEntryPdo == null ? null : eniEntryPdo.PdoEntries.FirstOrDefault(item => item.Index == entry.Index && item.Subindex == entry.Subindex && item.Name == entry.Name);
                    if (eniEntry != null)
                    {
                        if (record.Operation == ChangeKind.Code139)
                        {
                            slave.VariablesData.DeleteVariable(eniEntryPdo, eniEntry);
                        }
                        else
                        {
                            slave.VariablesData.MoveVariable(eniEntryPdo, eniEntry, (int)values[3]);
                        }
                    }
                    break;
                case ChangeKind.Code144:
                    // The arguments follow a different order than the values: the offset at index
                    // 5 goes before the flag at index 4.
                    slave.VariablesData.AddAlias((uint)values[1], (uint)values[2], (uint)values[3], (string)values[6], (string)values[7], (uint)values[8], (uint)values[5], (bool)values[4], true);
                    break;
                case ChangeKind.Code145:
                case ChangeKind.Code146:
                    // Aliases are matched by PDO, entry, direction and offset, then deleted or
                    // edited by name and offset.
                    EcEniSlaveVariables.Variable alias = FindAlias(slave, values);
                    if (alias != null)
                    {
                        if (record.Operation == ChangeKind.Code145)
                        {
                            slave.VariablesData.DeleteAlias(alias.Name, (uint)values[5], true);
                        }
                        else
                        {
                            slave.VariablesData.EditAlias(alias.Name, (uint)values[5], (string)values[6], true);
                        }
                    }
                    break;
            }
        }

        private static EcEniSlavePdo.Pdo FindPdo(EcEniSlave slave, uint index, bool isOutput)
        {
            return slave.PdosData.Pdos.FirstOrDefault(pdo => pdo.Index == index && pdo.IsOutput == isOutput);
        }

        /// <summary>
        /// Values: id, PDO index, entry index, entry sub index, is output, offset.
        /// </summary>
        private static EcEniSlaveVariables.Variable FindAlias(EcEniSlave slave, object[] values)
        {
            return slave.VariablesData.Variables.FirstOrDefault(variable =>
                variable.PdoIndex == (uint)values[1] && variable.PdoEntryIndex == (uint)values[2] &&
                variable.PdoEntrySubIndex == (uint)values[3] && variable.IsInput == !(bool)values[4] &&
                variable.Offset == (uint)values[5]);
        }

        /// <summary>
        /// Values: id, PDO index, entry position, name. False when the PDO entry is not there.
        /// </summary>
        private bool ApplyVariableName(object[] values)
        {
            EcEniSlave slave = FindSlave((uint)values[0]);
            if (slave == null)
            {
                return false;
            }

            // The PDO is matched by index alone, whatever its direction.
            EcEniSlavePdo.Pdo pdo = slave.PdosData.Pdos.FirstOrDefault(item => item.Index == (uint)values[1]);
            int position = (int)values[2];
            // A position outside the PDO's entries counts as not there yet.
            if (pdo == null || position < 0 || position >= pdo.PdoEntries.Count)
            {
                return false;
            }

            List<EcEniSlavePdo.PdoEntry> entries = pdo.PdoEntries.ToList();
            entries[position].CustomProcessVariableName = (string)values[3];
            slave.PdosData.Write(pdo, null, entries, true);
            return true;
        }

        private static void EditAoeInitCmd(EcEniSlave slave, EcSlaveCfgAoe.InitCmd initCmd)
        {
            EcEniSlaveAoe.InitCmd existing = EcSlaveCfgAoe.FindEniInitCmd(slave, initCmd);
            if (existing == null)
            {
                return;
            }

            EcEniSlaveAoe.InitCmd edited = EcSlaveCfgAoe.ToEniInitCmd(initCmd);
            existing.Data = edited.Data;
            existing.Transition.Clear();
            existing.Transition.AddRange(edited.Transition);
            slave.AoeData.EditInitCmd(existing);
        }

        private static void EditCoeInitCmd(EcEniSlave slave, EcSlaveCfgCoe.InitCmd initCmd)
        {
            EcEniSlaveCoe.InitCmd existing = EcSlaveCfgCoe.FindEniCoeInitCmd(slave, initCmd);
            if (existing == null)
            {
                return;
            }

            EcEniSlaveCoe.InitCmd edited = EcSlaveCfgCoe.ToCfgInitCmd(initCmd);
            existing.Ccs = edited.Ccs;
            existing.CompleteAccess = edited.CompleteAccess;
            existing.Data = edited.Data;
            existing.Comment = edited.Comment;
            existing.Transition.Clear();
            existing.Transition.AddRange(edited.Transition);
            slave.CoeData.EditInitCmd(existing);
        }

        private static void EditSoeInitCmd(EcEniSlave slave, EcSlaveCfgSoe.InitCmd initCmd)
        {
            EcEniSlaveSoe.InitCmd existing = EcSlaveCfgSoe.FindEniInitCmd(slave, initCmd);
            if (existing == null)
            {
                return;
            }

            EcEniSlaveSoe.InitCmd edited = EcSlaveCfgSoe.FromEniInitCmd(initCmd);
            existing.Data = edited.Data;
            existing.Comment = edited.Comment;
            existing.Transition.Clear();
            existing.Transition.AddRange(edited.Transition);
            slave.SoeData.EditInitCmd(existing);
        }

        private static void WriteEoeSettings(EcEniSlave slave, EcSlaveCfgEoe.EoeSettings settings)
        {
            EcEniSlaveEoe.EoeSettings eniSettings = slave.EoeData.Settings;
            eniSettings.UserdefinedMacAddress = settings.UserdefinedMacAddress;
            eniSettings.MacAddress = settings.MacAddress;
            eniSettings.IpAddress = ParseAddress(settings.IpAddress);
            eniSettings.SubnetMask = ParseAddress(settings.SubnetMask);
            eniSettings.DefaultGateway = ParseAddress(settings.DefaultGateway);
            eniSettings.DnsServerIpAddress = ParseAddress(settings.DnsServerIpAddress);
            eniSettings.DnsName = settings.DnsName;
            slave.EoeData.Write(eniSettings);
        }

        /// <summary>
        /// An empty text, as Read gives for a missing address, is no address.
        /// </summary>
        private static IPAddress ParseAddress(string text)
        {
            IPAddress address;
            // Text that does not parse also gives null.
            return !string.IsNullOrEmpty(text) && IPAddress.TryParse(text, out address) ? address : null;
        }

        #endregion
    }
}
