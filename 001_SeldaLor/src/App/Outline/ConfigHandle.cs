using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Diagnostics;
using App.Engine;
using App.Upgrade;
using EcEniEngine;

namespace App.Outline
{
    /// <summary>
    /// One engine network (the ENI document of a device): the root slave with the slaves plugged
    /// below it, the slave groups, the master settings and the project the ENI is built from.
    /// </summary>
    public class ConfigHandle
    {
        #region Nested types

        /// <summary>
        /// A slave group: its head slave and the slaves that follow it.
        /// </summary>
        public class EniGroup
        {
            public EniGroup()
            {
                Members = new List<EcEniSlave>();
            }

            public EcEniSlave Head { get; set; }

            public List<EcEniSlave> Members { get; set; }

            /// <summary>
            /// The hot connect identification; null for a plain group.
            /// </summary>
            public ushort? HcIdent { get; set; }

            public uint MemberCount { get; set; }

            public bool PinGroup { get; set; }

            public bool HasPdiOffsets { get; set; }

            public uint PdiOffset { get; set; }

            public uint? PdiInOffset { get; set; }

            public uint? PdiOutOffset { get; set; }

            public string Name { get; set; }

            public ushort MsuId { get; set; }

            public ushort TaskId { get; set; }

            public string GetName() { return Name; }

            public void SetName(string name) { Name = name; }

            public uint Id { get; set; }

            public void SetId(uint id) { Id = id; }

            public ushort GetMsuId() { return MsuId; }

            public bool IsHandOver() { return PinGroup; }

            public bool IsHcGroup() { return HcIdent.HasValue; }

            public uint GetPdi0InOffset() { return PdiOffset; }

            public uint? GetPdiInOffset() { return PdiInOffset; }

            public uint? GetPdiOutOffset() { return PdiOutOffset; }

            public ushort? GetGroupIdentification() { return HcIdent; }

            public string GetHotConnectGroupName() { return Name; }

            public EcEniSlave GetInterface() { return Head; }

            public List<EcEniSlave> GetMembers() { return Members; }

            /// <summary>
            /// The head and the slaves that follow it.
            /// </summary>
            public int GetSlaveCount() { return Members.Count + (Head != null ? 1 : 0); }
        }

        /// <summary>
        /// Cycle of the master or of one task, given as a time in microseconds or a frequency.
        /// </summary>
        public class CycleTimeCalculator : EcEniDevice.CycleTimeInfo
        {
            public CycleTimeCalculator(uint cycleTimeUs, uint? cycleFrequency)
                : base(cycleTimeUs, cycleFrequency)
            {
            }

            public uint GetCycleTimeUs() { return CycleTimeUs; }

            public uint? GetCycleFrequency() { return CycleFrequency; }

            public uint ToUInt() { return CycleTimeNs; }

            public void Set(uint? cycleTime, uint? cycleFrequency) { Update(cycleTime, cycleFrequency); }

            public void SetCycle(uint? cycleTime, uint? cycleFrequency) { Update(cycleTime, cycleFrequency); }

            public uint GetCycleTime() { return CycleTimeUs; }

            /// <summary>
            /// Equal keys mean equal cycles.
            /// </summary>
            public uint GetTimingKey() { return CycleTimeNs; }

            /// <summary>
            /// The cycle frequency, or 0 when the cycle is given as a time.
            /// </summary>
            public int GetFactor() { return (int)(CycleFrequency ?? 0); }
        }

        /// <summary>
        /// The topology of the network as a list of links: each slave with the slave (or the master)
        /// and port it hangs at.
        /// </summary>
        public class TopologyLinkList
        {
            /// <summary>
            /// Kind of link: B at the master, a at a slave, b the head of a detached hot connect
            /// group.
            /// </summary>
            public enum LinkKind
            {
                B,
                a,
                b
            }

            /// <summary>
            /// One link: the slave's address, its parent's address and port, and the kind of link.
            /// </summary>
            public class TopologyLink
            {
                private uint address;
                private uint parentAddress;
                private EcEniSlave.SlavePort.PortName parentPort;
                private LinkKind kind;

                public TopologyLink(uint address, uint parentAddress, EcEniSlave.SlavePort.PortName parentPort, LinkKind kind)
                {
                    this.address = address;
                    this.parentAddress = parentAddress;
                    this.parentPort = parentPort;
                    this.kind = kind;
                }

                public uint GetAddress() { return address; }

                public uint GetParentAddress() { return parentAddress; }

                public EcEniSlave.SlavePort.PortName GetParentPort() { return parentPort; }

                public LinkKind GetKind() { return kind; }
            }

            private readonly List<TopologyLink> links = new List<TopologyLink>();

            public List<TopologyLink> GetLinks() { return links; }

            /// <summary>
            /// The links of the slaves of handle in bus order.
            /// </summary>
            public static TopologyLinkList Create(ConfigHandle handle)
            {
                TopologyLinkList result = new TopologyLinkList();
                foreach (EcEniSlave slave in handle.Slaves)
                {
                    EcEniSlave parent = slave.Parent;
                    if (slave.IsHeadOfFloatingHcGroup())
                    {
                        result.links.Add(new TopologyLink(slave.Address, 0, EcEniSlave.SlavePort.PortName.EPortUndef, LinkKind.b));
                    }
                    else if (parent == null || parent.IsRootSlave)
                    {
                        result.links.Add(new TopologyLink(slave.Address, 0, EcEniSlave.SlavePort.PortName.EPortUndef, LinkKind.B));
                    }
                    else
                    {
                        EcEniSlave.SlavePort port = parent.Ports.FirstOrDefault(p => p.ConnectedSlave == slave);
                        result.links.Add(new TopologyLink(slave.Address, parent.Address, port != null ? port.Name : EcEniSlave.SlavePort.PortName.EPortUndef, LinkKind.a));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// DC mode of the master; same numbering as the device settings' DC mode.
        /// </summary>
        public enum MasterDcMode
        {
            A = 0,
            a,
            B
        }

        /// <summary>
        /// Protocols switched off for the whole network.
        /// </summary>
        [Flags]
        public enum DisabledProtocols : uint
        {
            None = 0,
            a = 0x01,
            B = 0x02,
            b = 0x04,
            C = 0x08,
            c = 0x10
        }

        /// <summary>
        /// How the document updates its dependencies: A at once, a deferred.
        /// </summary>
        public enum UpdateMode
        {
            A = 0,
            a
        }

        [Flags]
        public enum MasterOptions : uint
        {
            None = 0
        }

        [Flags]
        public enum DeviceOptions : uint
        {
            None = 0
        }

        public enum RefreshMode
        {
            Normal,
            Full
        }

        /// <summary>
        /// Settings of the master of the network.
        /// </summary>
        public class MasterSettings
        {
            /// <summary>
            /// A named master parameter.
            /// </summary>
            public class MasterParameter
            {
                public string Name;
                public string Value;
            }

            /// <summary>
            /// A cyclic task of the master.
            /// </summary>
            public class MasterCyclicTask
            {
                private string comment;
                private uint? cycleTime;
                private uint? cycleFrequency;
                private string taskId;

                public string GetComment() { return comment; }

                public void SetComment(string value) { comment = value; }

                public uint? GetCycleTime() { return cycleTime; }

                public void SetCycleTime(uint? value) { cycleTime = value; }

                public uint? GetCycleFrequency() { return cycleFrequency; }

                public void SetCycleFrequency(uint? value) { cycleFrequency = value; }

                public string GetTaskId() { return taskId; }

                public void SetTaskId(string value) { taskId = value; }
            }

            private uint cycleTimeUs;
            private uint? cycleFrequency;
            private uint initCmdRetries;
            private string localEniFile;
            private MasterDcMode dcMode;
            private bool continuousRunTimeMeasuring;
            private bool syncWindowMonitoring;
            private bool systemTime64Bit;
            private uint externalSyncSlaveAddress;
            private byte[] sourceMacAddress;
            private bool? redundancy;
            private bool dcSupported;
            private bool byteAlignProcessImage;
            private bool wordAlignFrames;
            private bool etherTypeUdp;
            private DisabledProtocols disabledProtocols;
            private MasterOptions masterOptions;
            private DeviceOptions deviceOptions;
            private readonly List<MasterParameter> parameters = new List<MasterParameter>();
            private readonly List<MasterCyclicTask> cyclicTasks = new List<MasterCyclicTask>();

            public uint GetCycleTimeUs() { return cycleTimeUs; }

            public uint? GetCycleFrequency() { return cycleFrequency; }

            public uint GetInitCmdRetries() { return initCmdRetries; }

            public void SetInitCmdRetries(uint value) { initCmdRetries = value; }

            public string GetLocalEniFile() { return localEniFile; }

            public void SetLocalEniFile(string value) { localEniFile = value; }

            public MasterDcMode GetDcMode() { return dcMode; }

            public void SetDcMode(MasterDcMode value) { dcMode = value; }

            public bool GetContinuousRunTimeMeasuring() { return continuousRunTimeMeasuring; }

            public void SetContinuousRunTimeMeasuring(bool value) { continuousRunTimeMeasuring = value; }

            public bool GetSyncWindowMonitoring() { return syncWindowMonitoring; }

            public void SetSyncWindowMonitoring(bool value) { syncWindowMonitoring = value; }

            public bool GetSystemTime64Bit() { return systemTime64Bit; }

            public void SetSystemTime64Bit(bool value) { systemTime64Bit = value; }

            public uint GetExternalSyncSlaveAddress() { return externalSyncSlaveAddress; }

            public void SetExternalSyncSlaveAddress(uint value) { externalSyncSlaveAddress = value; }

            public byte[] GetSourceMacAddress() { return sourceMacAddress; }

            public void SetSourceMacAddress(byte[] value) { sourceMacAddress = value; }

            public void SetCycleTime(uint value) { cycleTimeUs = value; }

            public void SetCycleFrequency(uint? value) { cycleFrequency = value; }

            public List<MasterParameter> GetParameters() { return parameters; }

            public List<MasterCyclicTask> GetTasks() { return cyclicTasks; }

            public bool? GetRedundancy() { return redundancy; }

            public void SetRedundancy(bool value) { redundancy = value; }

            public void SetDcSupported(bool value) { dcSupported = value; }

            public bool GetDcSupported() { return dcSupported; }

            public void SetByteAlignProcessImage(bool value) { byteAlignProcessImage = value; }

            public void SetWordAlignFrames(bool value) { wordAlignFrames = value; }

            public void SetEtherTypeUdp(bool value) { etherTypeUdp = value; }

            public bool GetByteAlignProcessImage() { return byteAlignProcessImage; }

            public bool GetWordAlignFrames() { return wordAlignFrames; }

            public bool GetEtherTypeUdp() { return etherTypeUdp; }

            public DisabledProtocols GetDisabledProtocols() { return disabledProtocols; }

            public void SetDisabledProtocols(DisabledProtocols value) { disabledProtocols = value; }

            public void SetMasterOptions(MasterOptions value) { masterOptions = value; }

            public void SetDeviceOptions(DeviceOptions value) { deviceOptions = value; }

            public MasterOptions GetMasterOptions() { return masterOptions; }

            public DeviceOptions GetDeviceOptions() { return deviceOptions; }
        }

        /// <summary>
        /// The master settings with named access, as the device settings of older projects read
        /// and write them.
        /// </summary>
        public class EniSettings : MasterSettings
        {
            /// <summary>
            /// A named master parameter.
            /// </summary>
            public class EniMasterProp
            {
                public string Name { get; set; }

                public string Value { get; set; }
            }

            /// <summary>
            /// A cyclic task with the process data sizes it handles.
            /// </summary>
            public class EniCfgTask : MasterCyclicTask
            {
                private uint inputPdoSize;
                private uint outputPdoSize;
                private uint ethernetSize;

                public uint GetInputPdoSize() { return inputPdoSize; }

                public void SetInputPdoSize(uint value) { inputPdoSize = value; }

                public uint GetOutputPdoSize() { return outputPdoSize; }

                public void SetOutputPdoSize(uint value) { outputPdoSize = value; }

                public uint GetEthernetSize() { return ethernetSize; }

                public void SetEthernetSize(uint value) { ethernetSize = value; }
            }

            /// <summary>
            /// The slave that is the reference clock, or null.
            /// </summary>
            public EcEniSlave ReferenceClock { get; set; }

            public EcEniSlave GetReferenceClock() { return ReferenceClock; }

            public List<EniMasterProp> GetMasterProperties()
            {
                return GetParameters().Select(parameter => new EniMasterProp { Name = parameter.Name, Value = parameter.Value }).ToList();
            }

            public List<EniCfgTask> GetCyclicTasks()
            {
                return GetTasks().OfType<EniCfgTask>().ToList();
            }
        }

        /// <summary>
        /// Options of the network while it is edited.
        /// </summary>
        public class DocumentOptions
        {
            /// <summary>
            /// Set while slaves are built only to test an operation.
            /// </summary>
            public bool TestMode { get; set; }

            /// <summary>
            /// Warnings collected while slaves are built.
            /// </summary>
            public List<string> Warnings { get; } = new List<string>();

            /// <summary>
            /// Which of the description's process variables new slaves are configured with.
            /// </summary>
            internal PdoSelection SelectionMode { get; set; } = PdoSelection.Default;
        }

        /// <summary>
        /// The slave-to-slave copy links of the network.
        /// </summary>
        internal class CopyLinkList
        {
            private readonly List<ProcessImageMapper.LinkRecord> links = new List<ProcessImageMapper.LinkRecord>();

            public List<ProcessImageMapper.LinkRecord> GetOtherPins() { return links; }

            public void Clear() { links.Clear(); }

            /// <summary>
            /// Adds a link copying bitSize bits from src to dst.
            /// </summary>
            public void Add(EcEniSlave src, EcEniSlave dst, uint srcBitOffset, uint dstBitOffset, uint bitSize, bool readOnly, bool skipUpdateDependencies)
            {
                links.Add(new ProcessImageMapper.LinkRecord
                {
                    Source = new ProcessImageMapper.EntryRecord { Index = src.Address, SubIndex = srcBitOffset },
                    Destination = new ProcessImageMapper.EntryRecord { Index = dst.Address, SubIndex = dstBitOffset },
                    BitLength = bitSize,
                    IsInput = readOnly
                });
            }
        }

        /// <summary>
        /// The variables the master traces.
        /// </summary>
        internal class TraceList
        {
            private readonly List<App.Engine.Tracing.VariableRecord> variables = new List<App.Engine.Tracing.VariableRecord>();

            public void Clear() { variables.Clear(); }

            public void Add(App.Engine.Tracing.VariableRecord variable) { variables.Add(variable); }

            public List<App.Engine.Tracing.VariableRecord> GetMonitorSubscriptions() { return variables; }

            /// <summary>
            /// Moves the variable at index by step places; with tryOnly set only tells whether the
            /// move is possible.
            /// </summary>
            public bool TryMoveMonitorSubscription(int index, int step, bool tryOnly)
            {
                if (index < 0 || index >= variables.Count || index + step < 0 || index + step >= variables.Count)
                {
                    return false;
                }

                if (!tryOnly)
                {
                    App.Engine.Tracing.VariableRecord variable = variables[index];
                    variables.RemoveAt(index);
                    variables.Insert(index + step, variable);
                }

                return true;
            }
        }

        #endregion

        private readonly EcEniFile appInstance;
        private readonly Project master;
        private readonly List<EniGroup> groups = new List<EniGroup>();
        private readonly Dictionary<EcEniSlave, uint> slaveIds = new Dictionary<EcEniSlave, uint>();
        private readonly DocumentOptions options = new DocumentOptions();
        private MasterSettings settings = new EniSettings();
        private EcEniSlave rootSlave;
        private SlaveConfigSync slaveConfigSync;
        private string name;
        private uint addressOffset;
        private uint nextUniqueId = 1;
        private bool changed;
        private bool locked;
        private bool hideErrors;
        private bool exportMode;
        private UpdateMode updateMode;
        private readonly CopyLinkList copyLinks = new CopyLinkList();
        private readonly TraceList traceVariables = new TraceList();

        private ConfigHandle(EcEniFile appInstance)
        {
            this.appInstance = appInstance;
            this.master = new Project();
            this.name = string.Empty;
        }

        /// <summary>
        /// A network read from an ENI into the given project; its slaves are resolved in scope.
        /// </summary>
        internal ConfigHandle(Project project, Session scope, EcEniFile appInstance)
        {
            this.appInstance = appInstance;
            this.master = project;
            this.Session = scope;
            this.name = string.Empty;
            this.AddRootSlave(EcEniSlave.CreateEmpty(this), true);
        }

        internal Session Session { get; private set; }

        /// <summary>
        /// A new, empty network on the given engine instance.
        /// </summary>
        /// <summary>
        /// Finds where a slave read from an ENI goes among the candidates (the root first, then the
        /// attached slaves): at the port of its previous port's slave (the root when that address
        /// is 0). When that port is already in use the slave is inserted after the slave there
        /// (insertAfter). False when the slave names no previous port or its slave is not there yet.
        /// </summary>
        internal static bool FindInsertPosition(List<EcEniSlave> candidates, EcEniSlave slave, out bool insertAfter, out EcEniSlave target, out EcEniSlave.SlavePort.PortName portName)
        {
            insertAfter = false;
            target = null;
            portName = EcEniSlave.SlavePort.PortName.EPortUndef;

            uint physAddr;
            EcEniSlave.SlavePort.PortName port;
            if (candidates == null || slave == null || !slave.GetPreviousPortFromConfigSettings(out physAddr, out port))
            {
                return false;
            }

            if (physAddr == 0u)
            {
                target = candidates.FirstOrDefault(c => c != null && c.IsRootSlave);
            }
            else
            {
                target = candidates.FirstOrDefault(c => c != null && !c.IsRootSlave && c.Address == physAddr);
            }

            if (target == null)
            {
                return false;
            }

            portName = port;
            if (!target.AppendSlave(slave, portName, true))
            {
                if (!target.CanInsertAfterSlaves())
                {
                    target = null;
                    return false;
                }

                insertAfter = true;
            }

            return true;
        }

        internal static ConfigHandle Create(EcEniFile appInstance)
        {
            return new ConfigHandle(appInstance);
        }

        /// <summary>
        /// The network of a new engine device on the given session: it holds the root (master)
        /// slave and writes its ENI through that device.
        /// </summary>
        internal static ConfigHandle CreateWithDevice(CoreSession session)
        {
            if (session == null)
            {
                return null;
            }

            return EcEniDevice.CreateDevice(session).Document;
        }

        #region Properties

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        internal Project Master
        {
            get { return master; }
        }

        public DocumentOptions Options
        {
            get { return options; }
        }

        /// <summary>
        /// The master of the network; the slaves hang below its node.
        /// </summary>
        public EcEniSlave RootSlave
        {
            get { return rootSlave; }
        }

        public EcEniSlave HeadSlave
        {
            get { return rootSlave; }
        }

        /// <summary>
        /// The slaves below the root in bus order, the root excluded.
        /// </summary>
        public IEnumerable<EcEniSlave> Slaves
        {
            get
            {
                if (rootSlave == null || rootSlave.GetPhysicalNode() == null)
                {
                    return Enumerable.Empty<EcEniSlave>();
                }

                return rootSlave.GetPhysicalNode().SelfAndDescendants().Skip(1).Select(node => node.Slave).Where(slave => slave != null).ToList();
            }
        }

        public IEnumerable<EcEniSlave> EniSlaves
        {
            get { return Slaves; }
        }

        public EcEniSlave FirstSlave
        {
            get { return Slaves.FirstOrDefault(); }
        }

        public List<EniGroup> Groups
        {
            get { return groups; }
        }

        /// <summary>
        /// Released station addresses move this back, added slaves forward.
        /// </summary>
        public uint AddressOffset
        {
            get { return addressOffset; }
            set { addressOffset = value; }
        }

        /// <summary>
        /// The next free station address: one past the highest address in use.
        /// </summary>
        public uint NextAddress
        {
            get
            {
                uint highest = Slaves.Select(slave => slave.Address).DefaultIfEmpty(0u).Max();
                return Math.Max(highest, addressOffset) + 1;
            }
        }

        #endregion

        #region Names and slaves

        public string GetName() { return name; }

        public void SetName(string value) { name = value; }

        public EcEniSlave GetRootEniSlave() { return rootSlave; }

        public List<EcEniSlave> GetSlaves() { return Slaves.ToList(); }

        /// <summary>
        /// The root followed by all slaves.
        /// </summary>
        public IEnumerable<EcEniSlave> GetAllSlaves()
        {
            List<EcEniSlave> result = new List<EcEniSlave>();
            if (rootSlave != null)
            {
                result.Add(rootSlave);
            }

            result.AddRange(Slaves);
            return result;
        }

        public List<EcEniSlave> GetSlavesInBusOrder() { return Slaves.ToList(); }

        public Dictionary<EcEniSlave, uint> GetSlaveIds() { return slaveIds; }

        public List<EniGroup> GetGroups() { return groups; }

        internal CoreSession GetSession() { return appInstance as CoreSession; }

        internal EcEniFile GetAppInstance() { return appInstance; }

        /// <summary>
        /// Makes slave the root of this network; its node takes the slaves plugged into the
        /// master.
        /// </summary>
        public void AddRootSlave(EcEniSlave slave, bool skipUpdateDependencies)
        {
            rootSlave = slave;
            slave.IsRootSlave = true;
            slave.SetEniDocument(this);
            slave.SetPhysicalNode(new SlaveSlotList(slave));
            Register(slave);
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        /// <summary>
        /// Adds a slave to this network without plugging it in.
        /// </summary>
        public void AddSlave(EcEniSlave slave, bool skipUpdateDependencies)
        {
            slave.SetEniDocument(this);
            Register(slave);
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        /// <summary>
        /// Plugs child into port of parent.
        /// </summary>
        public bool AttachSlave(EcEniSlave parent, EcEniSlave.SlavePort port, EcEniSlave child, bool skipUpdateDependencies)
        {
            AddSlave(child, true);
            bool result = parent.GetPhysicalNode().AppendSlave(child, EcEniSlave.SlavePort.ToPortId(port.Name));
            if (result && !skipUpdateDependencies)
            {
                UpdateDependencies();
            }

            return result;
        }

        /// <summary>
        /// Takes the slaves out of the network; with dispose set they are disposed as well.
        /// </summary>
        public void RemoveSlaves(List<EcEniSlave> slaves, bool dispose)
        {
            foreach (EcEniSlave slave in slaves)
            {
                IPhysicalNode node = slave.GetPhysicalNode();
                if (node != null && node.GetParentNode() != null)
                {
                    node.GetParentNode().DetachNode(node);
                }

                slaveIds.Remove(slave);
                foreach (EniGroup group in groups)
                {
                    group.Members.Remove(slave);
                }

                groups.RemoveAll(group => group.Head == slave);
                if (dispose)
                {
                    slave.Dispose();
                }
            }

            SetChanged();
        }

        /// <summary>
        /// Adds a group; with skipUpdateDependencies unset the document is updated at once.
        /// </summary>
        public void AddGroup(EniGroup group, bool skipUpdateDependencies)
        {
            groups.Add(group);
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        public void UpdateGroup(EniGroup group, bool skipUpdateDependencies)
        {
            if (!groups.Contains(group))
            {
                groups.Add(group);
            }

            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        private void Register(EcEniSlave slave)
        {
            if (!slaveIds.ContainsKey(slave))
            {
                slaveIds.Add(slave, nextUniqueId++);
            }
        }

        /// <summary>
        /// Moves slave into document (for example into a cache document and back).
        /// </summary>
        internal static void Attach(EcEniSlave slave, ConfigHandle document)
        {
            if (slave == null || document == null)
            {
                return;
            }

            ConfigHandle old = slave.GetEniDocument();
            if (old != null && !ReferenceEquals(old, document))
            {
                old.slaveIds.Remove(slave);
            }

            document.AddSlave(slave, true);
        }

        #endregion

        #region Settings

        public MasterSettings GetMasterSettings() { return settings; }

        public EniSettings GetSettings() { return (EniSettings)settings; }

        /// <summary>
        /// Takes over the master settings.
        /// </summary>
        public void SetMasterSettings(MasterSettings value, bool skipUpdateDependencies)
        {
            settings = value;
            SetChanged();
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        internal SlaveConfigSync GetSlaveConfigSync()
        {
            if (slaveConfigSync == null)
            {
                slaveConfigSync = SlaveConfigSync.Create(this);
            }

            return slaveConfigSync;
        }

        public UpdateMode GetUpdateMode() { return updateMode; }

        public void SetUpdateMode(UpdateMode value) { updateMode = value; }

        #endregion

        #region Change tracking

        /// <summary>
        /// Marks the network as changed.
        /// </summary>
        public void SetChanged()
        {
            changed = true;
        }

        public void IdentificationChanged() { SetChanged(); }

        public void FwiChangeNotification() { SetChanged(); }

        public void SendSlaveUpdateNotification(bool skipUpdateDependencies)
        {
            SetChanged();
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        /// <summary>
        /// After a slave was moved the slaves' parent links are rebuilt.
        /// </summary>
        public void NotifyParentSlaveChange()
        {
            UpdateDependencies();
        }

        /// <summary>
        /// Brings the project the ENI is built from up to the slaves of the network and lets
        /// every slave update from its data.
        /// </summary>
        public void UpdateDependencies()
        {
            master.Contexts.Clear();
            foreach (EcEniSlave slave in Slaves)
            {
                master.Contexts.Add(slave.GetSlaveContext());
            }

            // Each slave re-reads its data and marks its parent links stale.
            foreach (EcEniSlave slave in GetAllSlaves())
            {
                slave.UpdateDependency();
            }

            SetChanged();
        }

        /// <summary>
        /// Sets or clears the changed flag.
        /// </summary>
        public void SetDirty(bool value) { changed = value; }

        public bool IsUpdateNeeded() { return changed; }

        /// <summary>
        /// Locks the network against updates while it is being built.
        /// </summary>
        public void SetLocked(bool value) { locked = value; }

        public bool IsLocked() { return locked; }

        public void SetHideErrors(bool value) { hideErrors = value; }

        public bool GetHideErrors() { return hideErrors; }

        public void SetExportMode(bool value) { exportMode = value; }

        public bool GetExportMode() { return exportMode; }

        #endregion


        #region Topology

        public IEnumerable<EcEniSlave> AllSlaves
        {
            get { return GetAllSlaves(); }
        }

        public EcEniSlave GetRootSlave() { return rootSlave; }

        internal CopyLinkList GetTopo() { return copyLinks; }

        internal TraceList GetTrace() { return traceVariables; }

        public void SetNextAddress(uint address)
        {
            addressOffset = address > 0 ? address - 1 : 0;
        }

        /// <summary>
        /// Adds the slaves without plugging them in.
        /// </summary>
        public void AddSlaves(IEnumerable<EcEniSlave> slaves, bool skipUpdateDependencies)
        {
            foreach (EcEniSlave slave in slaves.ToList())
            {
                AddSlave(slave, true);
            }

            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        /// <summary>
        /// Plugs child into port of parent; without a port into the first one that fits.
        /// </summary>
        public bool TryAttachSlave(EcEniSlave parent, EcEniSlave.SlavePort port, EcEniSlave child, bool skipUpdateDependencies)
        {
            AddSlave(child, true);
            App.Engine.ResultKind portId = port != null ? EcEniSlave.SlavePort.ToPortId(port.Name) : App.Engine.ResultKind.Result0;
            bool result = parent.GetPhysicalNode().AppendSlave(child, portId);
            if (result && !skipUpdateDependencies)
            {
                UpdateDependencies();
            }

            return result;
        }

        /// <summary>
        /// Links the registered slaves into the tree from the links stored in their contexts.
        /// </summary>
        public void ApplyRelations()
        {
            SlaveSlotList slotList = rootSlave == null ? null : rootSlave.GetPhysicalNode() as SlaveSlotList;
            if (slotList == null)
            {
                return;
            }

            SlaveTreeNode.RebuildChains(slaveIds.Keys.Where(slave => slave != rootSlave).ToList(), slotList);
        }

        /// <summary>
        /// Plugs child into slot position of parent.
        /// </summary>
        public void AttachSlaveAt(EcEniSlave parent, EcEniSlave child, int position)
        {
            AddSlave(child, true);
            IPhysicalNode.MoveNode(child.GetPhysicalNode(), parent.GetPhysicalNode(), position);
        }

        public void RemoveSlave(EcEniSlave slave, bool skipUpdateDependencies)
        {
            RemoveSlaves(new List<EcEniSlave> { slave }, false);
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        public bool ContainsImportedSafetySlaves()
        {
            return Slaves.Any(slave => slave.IsImportedSafetySlave);
        }

        public bool HasImportedSafetySlaves() { return ContainsImportedSafetySlaves(); }

        /// <summary>
        /// The sub-devices of slave in this network, each with its parent's address and the slot
        /// it hangs at.
        /// </summary>
        public bool IsValidParent(EcEniSlave slave, bool anyType, out List<EcEniSlave> childSlaves, out List<int> parentStationAddress, out List<int> portNo)
        {
            childSlaves = new List<EcEniSlave>();
            parentStationAddress = new List<int>();
            portNo = new List<int>();
            foreach (EcEniSlave subDevice in Slaves.Where(s => s.IsSubDevice && s.MainSubDevice == slave.Address))
            {
                childSlaves.Add(subDevice);
                parentStationAddress.Add(subDevice.Parent != null ? (int)subDevice.Parent.Address : 0);
                portNo.Add(subDevice.GetPhysicalNode() != null ? subDevice.GetPhysicalNode().GetSlotIndex() : -1);
            }

            return childSlaves.Count > 0;
        }

        public bool GetProductAddons(EcEniSlave slave, bool anyType, out List<EcEniSlave> childSlaves, out List<int> ports)
        {
            List<int> parents;
            return IsValidParent(slave, anyType, out childSlaves, out parents, out ports);
        }

        #endregion

        #region Cycle

        /// <summary>
        /// The master cycle time in microseconds.
        /// </summary>
        public uint GetCycleTimeUs() { return GetCycleTiming(null).CycleTimeUs; }

        /// <summary>
        /// The cycle the master runs slave at.
        /// </summary>
        public CycleTimeCalculator GetCycleTiming(EcEniSlave slave)
        {
            return new CycleTimeCalculator(settings.GetCycleTimeUs(), settings.GetCycleFrequency());
        }

        public MasterSettings GetCycleSettings() { return settings; }

        public void ApplyCycleSettings(MasterSettings value, bool skipUpdateDependencies) { SetMasterSettings(value, skipUpdateDependencies); }

        #endregion

        #region Updates

        public void Refresh(bool skipUpdateDependencies)
        {
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        public void Refresh(RefreshMode mode) { UpdateDependencies(); }

        public void Update() { UpdateDependencies(); }

        public void Commit() { UpdateDependencies(); }

        /// <summary>
        /// Takes over the changes made to the network model.
        /// </summary>
        public void Save() { SetChanged(); }

        public void UpdatePdoAssain(bool skipUpdateDependencies) { Refresh(skipUpdateDependencies); }

        #endregion

        #region ENI

        /// <summary>
        /// Writes the ENI of the network to stream.
        /// </summary>
        public bool GenerateEni(Stream stream)
        {
            EcEniDevice device = EcEniDevice.FromDocument(this);
            if (device == null)
            {
                return false;
            }

            return device.GenerateEni(stream);
        }

        /// <summary>
        /// Replaces the network by the one in the ENI file; false when the file cannot be read or
        /// holds no network.
        /// </summary>
        public bool LoadEni(string fileName)
        {
            ConfigHandle loaded;
            try
            {
                using (Stream stream = File.OpenRead(fileName))
                {
                    loaded = EniXmlSerializer.LoadNetwork(GetSession(), stream);
                }
            }
            catch (Exception)
            {
                return false;
            }

            if (loaded == null || loaded.rootSlave == null)
            {
                return false;
            }

            RemoveSlaves(Slaves.ToList(), true);
            rootSlave = loaded.rootSlave;
            slaveIds.Clear();
            foreach (KeyValuePair<EcEniSlave, uint> entry in loaded.slaveIds)
            {
                entry.Key.SetEniDocument(this);
                slaveIds.Add(entry.Key, entry.Value);
            }

            nextUniqueId = loaded.nextUniqueId;
            groups.Clear();
            groups.AddRange(loaded.groups);
            copyLinks.GetOtherPins().Clear();
            copyLinks.GetOtherPins().AddRange(loaded.copyLinks.GetOtherPins());
            traceVariables.GetMonitorSubscriptions().Clear();
            traceVariables.GetMonitorSubscriptions().AddRange(loaded.traceVariables.GetMonitorSubscriptions());
            settings = loaded.settings;
            name = loaded.name;
            UpdateDependencies();
            return true;
        }

        #endregion

        #region Ports

        /// <summary>
        /// The first free output port of slave that other can be plugged into, or null.
        /// </summary>
        internal static EcEniSlave.SlavePort FindAttachPort(EcEniSlave slave, EcEniSlave other)
        {
            return GetCompatiblePorts(slave, other, true).FirstOrDefault();
        }

        /// <summary>
        /// The output ports of slave whose type fits the input port of other; with freeOnly set
        /// only the ports nothing is plugged into.
        /// </summary>
        internal static IEnumerable<EcEniSlave.SlavePort> GetCompatiblePorts(EcEniSlave slave, EcEniSlave other, bool freeOnly)
        {
            if (slave == null || other == null)
            {
                return Enumerable.Empty<EcEniSlave.SlavePort>();
            }

            EcEniSlave.SlavePort input = other.Ports.FirstOrDefault(port => !port.IsOutput);
            return slave.Ports.Where(port => port.IsOutput
                && (input == null || port.Type == input.Type)
                && (!freeOnly || port.ConnectedSlave == null)).ToList();
        }

        /// <summary>
        /// The port of slave that other hangs at, or null.
        /// </summary>
        internal static EcEniSlave.SlavePort FindMatchingPort(EcEniSlave slave, EcEniSlave other)
        {
            if (slave == null || other == null)
            {
                return null;
            }

            return slave.Ports.FirstOrDefault(port => port.ConnectedSlave == other) ?? FindAttachPort(slave, other);
        }

        /// <summary>
        /// The first slave of candidates with a free port that slave fits; with anyType set the
        /// port type is not checked.
        /// </summary>
        internal static bool FindSlavePortForConnect(IEnumerable<EcEniSlave> candidates, EcEniSlave slave, bool anyType, out EcEniSlave foundSlave, out EcEniSlave.SlavePort.PortName foundPort)
        {
            foreach (EcEniSlave candidate in candidates)
            {
                EcEniSlave.SlavePort port = anyType
                    ? candidate.Ports.FirstOrDefault(p => p.IsOutput && p.ConnectedSlave == null)
                    : FindAttachPort(candidate, slave);
                if (port != null)
                {
                    foundSlave = candidate;
                    foundPort = port.Name;
                    return true;
                }
            }

            foundSlave = null;
            foundPort = EcEniSlave.SlavePort.PortName.EPortUndef;
            return false;
        }

        /// <summary>
        /// Like FindSlavePortForConnect, for a new parent of slave.
        /// </summary>
        internal static bool FindValidParent(IEnumerable<EcEniSlave> candidates, EcEniSlave slave, bool anyType, out EcEniSlave parent, out EcEniSlave.SlavePort.PortName port)
        {
            return FindSlavePortForConnect(candidates, slave, anyType, out parent, out port);
        }

        /// <summary>
        /// The node of other when it lies below slave, otherwise null.
        /// </summary>
        internal static IPhysicalNode FindNodeById(EcEniSlave slave, EcEniSlave other)
        {
            if (slave == null || other == null || slave.GetPhysicalNode() == null)
            {
                return null;
            }

            return slave.GetPhysicalNode().SelfAndDescendants().FirstOrDefault(node => node.Slave == other);
        }

        #endregion
    }
}
