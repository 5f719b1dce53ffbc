using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using App.Diagnostics;
using App.Engine;
using App.Outline;
using App.Upgrade;
using EcEniEngine.Xml.Esi;
using Topology;

namespace EcEniEngine
{
    /// <summary>
    /// One EtherCAT network of an ENI file: the master (root slave), the slaves attached below it
    /// and the master settings, groups, cyclic tasks, slave-to-slave links and trace data. The
    /// slaves live in the engine network document (Document); the topology is the tree of their
    /// physical nodes below the root slave, so every slave list is read from that tree.
    /// </summary>
    public class EcEniDevice : IDisposable
    {
        #region Types

        public enum EUpdateDependencyMode
        {
            /// <summary>Updates the slaves and checks names, addresses and PDO entries.</summary>
            EDefault,
            /// <summary>Updates the slaves only; the uniqueness checks are left out.</summary>
            EMinimal
        }

        [Flags]
        public enum SettingsProcessImageLayout : uint
        {
            PIPOLAYOUT_USRDATA_LOWER_BOUND = 0x0001,
            PIPOLAYOUT_BYTEALIGN_USRDATA_LOWER_BOUND = 0x0002,
            PIPOLAYOUT_DC_SLAVE_POS_ALIGNED_LOWER_BOUND = 0x0004,
            PIPOLAYOUT_PAT_MANUAL_POSITION = 0x0008,
            FixedTimings = 0x0010,
            IgnoreUserPdiOffsetSettings = 0x0020
        }

        [Flags]
        public enum SettingsCyclicFrameLayoutMode : uint
        {
        }

        /// <summary>
        /// Mailbox protocols the master does not offer.
        /// </summary>
        [Flags]
        public enum EProtocols : uint
        {
            COE = 0x01,
            EOE = 0x02,
            FOE = 0x04,
            SOE = 0x08,
            VOE = 0x10,
            AOE = 0x20
        }

        /// <summary>
        /// A cycle given either as a time in microseconds or as a frequency in Hz; a frequency
        /// wins over the time, so 4000 Hz gives 250 us.
        /// </summary>
        public class CycleTimeInfo
        {
            public uint CycleTimeUs { get; private set; }

            public uint CycleTimeNs { get; private set; }

            public uint? CycleFrequency { get; private set; }

            public CycleTimeInfo(uint cycleTimeUs, uint? cycleFrequency)
            {
                Update(cycleTimeUs, cycleFrequency);
            }

            /// <summary>
            /// Takes over the given cycle; with neither a time nor a frequency the current values
            /// stay.
            /// </summary>
            public void Update(uint? cycleTime, uint? cycleFrequency)
            {
                if (cycleFrequency.HasValue && cycleFrequency.Value > 0)
                {
                    CycleFrequency = cycleFrequency;
                    CycleTimeNs = (uint)Math.Round(1000000000.0 / cycleFrequency.Value);
                    CycleTimeUs = CycleTimeNs / 1000;
                }
                else if (cycleTime.HasValue)
                {
                    CycleFrequency = null;
                    CycleTimeUs = cycleTime.Value;
                    CycleTimeNs = cycleTime.Value * 1000;
                }
            }
        }

        /// <summary>
        /// The topology of a device as a flat list: which slave hangs at which port of which
        /// parent. Slaves are given by their station address.
        /// </summary>
        public class EniDeviceTree
        {
            public enum EntryType
            {
                /// <summary>The slave is connected to the master.</summary>
                Master,
                /// <summary>The slave is connected to another slave.</summary>
                Slave,
                /// <summary>The slave heads a detached hot connect group.</summary>
                HotConnect
            }

            public class Entry
            {
                public EntryType Type { get; set; }

                public uint Slave { get; set; }

                public uint ParentSlave { get; set; }

                public EcEniSlave.SlavePort.PortName ParentPort { get; set; }

                public uint HcGroup { get; set; }
            }

            /// <summary>
            /// Entries in bus order, so every parent comes before its children.
            /// </summary>
            public List<Entry> SortedEntries { get; private set; }

            private EniDeviceTree()
            {
                SortedEntries = new List<Entry>();
            }

            public static EniDeviceTree FromEcDevice(EcEniDevice device)
            {
                if (EcResources.Logger.InternalError.AssertArgument(device != null, "device is null"))
                {
                    return null;
                }

                var tree = new EniDeviceTree();
                uint hcGroup = 0;
                foreach (EcEniSlave slave in device.Slaves)
                {
                    var node = (TreeNode<EcEniSlave>)slave.GetPhysicalNode();
                    TreeNode<EcEniSlave> parentNode = node.Parent;
                    if (parentNode == null)
                    {
                        continue;
                    }
                    int index = parentNode.Children.IndexOf(node);
                    var entry = new Entry { Slave = slave.Address };
                    if (parentNode.Slave.IsRootSlave && index >= PortCount)
                    {
                        // Nodes behind the port positions of the root are detached hot connect
                        // groups.
                        entry.Type = EntryType.HotConnect;
                        entry.HcGroup = ++hcGroup;
                        entry.ParentPort = EcEniSlave.SlavePort.PortName.EPortUndef;
                    }
                    else
                    {
                        entry.Type = parentNode.Slave.IsRootSlave ? EntryType.Master : EntryType.Slave;
                        entry.ParentSlave = parentNode.Slave.IsRootSlave ? 0 : parentNode.Slave.Address;
                        entry.ParentPort = EcEniSlave.PortIdxToName(index);
                    }
                    tree.SortedEntries.Add(entry);
                }
                return tree;
            }
        }

        #endregion

        /// <summary>
        /// Number of child port positions of a physical node.
        /// </summary>
        private const int PortCount = 3;

        private static readonly ConditionalWeakTable<ConfigHandle, EcEniDevice> devices = new ConditionalWeakTable<ConfigHandle, EcEniDevice>();

        private EcEsiConfigDevice esiDevice;

        #region Properties

        internal ConfigHandle Document { get; private set; }

        public EcEniFile AppInstance { get; private set; }

        public string Name { get; set; }

        public EcEniDeviceSettings SettingsData2 { get; private set; }

        /// <summary>
        /// The settings object of SettingsData2.
        /// </summary>
        public EcEniDeviceSettings.DeviceSettings SettingsData
        {
            get { return SettingsData2.Settings; }
        }

        public EcEniDeviceGroups GroupsData { get; private set; }

        public List<EcEniDeviceGroups.Group> Groups
        {
            get { return GroupsData.Groups; }
        }

        public EcEniDeviceCyclicTasks CyclicTasksData { get; private set; }

        public EcEniDeviceSlaveToSlave SlaveToSlaveData { get; private set; }

        public EcEniDeviceTraceData TraceData { get; private set; }

        public EcEniDeviceMapping Mapping { get; private set; }

        public EUpdateDependencyMode UpdateDependencyMode { get; set; }

        public bool UpdateDependenciesNeeded { get; private set; }

        /// <summary>
        /// Set by the caller around the last dependency check of a rebuild.
        /// </summary>
        public bool IsFinalRebuild { get; set; }

        /// <summary>
        /// The master.
        /// </summary>
        public EcEniSlave RootSlave
        {
            get { return Document.RootSlave; }
        }

        /// <summary>
        /// All slaves below the master in bus order; the master itself is not listed.
        /// </summary>
        public List<EcEniSlave> Slaves
        {
            get
            {
                var slaves = new List<EcEniSlave>();
                if (RootSlave == null)
                {
                    return slaves;
                }
                RootSlave.CollectChildren(slaves);
                slaves.Remove(RootSlave);
                return slaves;
            }
        }

        /// <summary>
        /// The slaves in the order the frames pass them: depth first along the port positions.
        /// </summary>
        public List<EcEniSlave> SlavesInBusOrder
        {
            get { return Slaves; }
        }

        public uint NextStationAddress
        {
            get { return Document.NextAddress; }
        }

        public uint CycleTimeUs
        {
            get { return new CycleTimeInfo(SettingsData2.Settings.CycleTimeUs, SettingsData2.Settings.CycleFrequency).CycleTimeUs; }
        }

        public bool ContainsImportedSafetySlaves
        {
            get { return Slaves.Any(s => s.IsImportedSafetySlave); }
        }

        /// <summary>
        /// The ESI device the slave descriptions of this device are built for.
        /// </summary>
        public EcEsiConfigDevice EsiDevice
        {
            get
            {
                if (esiDevice == null)
                {
                    esiDevice = new EcEsiConfigDevice();
                }
                return esiDevice;
            }
        }

        public uint ProcessImageInputByteSize
        {
            get { return GetProcessImageByteSize(true); }
        }

        public uint ProcessImageOutputByteSize
        {
            get { return GetProcessImageByteSize(false); }
        }

        #endregion

        #region Construction

        private EcEniDevice(EcEniFile appInstance)
        {
            AppInstance = appInstance;
            Document = ConfigHandle.Create(appInstance);
            devices.Add(Document, this);
            Name = EcEniEngineDefaults.DefaultMasterName;
            UpdateDependencyMode = EUpdateDependencyMode.EDefault;
            SettingsData2 = EcEniDeviceSettings.Create(this);
            GroupsData = EcEniDeviceGroups.Create(this);
            Mapping = new EcEniDeviceMapping();
            CyclicTasksData = EcEniDeviceCyclicTasks.Create(this);
            SlaveToSlaveData = EcEniDeviceSlaveToSlave.Create(this);
            TraceData = EcEniDeviceTraceData.Create(this);
            if (Document.RootSlave == null)
            {
                var rootSlave = EcEniSlave.CreateEmpty(Document);
                rootSlave.IsRootSlave = true;
                Document.AddRootSlave(rootSlave, false);
            }
        }

        public static EcEniDevice CreateDevice(EcEniFile appInstance)
        {
            if (EcResources.Logger.InternalError.AssertArgument(appInstance != null, "appInstance is null"))
            {
                return null;
            }
            return new EcEniDevice(appInstance);
        }

        /// <summary>
        /// The device whose network document the given document is, or null.
        /// </summary>
        internal static EcEniDevice FromDocument(ConfigHandle document)
        {
            EcEniDevice device;
            if (document == null || !devices.TryGetValue(document, out device))
            {
                return null;
            }
            return device;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || Document == null)
            {
                return;
            }
            foreach (EcEniSlave slave in Slaves)
            {
                slave.Dispose();
            }
            devices.Remove(Document);
            Document = null;
        }

        #endregion

        #region Slaves

        /// <summary>
        /// Attaches the slave (with the slaves hanging below it) to the master.
        /// </summary>
        public bool AddSlave(EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave is null"))
            {
                return false;
            }
            if (!ReferenceEquals(slave.GetEniDocument(), Document))
            {
                ChangeSlaveDevice(slave, this);
            }
            if (!RootSlave.AppendSlave(slave))
            {
                return false;
            }
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
            return true;
        }

        /// <summary>
        /// Moves the slave into the network of the given device. It is detached from its former
        /// parent; the slaves below it move with it.
        /// </summary>
        public static void ChangeSlaveDevice(EcEniSlave slave, EcEniDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave is null"))
            {
                return;
            }
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device is null"))
            {
                return;
            }

            var node = (TreeNode<EcEniSlave>)slave.GetPhysicalNode();
            TreeNode<EcEniSlave> parentNode = node.Parent;
            if (parentNode != null)
            {
                int index = parentNode.Children.IndexOf(node);
                if (index >= PortCount)
                {
                    parentNode.Children.RemoveAt(index);
                }
                else if (index >= 0)
                {
                    parentNode.Children[index] = null;
                }
                node.Parent = null;
            }

            var slaves = new List<EcEniSlave>();
            slave.CollectChildren(slaves);
            foreach (EcEniSlave s in slaves)
            {
                s.SetEniDocument(device.Document);
            }
        }

        /// <summary>
        /// A copy of the slave that belongs to this device.
        /// </summary>
        public EcEniSlave CopySlave(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave is null"))
            {
                return null;
            }
            EcEniSlave copy = slave.Copy();
            if (copy != null && !ReferenceEquals(copy.GetEniDocument(), Document))
            {
                ChangeSlaveDevice(copy, this);
            }
            return copy;
        }

        /// <summary>
        /// Creates a slave of this device from the ESI database.
        /// </summary>
        public EcEniSlave CreateSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly)
        {
            return EcEniSlave.CreateSlave(this, vendorId, productCode, revisionNo, forTryOnly);
        }

        /// <summary>
        /// Creates the sub devices the ESI description of the slave lists (devices that are built
        /// into the same housing). masterIds holds for each sub slave the index of the device it
        /// follows (0 is the main device), ports the port number it is connected to there.
        /// </summary>
        public bool GetSubSlaves(EcEniSlave slave, bool createSlaves, out List<EcEniSlave> subSlaves, out List<int> masterIds, out List<int> ports)
        {
            subSlaves = new List<EcEniSlave>();
            masterIds = new List<int>();
            ports = new List<int>();
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave is null"))
            {
                return false;
            }

            var esiCache = EcEsiCache.GetInstance();
            EcEsiCacheDb.DeviceRow deviceRow = esiCache.FindDevice(slave.VendorId, slave.ProductCode, slave.RevisionNo);
            if (deviceRow == null)
            {
                return false;
            }
            foreach (EcEsiCacheDb.SubDeviceRow row in esiCache.GetCacheDb().SubDevice.Where(r => r.DeviceId == deviceRow.DeviceId))
            {
                masterIds.Add((int)row.PreviousDevice.GetValueOrDefault());
                ports.Add((int)row.PreviousPortNo.GetValueOrDefault());
                if (createSlaves)
                {
                    EcEniSlave subSlave = CreateSlave(slave.VendorId, row.ProductCode.GetValueOrDefault(slave.ProductCode), row.RevisionNo, false);
                    if (subSlave == null)
                    {
                        return false;
                    }
                    subSlaves.Add(subSlave);
                }
            }
            return masterIds.Count > 0;
        }

        /// <summary>
        /// Looks among the given slaves, in list order, for a port the new slave can be connected
        /// to: an output port of the same type as the new slave's input port. Without insert the
        /// port must be free; with insert an occupied port is accepted, the new slave then goes
        /// in between.
        /// </summary>
        public static bool FindCompatibleParentSlave(List<EcEniSlave> slaves, EcEniSlave newSlave, bool insert, out EcEniSlave parentSlave, out EcEniSlave.SlavePort.PortName port)
        {
            parentSlave = null;
            port = EcEniSlave.SlavePort.PortName.EPortUndef;
            if (EcResources.Logger.InternalError.AssertArgument(slaves != null && newSlave != null, "slaves or slave is null"))
            {
                return false;
            }

            EcEniSlave.SlavePort.PortType inputType = newSlave.GetInputPortType();
            foreach (EcEniSlave slave in slaves)
            {
                if (slave == null || ReferenceEquals(slave, newSlave))
                {
                    continue;
                }
                foreach (EcEniSlave.SlavePort slavePort in slave.Ports.Where(p => p.IsOutput && p.Type == inputType))
                {
                    if (!insert && !slave.AppendSlave(newSlave, slavePort.Name, true))
                    {
                        continue;
                    }
                    parentSlave = slave;
                    port = slavePort.Name;
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Dependencies

        /// <summary>
        /// Marks the device as changed; VerifyUpdateDependencies brings it up to date.
        /// </summary>
        public void UpdateDependencies()
        {
            UpdateDependenciesNeeded = true;
        }

        /// <summary>
        /// Brings the slaves up to date when something changed since the last check, or always with
        /// force. In the default mode the names, addresses and PDO entries are checked as well.
        /// </summary>
        public void VerifyUpdateDependencies(bool force)
        {
            if (!UpdateDependenciesNeeded && !force && !IsFinalRebuild)
            {
                return;
            }

            AppInstance.EniEngine.Notify(EcEniEngineCode.EStatUpdateDependenciesStarted);
            UpdateDependenciesNeeded = false;
            Document.UpdateDependencies();
            if (IsFinalRebuild)
            {
                // The last check of a rebuild lays out the process image; the slaves then read
                // their variables from its sections.
                new EniFileBuilder(Document.Master).Build();
            }
            List<EcEniSlave> slaves = Slaves;
            foreach (EcEniSlave slave in slaves)
            {
                slave.UpdateDependency();
            }
            UpdateTraceDataOffsets();
            UpdateCyclicTaskSizes(slaves);
            if (UpdateDependencyMode == EUpdateDependencyMode.EDefault)
            {
                VerifyUniqueAddresses(slaves);
                VerifyUniqueSlaveNames(slaves);
            }
            TraceData.Read();
            SlaveToSlaveData.Read();
            AppInstance.EniEngine.Notify(EcEniEngineCode.EStatUpdateDependenciesStopped);
        }

        /// <summary>
        /// Reports PDO entries that the given slaves map more than once into the process image.
        /// </summary>
        public void VerifyUniquePdoEntries(IEnumerable<EcEniSlave> slaves, bool skipUpdateDependencies)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slaves != null, "slaves is null"))
            {
                return;
            }
            foreach (EcEniSlave slave in slaves)
            {
                var duplicates = slave.VariablesData.Variables
                    .Where(v => !v.IsAlignmentEntry && v.PdoEntryIndex != 0)
                    .GroupBy(v => new { v.PdoIndex, v.PdoEntryIndex, v.PdoEntrySubIndex })
                    .Where(g => g.Count() > 1);
                foreach (var duplicate in duplicates)
                {
                    AppInstance.EniEngine.Notify(EcEniEngineCode.EErrOverlappingOffsets, slave.Name, duplicate.First().FullName);
                }
            }
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        /// <summary>
        /// Makes the variable names of the given slaves unique within the device: a name that is
        /// already taken gets a running number when automatic renaming is on, otherwise it is
        /// reported.
        /// </summary>
        public void VerifyUniqueVariableNames(IEnumerable<EcEniSlave> slaves, bool skipUpdateDependencies)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slaves != null, "slaves is null"))
            {
                return;
            }
            var checkedSlaves = slaves.ToList();
            var names = new HashSet<string>(Slaves.Where(s => !checkedSlaves.Contains(s))
                .SelectMany(s => s.VariablesData.Variables)
                .Where(v => !v.IsAlignmentEntry)
                .Select(v => v.FullName));
            bool renamed = false;
            foreach (EcEniSlave slave in checkedSlaves)
            {
                foreach (EcEniSlaveVariables.Variable variable in slave.VariablesData.Variables.Where(v => !v.IsAlignmentEntry))
                {
                    string name = variable.FullName;
                    if (string.IsNullOrEmpty(name) || names.Add(name))
                    {
                        continue;
                    }
                    if (!EcEniEngineDefaults.EnableAutoRenamingDuplicateVariables)
                    {
                        AppInstance.EniEngine.Notify(EcEniEngineCode.EErrVariableWithSameNameFound, name);
                        continue;
                    }
                    int number = 1;
                    string newName;
                    do
                    {
                        newName = string.Format("{0}_{1}", name, number++);
                    }
                    while (names.Contains(newName));
                    variable.CustomName = newName;
                    names.Add(newName);
                    renamed = true;
                }
            }
            if (renamed && !skipUpdateDependencies)
            {
                UpdateDependencies();
            }
        }

        private void VerifyUniqueAddresses(List<EcEniSlave> slaves)
        {
            foreach (var group in slaves.GroupBy(s => s.Address).Where(g => g.Count() > 1))
            {
                AppInstance.EniEngine.Notify(EcEniEngineCode.EErrSlavesWithSamePhyAddressFound, group.Key);
            }
        }

        private void VerifyUniqueSlaveNames(List<EcEniSlave> slaves)
        {
            if (EcEniEngineDefaults.AllowDuplicateNames)
            {
                return;
            }
            foreach (var group in slaves.GroupBy(s => s.Name).Where(g => g.Count() > 1))
            {
                AppInstance.EniEngine.Notify(EcEniEngineCode.EErrSlavesWithSameNameFound, group.Key);
            }
        }

        /// <summary>
        /// The trace variables lie one after the other, in list order.
        /// </summary>
        private void UpdateTraceDataOffsets()
        {
            uint bitOffset = 0;
            foreach (EcEniTraceDataVariable variable in Mapping.TraceData.Variables)
            {
                variable.BitOffset = bitOffset;
                bitOffset += variable.BitSize;
            }
        }

        /// <summary>
        /// Ethernet header and checksum, EtherCAT header, and datagram header with working counter,
        /// in bytes.
        /// </summary>
        private const uint EthernetOverhead = 14 + 4;
        private const uint EtherCatHeader = 2;
        private const uint DatagramOverhead = 10 + 2;
        /// <summary>
        /// Largest EtherCAT payload of one frame.
        /// </summary>
        private const uint MaxFramePayload = 1486;

        /// <summary>
        /// The process data of each cyclic task: a slave belongs to the task its sync unit is
        /// assigned to, a slave without assignment to the first task. The data goes in one
        /// read/write datagram per frame.
        /// </summary>
        private void UpdateCyclicTaskSizes(List<EcEniSlave> slaves)
        {
            List<EcEniDeviceSettings.CyclicTask> tasks = SettingsData2.Settings.CyclicTasks;
            if (tasks.Count == 0)
            {
                return;
            }
            foreach (EcEniDeviceSettings.CyclicTask task in tasks)
            {
                task.InputPdoSize = 0;
                task.OutputPdoSize = 0;
            }
            foreach (EcEniSlave slave in slaves.Where(s => s.VariablesData != null))
            {
                EcEniDeviceSettings.CyclicTask task = GetTaskOfSlave(slave) ?? tasks[0];
                foreach (EcEniSlaveVariables.Variable variable in slave.VariablesData.Variables)
                {
                    if (variable.IsInput)
                    {
                        task.InputPdoSize += variable.Size;
                    }
                    else
                    {
                        task.OutputPdoSize += variable.Size;
                    }
                }
            }
            foreach (EcEniDeviceSettings.CyclicTask task in tasks)
            {
                task.InputPdoSize = (task.InputPdoSize + 7) / 8;
                task.OutputPdoSize = (task.OutputPdoSize + 7) / 8;
                uint data = Math.Max(task.InputPdoSize, task.OutputPdoSize);
                task.FrameCount = data == 0 ? 0 : (data + MaxFramePayload - 1) / MaxFramePayload;
                task.EthernetSize = data + task.FrameCount * (EthernetOverhead + EtherCatHeader + DatagramOverhead);
            }
        }

        private EcEniDeviceSettings.CyclicTask GetTaskOfSlave(EcEniSlave slave)
        {
            EcEniDeviceCyclicTasks.SyncUnitPair pair = CyclicTasksData.SyncUnitPairs.FirstOrDefault(p => p.SlaveAddress == slave.Address);
            EcEniDeviceCyclicTasks.MasterSyncUnit msu = pair == null ? null : CyclicTasksData.MasterSyncUnits.FirstOrDefault(m => m.SyncUnitId == pair.SyncUnit);
            return msu == null ? null : SettingsData2.Settings.CyclicTasks.FirstOrDefault(t => t.TaskId == msu.TaskId);
        }

        #endregion

        #region Process image

        /// <summary>
        /// All process variables of the slaves, in bus order.
        /// </summary>
        public List<EcEniSlaveVariables.Variable> GetProcessVariables()
        {
            var variables = new List<EcEniSlaveVariables.Variable>();
            foreach (EcEniSlave slave in Slaves)
            {
                if (slave.VariablesData != null)
                {
                    variables.AddRange(slave.VariablesData.Variables);
                }
            }
            return variables;
        }

        /// <summary>
        /// The cycle the slave runs in: the master cycle, or the cycle of the task its sync unit is
        /// assigned to.
        /// </summary>
        public CycleTimeInfo GetCycleTimeInfoOfSlave(EcEniSlave slave)
        {
            var cycleTimeInfo = new CycleTimeInfo(SettingsData2.Settings.CycleTimeUs, SettingsData2.Settings.CycleFrequency);
            if (slave == null)
            {
                return cycleTimeInfo;
            }
            EcEniDeviceSettings.CyclicTask task = GetTaskOfSlave(slave);
            if (task != null)
            {
                cycleTimeInfo.Update(task.CycleTime, task.CycleFrequency);
            }
            return cycleTimeInfo;
        }

        private uint GetProcessImageByteSize(bool input)
        {
            uint bits = 0;
            foreach (EcEniSlaveVariables.Variable variable in GetProcessVariables().Where(v => v.IsInput == input))
            {
                bits = Math.Max(bits, variable.Offset + variable.Size);
            }
            return (bits + 7) / 8;
        }

        #endregion

        #region ENI

        /// <summary>
        /// Writes the ENI of this device to the file.
        /// </summary>
        public bool GenerateEni(string fileName)
        {
            try
            {
                using (var stream = File.Create(fileName))
                {
                    return GenerateEni(stream);
                }
            }
            catch (Exception ex)
            {
                AppInstance.EniEngine.Notify(EcEniEngineCode.EErrWritingEniFileFailed, fileName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the ENI of this device to the stream: the engine builds the configuration of the
        /// slaves (addresses, groups, reference clock, process image and cyclic commands) and
        /// writes it as XML.
        /// </summary>
        public bool GenerateEni(Stream stream)
        {
            if (EcResources.Logger.InternalError.AssertArgument(stream != null, "stream is null"))
            {
                return false;
            }

            VerifyUpdateDependencies(false);
            try
            {
                var builder = new EniFileBuilder(Document.Master);
                builder.Build();

                var settings = new XmlWriterSettings
                {
                    Encoding = new UTF8Encoding(false),
                    Indent = EcEniEngineDefaults.IndentXmlFiles,
                    CloseOutput = false
                };
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    builder.WriteDocument(writer);
                    writer.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                AppInstance.EniEngine.Notify(EcEniEngineCode.EErrWritingEniFileFailed, Name, ex.Message);
                return false;
            }
        }

        #endregion
    }
}
