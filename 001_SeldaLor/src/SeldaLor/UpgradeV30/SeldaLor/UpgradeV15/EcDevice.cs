using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using App.Engine;
using App.Outline;
using EcEniEngine;
using Topology;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    /// <summary>
    /// EC-Engineer configurable device
    /// </summary>
    public class EcDevice : IDisposable
    {
        /// <summary>
        /// provides project template data
        /// </summary>
        public class ProjectTemplate
        {
            /// <summary>
            /// path to project template, if it is a xml file.
            /// </summary>
            public string Path { get; set; }

            /// <summary>
            /// should revision be ignored?
            /// </summary>
            public bool IgnoreRevision { get; set; }
        }

        /// <summary>
        /// new unique device id
        /// </summary>
        private uint mUniqueDeviceId = 1;

        /// <summary>
        /// root slave of the slave tree
        /// </summary>
        private readonly EcSlave mRootSlave;

        private EniDocument mEniDocument;
        private ChangeLog mChangeLog;
        private CoreSession mEniEngine;
        private DeviceSource mDeviceSource;
        private int mScanGeneration;
        private ConfigurationStore mConfigurationStore;
        private DeviceSnapshotCache mSnapshotCache;

        internal EniDocument GetEniDocument()
        {
            return mEniDocument;
        }

        private void SetEniDocument(EniDocument eniDocument)
        {
            mEniDocument = eniDocument;
        }

        internal ChangeLog GetChangeLog()
        {
            return mChangeLog;
        }

        internal void SetChangeLog(ChangeLog changeLog)
        {
            mChangeLog = changeLog;
        }

        internal CoreSession GetEniEngine()
        {
            return mEniEngine;
        }

        internal void SetEniEngine(CoreSession eniEngine)
        {
            mEniEngine = eniEngine;
        }

        internal ConfigHandle GetEniSlaveLocator()
        {
            // Without an engine session there is no locator. Members that call it directly would
            // then fail.
            if (GetEniEngine() == null)
                return null;
            return GetEniEngine().GetConfigHandle();
        }

        /// <summary>
        /// root slave of the slave tree
        /// 
        /// This slave is a virtual one and holds all configured slaves
        /// </summary>
        public EcSlave FirstSlave
        {
            get
            {
                if (Ports == null)
                    return null;
                // The first real slave is whatever is linked to the virtual root's port B.
                var masterPort = Ports.FirstOrDefault(port => port.Name == EcSlave.SlavePort.PortName.EPortB);
                if (masterPort != null)
                    return masterPort.ConnectedSlave;
                return null;
            }
        }

        internal DeviceSource GetDeviceSource()
        {
            return mDeviceSource;
        }

        private void SetDeviceSource(DeviceSource deviceSource)
        {
            mDeviceSource = deviceSource;
        }

        /// <summary>
        /// return new unique slave ID
        /// </summary>
        /// <returns>
        /// a new unique slave ID
        /// </returns>
        public uint NextUniqueSlaveId
        {
            // This is a post-increment: the current value is returned and the counter then
            // advances. The first id handed out is 1.
            get { return mUniqueDeviceId++; }
        }

        /// <summary>
        /// true, if device is connected to a MPM
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// symbolic device name
        /// </summary>
        public string Name
        {
            get { return GetEniSlaveLocator().GetName(); }
            set
            {
                // The name is written only when it differs, so an unchanged value does not reach
                // the locator.
                if ( !GetEniSlaveLocator().GetName().Equals(value))
                {
                    GetEniSlaveLocator().SetName(value);
                }
            }
        }

        /// <summary>
        /// The device description.
        /// </summary>
        /// <value>
        /// The device description.
        /// </value>
        public string Description
        {
            get { return Emi == null ? AppStrings.ResourceStrings.DefaultDescription() : Emi.Description; }
        }

        /// <summary>
        /// custom properties that are stored in ENI file
        /// </summary>
        public EcCustomPropertyList CustomProperties { get; protected set; }

        /// <summary>
        /// root slave of the slave tree
        /// </summary>
        public EcSlave RootSlave
        {
            get { return mRootSlave; }
        }

        internal int GetScanGeneration()
        {
            return mScanGeneration;
        }

        internal void SetScanGeneration(int scanGeneration)
        {
            mScanGeneration = scanGeneration;
        }

        /// <summary>
        /// query/set flag, if ethernet adapters list is dirty
        /// </summary>
        public bool NetworkAdapterListIsDirty { protected get; set; }

        /// <summary>
        /// Assigned System network adapter to the device.
        /// </summary>
        public NetworkInterface AssignedNetworkAdapter
        {
            get
            {
                if (NetworkAdapters.Count > 0)
                {
                    var indexInSettings = SettingsData.Settings.SelectedNetworkAdapter;
                    // An out-of-range saved index falls back to the first adapter without
                    // correcting the setting.
                    if (indexInSettings >= 0 && indexInSettings < NetworkAdapters.Count)
                        return NetworkAdapters[indexInSettings];
                    return NetworkAdapters[0];
                }
                return null;
            }

            set
            {
                // An adapter that is not in the list, or null, stores index 0.
                var actualSelectedIndex = 0;
                for (int i = 0; i < NetworkAdapters.Count; i++)
                {
                    if (value == NetworkAdapters[i])
                    {
                        actualSelectedIndex = i;
                        break;
                    }
                }
                SettingsData.Settings.SelectedNetworkAdapter = actualSelectedIndex;
            }
        }

        /// <summary>
        /// Query list of system ethernet adapters.
        /// </summary>
        /// <returns>
        /// list of system ethernet adapters.
        /// </returns>
        public List<NetworkInterface> NetworkAdapters { get; private set; }

        /// <summary>
        /// query list of TAP network adapters.
        /// </summary>
        /// <returns>
        /// list of TAP network adapters.
        /// </returns>
        public List<NetworkInterface> TapNetworkAdapters { get; private set; }

        /// <summary>
        /// Gets or sets the Master Unit this configure device is using.
        /// </summary>
        /// <value>
        /// Master Unit this configure device is using
        /// </value>
        public EcEmi Emi { get; set; }

        /// <summary>
        /// returns a flag if update dependency needs to be executed
        /// </summary>
        public bool UpdateDependenciesNeeded
        {
            get
            {
                return GetEniSlaveLocator().IsUpdateNeeded();
            }
        }

        /// <summary>
        /// returns a flag if flags if device contains imported safety slaves
        /// </summary>
        public bool ContainsImportedSafetySlaves
        {
            get
            {
                return GetEniSlaveLocator().HasImportedSafetySlaves();
            }
        }

        /// <summary>
        /// device setting from EtherCAT Master view
        /// </summary>
        public EcDeviceCfgSettings SettingsData { get; private set; }

        /// <summary>
        /// groups from EtherCAT Master view
        /// </summary>
        public EcDeviceCfgGroups GroupsData { get; private set; }

        /// <summary>
        /// global variables from EtherCAT Master view
        /// </summary>
        public EcDeviceCfgVariables VariablesData { get; private set; }

        /// <summary>
        /// slave to slave mapping from EtherCAT Master view
        /// </summary>
        public EcDeviceCfgSlaveToSlave SlaveToSlaveData { get; private set; }

        /// <summary>
        /// trace data from EtherCAT Master view
        /// </summary>
        public EcDeviceCfgTraceData TraceData { get; private set; }

        /// <summary>
        /// ports of master
        /// </summary>
        public List<EcSlave.SlavePort> Ports
        {
            get
            {
                if (RootSlave == null)
                    return null;
                return RootSlave.Ports;
            }
        }

        /// <summary>
        /// Gets a flag whether this instance is scan without revision is possible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is scan without revision is possible; otherwise, <c>false</c>.
        /// </value>
        public bool IsScanWithoutRevisionPossible { get; set; }

        /// <summary>
        /// List of slaves of the device
        /// </summary>
        public ReadOnlyCollection<EcSlave> Slaves { get; private set; }

        /// <summary>
        /// List of slaves sorted by ascending bus address.
        /// </summary>
        public ReadOnlyCollection<EcSlave> SlavesInBusOrder
        {
            get
            {
                var ecSlaves = new List<EcSlave>();
                foreach (var slaveInfo in GetEniSlaveLocator().GetSlavesInBusOrder())
                {
                    // Bus order comes from the locator and slaves are matched by address.
                    // Addresses with no matching slave are skipped.
                    var ecSlave = Slaves.FirstOrDefault(x => x.GetEniSlave().Address == slaveInfo.Address);
                    if (ecSlave != null)
                        ecSlaves.Add(ecSlave);
                }
                return ecSlaves.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets or sets last ESM scan or null.
        /// </summary>
        /// <value>
        /// Last ESM scan or null.
        /// </value>
        public byte[] LastScan { get; set; }

        /// <summary>
        /// Gets or sets disabled slaves.
        /// </summary>
        /// <value>
        /// Disabled slaves.
        /// </value>
        public List<DisabledSlave> DisabledSlaves { get; private set; }

        internal ConfigurationStore GetConfigurationStore()
        {
            return mConfigurationStore;
        }

        private void SetConfigurationStore(ConfigurationStore configurationStore)
        {
            mConfigurationStore = configurationStore;
        }

        internal DeviceSnapshotCache GetSnapshotCache()
        {
            return mSnapshotCache;
        }

        private void SetSnapshotCache(DeviceSnapshotCache snapshotCache)
        {
            mSnapshotCache = snapshotCache;
        }

        /// <summary>
        /// Caches the snapshot of the change log until new records are added.
        /// </summary>
        internal class DeviceSnapshotCache
        {
            private readonly EcDevice mDevice;
            private ChangeLog.ChangeSnapshot mSnapshot;
            private int mRecordCount;

            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="device">The device.</param>
            public DeviceSnapshotCache(EcDevice device)
            {
                mDevice = device;
            }

            /// <summary>
            /// Gets the snapshot, recreated if the change log has changed.
            /// </summary>
            /// <returns>the current snapshot</returns>
            public ChangeLog.ChangeSnapshot GetSnapshot()
            {
                // The cache is keyed on the record count only. Arguments changed in place through
                // SetArguments leave the count unchanged, so the cached snapshot is kept.
                if (mSnapshot == null || mRecordCount != mDevice.GetChangeLog().Commands.Count)
                {
                    mSnapshot = mDevice.GetChangeLog().BuildBatches();
                    mRecordCount = mDevice.GetChangeLog().Commands.Count;
                }
                return mSnapshot;
            }
        }

        /// <summary>
        /// Helper class to store configuration data blocks by id.
        /// </summary>
        internal class ConfigurationStore
        {
            private uint mNextFreeKey;
            private List<StoreEntry> mEntries;

            /// <summary>
            /// Gets the stored entries.
            /// </summary>
            /// <returns>list of entries</returns>
            public List<StoreEntry> GetEntries()
            {
                return mEntries;
            }

            private void SetEntries(List<StoreEntry> entries)
            {
                mEntries = entries;
            }

            /// <summary>
            /// constructor
            /// </summary>
            public ConfigurationStore()
            {
                SetEntries(new List<StoreEntry>());
            }

            /// <summary>
            /// assigns a data of size into data buffer
            /// </summary>
            /// <param name="key"></param>
            /// <param name="data"></param>
            public void AddEntry(uint key, byte[] data)
            {
                // This keeps the counter at the highest explicit key so AddOrGetId does not hand
                // it out again. It does not check for duplicates, so the same key can be added
                // twice.
                if (key > mNextFreeKey)
                    mNextFreeKey = key;
                var newEntry = new StoreEntry();
                newEntry.SetId(key);
                newEntry.SetData(data);
                GetEntries().Add(newEntry);
            }

            /// <summary>
            /// Gets the associated user data key.
            /// </summary>
            /// <param name="data">The data.</param>
            /// <returns>
            /// Assinged key value.
            /// </returns>
            public uint AddOrGetId(byte[] data)
            {
                // Entries are deduplicated by content. Data equal to an entry's current bytes or
                // to its pre-upgrade bytes returns that entry's existing id.
                var usedDataEntry = GetEntries().FirstOrDefault(entry =>
                                                                entry.GetData().SequenceEqual(data) ||
                                                                (entry.GetUpgradedData() != null &&
                                                                 entry.GetUpgradedData().SequenceEqual(
                                                                     data)));
                if (usedDataEntry != null)
                    return usedDataEntry.GetId();
                // The key is pre-incremented, so a new key is always one above the highest key
                // seen so far. For example, after AddEntry with keys 3 and 7, the next new key is
                // 8. The key 0 is never issued here.
                var key = ++mNextFreeKey;
                var newEntry = new StoreEntry();
                newEntry.SetId(key);
                newEntry.SetData(data);
                GetEntries().Add(newEntry);
                return key;
            }

            /// <summary>
            /// Gets the associated user data.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <returns>Associated data, if found, otherwise null</returns>
            public EcConfiguration LoadConfiguration(uint key)
            {
                var usedDataEntry = GetEntries().FirstOrDefault(entry => entry.GetId() == key);
                if (usedDataEntry != null)
                {
                    // The block is returned in its original, pre-upgrade form. The upgraded form
                    // only replaces the stored bytes.
                    var oldConfig = EcConfiguration.LoadConfigurationForRead(usedDataEntry.GetData(), false);
                    if (oldConfig != null)
                    {
                        byte[] upgradedConfig = EcConfiguration.GetUpgradedConfigForRead(usedDataEntry.GetData());
                        if (upgradedConfig !=
                            null) // an upgrade occurred => preserve the old config and return new one instead
                        {
                            // The old bytes are kept as upgraded data so that AddOrGetId still
                            // finds this entry for the old form of the block.
                            usedDataEntry.SetUpgradedData(usedDataEntry.GetData());
                            usedDataEntry.SetData(upgradedConfig);
                        }
                        return oldConfig;
                    }
                }
                return null;
            }

            /// <summary>
            /// Removes the associated user data.
            /// </summary>
            /// <param name="key">The key.</param>
            public void RemoveEntry(uint key)
            {
                var usedDataEntry = GetEntries().FirstOrDefault(entry => entry.GetId() == key);
                if (usedDataEntry != null)
                    GetEntries().Remove(usedDataEntry);
            }

            /// <summary>
            /// Purges the stored data that is no longer referenced by the change log of the device.
            /// </summary>
            /// <param name="device">The device.</param>
            public static void CleanUnusedEntries(EcDevice device)
            {
                var usedKeys = new List<uint>();
                // Store records keep their data key at argument 5.
                foreach (var record in device.GetChangeLog().Commands.Where(entry => entry.Operation == ChangeLog.ChangeKind.Code27).ToList())
                {
                    var arguments = device.GetChangeLog().GetValues(record);
                    // A store record with fewer than six arguments ends the cleanup without
                    // purging anything.
                    if (arguments.Length < 6)
                        return;
                    var userDataKey = (uint)arguments[5];
                    if (usedKeys.All(key => key != userDataKey))
                        usedKeys.Add(userDataKey);
                }
                // When the counts are equal the store is taken as fully used and left unchanged.
                if (device.GetConfigurationStore().GetEntries().Count == usedKeys.Count)
                    return;
                // The new list follows the order in which keys first appear in the change log.
                // Keys with no stored entry are dropped.
                device.GetConfigurationStore().SetEntries(
                    usedKeys.Select(key => device.GetConfigurationStore().GetEntries().FirstOrDefault(entry => entry.GetId() == key))
                            .Where(saveUserDataKey => saveUserDataKey != null).ToList());
            }

            /// <summary>
            /// Helper class holding one stored data block.
            /// </summary>
            public class StoreEntry
            {
                private uint mKey;
                private byte[] mValue;
                private byte[] mOriginalValue;

                /// <summary>
                /// Gets the key.
                /// </summary>
                public uint GetId()
                {
                    return mKey;
                }

                /// <summary>
                /// Sets the key.
                /// </summary>
                public void SetId(uint key)
                {
                    mKey = key;
                }

                /// <summary>
                /// Gets the value.
                /// </summary>
                public byte[] GetData()
                {
                    return mValue;
                }

                /// <summary>
                /// Sets the value.
                /// </summary>
                public void SetData(byte[] value)
                {
                    mValue = value;
                }

                /// <summary>
                /// The original value from ENI file if an xml upgrade was required.
                /// </summary>
                public byte[] GetUpgradedData()
                {
                    return mOriginalValue;
                }

                /// <summary>
                /// Sets the original value from ENI file if an xml upgrade was required.
                /// </summary>
                public void SetUpgradedData(byte[] value)
                {
                    mOriginalValue = value;
                }
            }
        }

        /// <summary>
        /// A disabled slave together with its disabled children
        /// </summary>
        public class DisabledSlave
        {
            private EcSlave mHead;
            private List<EcSlave> mChildren;

            /// <summary>
            /// Gets or sets the head of the disabled slaves
            /// </summary>
            public EcSlave Head
            {
                get
                {
                    return mHead;
                }
                set
                {
                    mHead = value;
                }
            }
            /// <summary>
            /// Gets or sets the children of the disabled slave
            /// </summary>
            public List<EcSlave> Children
            {
                get
                {
                    return mChildren;
                }
                set
                {
                    mChildren = value;
                }
            }
            /// <summary>
            /// Gets all the slaves of the disabled slave
            /// </summary>
            public List<EcSlave> Members
            {
                get
                {
                    // The head always comes first, followed by the children in their stored order.
                    List<EcSlave> tempvalue = new List<EcSlave> { Head };
                    tempvalue.AddRange(Children);
                    return tempvalue;
                }
            }

            /// <summary>
            /// Construcor
            /// </summary>
            public DisabledSlave()
            {
                Children = new List<EcSlave>();
            }
        }

        /// <summary>
        /// Flat description of the slave tree of a device
        /// </summary>
        public class DeviceTree
        {
            private List<Entry> mEntries;
            private uint mNextHcGroup;

            /// <summary>
            /// Gets or sets the entries of the tree.
            /// </summary>
            public List<Entry> Entries
            {
                get
                {
                    return mEntries;
                }
                set
                {
                    mEntries = value;
                }
            }

            /// <summary>
            /// Gets a sorted copy of the entries.
            /// </summary>
            public List<Entry> SortedEntries
            {
                get
                {
                    var sortedEntries = new List<Entry>();
                    sortedEntries.AddRange(Entries);
                    sortedEntries.Sort();
                    return sortedEntries;
                }
            }

            /// <summary>
            /// constructor
            /// </summary>
            public DeviceTree()
            {
                Entries = new List<Entry>();
            }

            /// <summary>
            /// Adds an entry for the given slave.
            /// </summary>
            /// <param name="slave">The slave.</param>
            public void Add(EcSlave slave)
            {
                EntryType type;
                uint parentSlave = 0;
                string parentPort = AppStrings.ResourceStrings.DefaultParentPort();
                if (slave.Parent != null)
                {
                    // A child of the root becomes a master entry. A slave without a parent becomes
                    // a hot connect entry.
                    type = slave.Parent.IsRootSlave ? EntryType.EMaster : EntryType.ESlave;
                    parentSlave = slave.Parent.Address;
                    var port = slave.Parent.Ports.FirstOrDefault(item => item.ConnectedSlave == slave);
                    if (port != null)
                        parentPort = EcSlave.SlavePort.GetPortShortName(port.Name);
                }
                else
                {
                    type = EntryType.EHcSlave;
                }
                Entries.Add(new Entry
                {
                    Slave = slave.Address,
                    ParentSlave = parentSlave,
                    ParentPort = parentPort,
                    HcGroup = type == EntryType.EHcSlave ? mNextHcGroup++ : 0u,
                    Type = type
                });
            }

            /// <summary>
            /// Adds an entry.
            /// </summary>
            /// <param name="slave">address of the slave</param>
            /// <param name="parentSlave">address of the parent slave</param>
            /// <param name="parentPort">port of the parent slave</param>
            /// <param name="type">type of the entry</param>
            public void Add(uint slave, uint parentSlave, string parentPort, EntryType type)
            {
                Entries.Add(new Entry
                {
                    Slave = slave,
                    ParentSlave = parentSlave,
                    ParentPort = parentPort,
                    HcGroup = type == EntryType.EHcSlave ? mNextHcGroup++ : 0u,
                    Type = type
                });
            }

            /// <summary>
            /// Compares the entries of both trees.
            /// </summary>
            /// <param name="deviceTree">tree to compare with</param>
            /// <returns>true, if both trees hold the same entries</returns>
            public bool Equals(DeviceTree deviceTree)
            {
                // Both trees are sorted by text form before comparison, so the order in which
                // entries were added does not matter.
                if (Entries.Count != deviceTree.Entries.Count)
                    return false;
                var ownEntries = SortedEntries;
                var otherEntries = deviceTree.SortedEntries;
                for (int i = 0; i < ownEntries.Count; i++)
                {
                    if (!ownEntries[i].ToString().Equals(otherEntries[i].ToString()))
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Creates a tree from the slaves of a device.
            /// </summary>
            /// <param name="device">The device.</param>
            /// <returns>the new tree</returns>
            public static DeviceTree FromEcDevice(EcDevice device)
            {
                var deviceTree = new DeviceTree();
                foreach (var slave in device.Slaves)
                    deviceTree.Add(slave);
                return deviceTree;
            }

            /// <summary>
            /// Checks whether every slave can be reached from a master or hot connect entry.
            /// </summary>
            /// <param name="unconnectedSlave">first slave that is not connected</param>
            /// <returns>true, if all slaves are connected</returns>
            public bool AreAllSlavesConnected(out uint unconnectedSlave)
            {
                unconnectedSlave = 0;
                var sortedEntries = SortedEntries;
                // Every master and hot connect entry counts as a starting point. Plain slaves must
                // be reachable from one of them through their parent addresses.
                var rootEntries = sortedEntries.Where(entry => entry.Type != EntryType.ESlave).ToList();
                var slaveEntries = sortedEntries.Where(entry => entry.Type == EntryType.ESlave).ToList();
                foreach (var slaveEntry in slaveEntries)
                {
                    if (!rootEntries.Any(rootEntry => IsReachable(slaveEntries, rootEntry, slaveEntry.Slave)))
                    {
                        // Only the first unreachable slave in sorted order is reported. The out
                        // value is 0 when all are connected.
                        unconnectedSlave = slaveEntry.Slave;
                        return false;
                    }
                }
                return true;
            }

            private bool IsReachable(List<Entry> entries, Entry parent, uint slave)
            {
                if (parent.Slave == slave)
                    return true;
                foreach (var child in entries.Where(entry => entry.ParentSlave == parent.Slave).ToList())
                {
                    if (IsReachable(entries, child, slave))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// One slave of the tree
            /// </summary>
            public class Entry : IComparable
            {
                private uint mSlave;
                private uint mParentSlave;
                private string mParentPort;
                private EntryType mType;
                private uint mHcGroup;

                /// <summary>
                /// address of the slave
                /// </summary>
                public uint Slave
                {
                    get { return mSlave; }
                    set { mSlave = value; }
                }

                /// <summary>
                /// address of the parent slave
                /// </summary>
                public uint ParentSlave
                {
                    get { return mParentSlave; }
                    set { mParentSlave = value; }
                }

                /// <summary>
                /// port of the parent slave
                /// </summary>
                public string ParentPort
                {
                    get { return mParentPort; }
                    set { mParentPort = value; }
                }

                /// <summary>
                /// type of the entry
                /// </summary>
                public EntryType Type
                {
                    get { return mType; }
                    set { mType = value; }
                }

                /// <summary>
                /// hot connect group
                /// </summary>
                public uint HcGroup
                {
                    get { return mHcGroup; }
                    set { mHcGroup = value; }
                }

                /// <summary>
                /// text form of the entry
                /// </summary>
                public override string ToString()
                {
                    if (Type == EntryType.EMaster)
                        return string.Format(AppStrings.ResourceStrings.MasterEntryFormat(), Slave);
                    if (Type == EntryType.EHcSlave)
                        return string.Format(AppStrings.ResourceStrings.HcSlaveEntryFormat(), Slave, HcGroup);
                    return string.Format(AppStrings.ResourceStrings.SlaveEntryFormat(), Slave, ParentSlave, ParentPort, Type);
                }

                /// <summary>
                /// compares the text forms
                /// </summary>
                public int CompareTo(object obj)
                {
                    // The ordering is the ordinal-independent string comparison of the text forms,
                    // not a numeric order of addresses.
                    return ToString().CompareTo(obj.ToString());
                }
            }

            /// <summary>
            /// type of a tree entry
            /// </summary>
            public enum EntryType
            {
                EUnknown = 0,
                ESlave = 1,
                EMaster = 2,
                EHcSlave = 3,
            }
        }

        #region public methods

        /// <summary>
        /// factory function for configure device.
        /// </summary>
        /// <param name="deviceSource">
        /// The device source.
        /// </param>
        /// <param name="emi">
        /// The emi.
        /// </param>
        /// <returns>
        /// new device if device data has been created successfully, otherwise null.
        /// </returns>
        internal static EcDevice CreateDevice(DeviceSource deviceSource, EcEmi emi = null)
        {
            if (EcResources.Logger.InternalError.AssertArgument(deviceSource != null && deviceSource.Configuration != null, null))
                return null;
            var newDevice = new EcDevice(deviceSource, emi);

            // The settings are written once before the first read so that OnUpdateDependency reads
            // a populated settings block.
            newDevice.SettingsData.Write(newDevice.SettingsData.Settings, false);
            newDevice.OnUpdateDependency();
            return newDevice;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="deviceSource">The device source.</param>
        /// <param name="emi">The emi.</param>
        internal EcDevice(DeviceSource deviceSource, EcEmi emi)
        {
            CustomProperties = new EcCustomPropertyList();
            SetConfigurationStore(new ConfigurationStore());
            SetSnapshotCache(new DeviceSnapshotCache(this));
            SetDeviceSource(deviceSource);
            UpdateNetworkAdapterList(false);
            
            // The master unit is cloned so later changes to the caller's object are not shared.
            // The hash is built from the argument as given, which may be null.
            Emi = emi != null ? emi.Clone() : new EcEmi();
            Emi.Hash = EcEmi.BuildHash(emi);

            SetChangeLog(new ChangeLog());
            Slaves = new List<EcSlave>().AsReadOnly();

            SetEniDocument(new EniDocument(this));
            // The engine session must exist before Name is set and before the root slave is
            // created, because both use the locator.
            var session = new CoreSession(GetDeviceSource(), null);
            session.CopyModulesCache(GetDeviceSource().Interface);
            SetEniEngine(session);

            Name = AppStrings.ResourceStrings.DefaultMasterName();
            // The root slave is created with unique id 0. The counter starts at 1, so configured
            // slaves never get 0 from it.
            mRootSlave = EcSlave.CreateFromEni(this, GetEniSlaveLocator().GetRootEniSlave(), 0u);
            mRootSlave.IsRootSlave = true;
            mRootSlave.SendNameChange(AppStrings.ResourceStrings.DefaultMasterName());
            // A master name taken from the master unit overrides the default name set just above.
            DoNameFromMasterEmi();

            SettingsData = EcDeviceCfgSettings.Create(this);
            GroupsData = EcDeviceCfgGroups.Create(this);
            VariablesData = EcDeviceCfgVariables.Create(this);
            SlaveToSlaveData = EcDeviceCfgSlaveToSlave.Create(this);
            TraceData = EcDeviceCfgTraceData.Create(this);
            
            DisabledSlaves = new List<DisabledSlave>();
        }

        /// <summary>
        /// do a special master name handling
        /// </summary>
        private void DoNameFromMasterEmi()
        {
            // The name is replaced only when the master unit provides a non-empty value.
            if (!string.IsNullOrEmpty(
                    Emi.MasterGrp[AppStrings.ResourceStrings.MasterNameKey()].Value))
                Name = Emi.MasterGrp[AppStrings.ResourceStrings.MasterNameKey()].Value;
        }

        /// <summary>
        /// The dispose method for this class for the IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose function, that handles Dispose of configured IDisposable parts.
        /// </summary>
        /// <param name="disposing"> if true is given, all configured data can be disposed, otherwise only non volatile
        /// memory is allowed to be disposed. </param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// updates dependcies of device, b/c something has changed
        /// </summary>
        /// <param name="force">true to do a full update of device dependencies</param>
        /// <returns>true if dependency update was successful</returns>
        public bool UpdateDependencies(bool force = false)
        {
            // Started and stopped are raised around every update, including one that returns
            // false.
            GetDeviceSource().OnCallback(SeldaLorCode.EStatUpdateDependenciesStarted, new object[] { this });
            bool result = UpdateDependenciesIntern(force);
            GetDeviceSource().OnCallback(SeldaLorCode.EStatUpdateDependenciesStopped, new object[] { this });
            return result;
        }

        private bool UpdateDependenciesIntern(bool force)
        {
            // do rebuild eni file only, if something has changed
            if (!GetEniDocument().Rebuild(force))
                return false;

            // now a rebuild of slave tree config has to be done
            RootSlave.ReloadFromEni(GetEniSlaveLocator().GetRootEniSlave());

            // The counter is synced after the ENI reload and before any slave is created, so new
            // ids lie above every id in the document.
            SyncUniqueSlaveIdCounter();

            var tempConfiguredSlavesById = new Dictionary<EcEniSlave, EcSlave>();

            // recreate all configured slaves as EC Object and save in a temporary list
            foreach (var eniSlave in GetEniSlaveLocator().GetSlaves())
            {
                var createdSlave = TryFindSlaveBasedOnEniSlaveAndReturn(GetEniDocument().GetSlaveIds()[eniSlave], eniSlave);

                // Adding the same ENI slave twice would throw, since the dictionary is keyed on
                // it.
                tempConfiguredSlavesById.Add(eniSlave, createdSlave);

                // user property must be reread a second time because link data CustomProperties was not available before
                var userDataLink =
                    GetEniDocument().GetGeneralProperties().FirstOrDefault(
                        x => x.Key == GetEniDocument().GetSlaveIds()[eniSlave]);
                if (userDataLink != null)
                {
                    // The custom properties are reread here and the general property is then
                    // removed, so each link is consumed once.
                    createdSlave.CustomProperties.DeserializeXml(GetEniDocument().GetSlaveIds()[eniSlave], GetEniDocument().GetGeneralProperties());
                    GetEniDocument().GetGeneralProperties().Remove(userDataLink);
                }
            }

            var tempDisabledSlaves = new List<DisabledSlave>();
            // recreate all disabled slaves as EC Object and save in all available disabled slaves
            foreach (var disabledSlaveGroup in GetEniDocument().GetDisabledSlaveGroups())
            {
                var head = new DisabledSlave();
                head.Head = TryFindSlaveBasedOnEniSlaveAndReturn(disabledSlaveGroup.GetHead().Key, disabledSlaveGroup.GetHead().Value);

                foreach (var disabledSlave in disabledSlaveGroup.GetChildren())
                {
                    var child = TryFindSlaveBasedOnEniSlaveAndReturn(disabledSlave.Key, disabledSlave.Value);
                    head.Children.Add(child);
                }
                tempDisabledSlaves.Add(head);
            }
            // The disabled groups are replaced as a whole after their members have been looked up
            // in the old groups.
            DisabledSlaves = tempDisabledSlaves;

            // Slaves keeps the order of the ENI slave list.
            Slaves = tempConfiguredSlavesById.Select(x => x.Value).ToList().AsReadOnly();

            // disconnect all
            if (RootSlave != null)
            {
                // The root ports are emptied first because ConnectSlaveToPortCore refuses a port
                // that is already occupied.
                foreach (var port in RootSlave.Ports)
                    port.ConnectedSlave = null;
            }

            // The first configured slave is attached to the root, which ConnectSlaveToPort maps to
            // the root's port B.
            var firstConfiguredSlave = GetEniSlaveLocator().GetSlaves().Count > 0 ? GetEniSlaveLocator().GetSlaves()[0] : null;
            // rebuild slave tree structure
            foreach (var eniSlave in GetEniSlaveLocator().GetSlaves())
            {
                if (eniSlave != null)
                {
                    // first enforce rebuild of the root slave connection
                    if (eniSlave == firstConfiguredSlave)
                    {
                        var childSlave = tempConfiguredSlavesById[eniSlave];

                        if (childSlave == null)
                            continue;
                        childSlave.Device.ConnectSlaveToPort(null, EcSlave.SlavePort.PortName.EPortUndef, childSlave);
                    }

                    foreach (var portConfig in eniSlave.Ports)
                    {
                        // Port A is the slave's own upstream side. Only the downstream ports
                        // create links to children.
                        if (portConfig.Name != EcEniSlave.SlavePort.PortName.EPortA)
                        {
                            if (portConfig.ConnectedSlave != null)
                            {
                                var currentSlave = tempConfiguredSlavesById[eniSlave];
                                var previousSlave = tempConfiguredSlavesById[portConfig.ConnectedSlave];

                                if (currentSlave != null && previousSlave != null)
                                {
                                    var targetPort = EcSlave.SlavePort.PortName.EPortUndef;
                                    if (portConfig.Name == EcEniSlave.SlavePort.PortName.EPortA)
                                        targetPort = EcSlave.SlavePort.PortName.EPortA;
                                    else if (portConfig.Name == EcEniSlave.SlavePort.PortName.EPortB)
                                        targetPort = EcSlave.SlavePort.PortName.EPortB;
                                    else if (portConfig.Name == EcEniSlave.SlavePort.PortName.EPortC)
                                        targetPort = EcSlave.SlavePort.PortName.EPortC;
                                    else if (portConfig.Name == EcEniSlave.SlavePort.PortName.EPortD)
                                        targetPort = EcSlave.SlavePort.PortName.EPortD;

                                    // The slave found on the port is connected as the child on the
                                    // matching port of the current slave.
                                    ConnectSlaveToPort(currentSlave, targetPort, previousSlave);
                                }
                            }
                        }
                    }
                }
            }

            CheckProtocolSupport();

            CheckBlockedSlaves();

            // to all updates to all known slaves, so they can update its dependent data,too
            foreach (var slaveData in Slaves)
            {
                slaveData.OnUpdateDependency();
            }

            // The verify event is raised only when the engine holds no name-only process variable
            // data.
            if (!GetEniDocument().ContainsNameOnlyProcessVariableData())
            {
                GetDeviceSource().OnCallback(SeldaLorCode.EStatOnVerifyDependencies, new object[] { this });
            }

            OnUpdateDependency();
            return true;
        }

        /// <summary>
        /// makes sure, that new slave id is greater than max used slave unique id.
        /// </summary>
        /// <param name="uniqueId">
        /// Unique slave id to check for or null, if max slave unique slave is to be used.
        /// </param>
        internal void SyncUniqueSlaveIdCounter(uint? uniqueId = null)
        {
            if (uniqueId.HasValue)
            {
                // check if new slave unique id is not below the current one
                // and reassign new id if so.
                if (uniqueId.Value >= this.mUniqueDeviceId)
                    this.mUniqueDeviceId = uniqueId.Value + 1;
            }
            else if (GetEniDocument().GetSlaveIds().Count > 0)
            {
                // slave id was not known, so just do a lookup which is the max
                // id of all currently known slaves.
                var maxId = GetEniDocument().GetSlaveIds().Max(slaveInfo => slaveInfo.Value);
                // With ids {2, 9} and counter 4 the counter becomes 10, so the next slave id
                // cannot collide with a loaded one.
                if (maxId >= mUniqueDeviceId)
                    mUniqueDeviceId = maxId + 1;
            }
        }

        private void CheckProtocolSupport()
        {
            foreach (var slave in Slaves)
            {
                // Only the first slave using SoE on a master unit without SoE support is reported,
                // and processing goes on.
                if (!Emi.FeaturesGrp[AppStrings.ResourceStrings.SoeSupportKey()].GetAsBoolean(EcEmiProperty.EObject.EValue)
                    && slave.HasFeature(EcEniSlave.EFeature.ESoe))
                {
                    GetDeviceSource().OnCallback(
                        SeldaLorCode.EErrProtocolIsNotSupportedFromMaster,
                        new object[] { slave.Name, AppStrings.ResourceStrings.SoeSupportKey() });
                    return;
                }
            }
        }

        /// <summary>
        /// reports the first slave that is blocked by the default settings
        /// </summary>
        private void CheckBlockedSlaves()
        {
            if (EcDefaultSettings.BlockedSlaveRules.Count == 0)
                return;
            foreach (var slave in Slaves)
            {
                foreach (var rule in EcDefaultSettings.BlockedSlaveRules)
                {
                    if (rule.Type == EcDefaultSettings.BlockedSlaveRule.EType.EVendorIdAndProductCode)
                    {
                        // For this rule type, Data[0] holds the vendor id and Data[1] the product
                        // code. Only the first blocked slave is reported.
                        var vendorId = (uint)rule.Data[0];
                        var productCode = (uint)rule.Data[1];
                        if (slave.VendorId == vendorId && slave.ProductCode == productCode)
                        {
                            GetDeviceSource().OnCallback(SeldaLorCode.EErrSlaveIsNotSupportedFromMaster, new object[] { slave.Name });
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// finds any slave based on its entry from unique or vid/pc/rev from relation with eni file
        /// </summary>
        /// <param name="slaveInfo">
        /// The slave info.
        /// </param>
        /// <param name="slaveMdpInfo">
        /// The slave mdp info.
        /// </param>
        /// <returns>
        /// new ec slave
        /// </returns>
        private EcSlave TryFindSlaveBasedOnEniSlaveAndReturn(uint slaveInfo, EcEniSlave slaveMdpInfo)
        {
            EcSlave targetSlave = null;
            // first search for existing one in slave collection
            foreach (var tempSlave in Slaves)
            {
                if (tempSlave.UniqueSlaveId == slaveInfo)
                {
                    targetSlave = tempSlave;
                    targetSlave.ReloadFromEni(slaveMdpInfo);
                    break;
                }      
            }

            // try to find slaves in disabled slaves
            foreach (var disabledSlave in DisabledSlaves)
            {
                var slave = disabledSlave.Members.FirstOrDefault(item => item.UniqueSlaveId == slaveInfo);
                if (slave != null)
                {
                    targetSlave = slave;
                    targetSlave.ReloadFromEni(slaveMdpInfo);
                    break;
                }
            }

            if (targetSlave == null)
            {
                // No existing object carries this unique id, so a new slave is created that keeps
                // the id from the document.
                targetSlave = EcSlave.CreateFromEni(this, slaveMdpInfo, slaveInfo);
            }
            return targetSlave;
        }

        /// <summary>
        /// connect slave to port
        /// </summary>
        /// <param name="previousSlave">
        /// slave that is connected to previousPort. if this is null, then the master device is used
        /// </param>
        /// <param name="previousPort">
        /// port of slave that is to be connected to newSlave. if nothing is given, then slave port out of previous
        /// slave is used
        /// </param>
        /// <param name="newSlave">
        /// current slave, that will become the child of previousSlave
        /// </param>
        /// <param name="isTree">true, if slaves owns only one parent, false, if it can be connected multiple times</param>
        /// <returns>true, if no error, otherwise false</returns>
        private bool ConnectSlaveToPort(EcSlave previousSlave, EcSlave.SlavePort.PortName previousPort, EcSlave newSlave, bool isTree = false)
        {
            // A null parent means the master itself, always on root port B.
            if (previousSlave == null)
                return ConnectSlaveToPortCore(RootSlave, EcSlave.SlavePort.PortName.EPortB, newSlave, isTree);

            return ConnectSlaveToPortCore(previousSlave, previousPort, newSlave, isTree);
        }

        private bool ConnectSlaveToPortCore(EcSlave previousSlave, EcSlave.SlavePort.PortName previousPort, EcSlave newSlave, bool isTree = false)
        {
            var currentPort = newSlave.Ports.FirstOrDefault(item => item.Name == EcSlave.SlavePort.PortName.EPortA);
            if (currentPort == null)
                return false;
            var previousSlavePort = previousSlave.Ports.FirstOrDefault(item => item.Name == previousPort);
            // A port that is missing or already occupied makes the connection fail without
            // changing anything.
            if (previousSlavePort == null || previousSlavePort.ConnectedSlave != null)
            {
                return false;
            }
            // With isTree set, the ports are only checked and no link is made.
            if (isTree)
                return true;

            // Both directions are linked: the child's port A points to the parent, and the
            // parent's port points to the child.
            currentPort.ConnectedSlave = previousSlave;
            previousSlavePort.ConnectedSlave = newSlave;
            return true;
        }

        /// <summary>
        /// Called after a call to UpdateDependencies() and is responsible for refreshing members
        /// from the .eni data.
        /// </summary>
        protected void OnUpdateDependency()
        {
            SettingsData.Read();
            GroupsData.Read();
            VariablesData.Read();
            SlaveToSlaveData.Read();
            TraceData.Read();
        }

        /// <summary>
        /// Generates the eni.
        /// </summary>
        /// <param name="outStream">The out stream.</param>
        /// <returns>true, if the eni was written</returns>
        public bool GenerateEni(Stream outStream)
        {
            return GetEniSlaveLocator().GenerateEni(outStream);
        }

        /// <summary>
        /// Counts the slaves with mdp support.
        /// </summary>
        /// <returns>number of MDP supports slave</returns>
        public uint CountSlavesWithMdpSupport()
        {
            return CountSlavesWithMdpSupport(Slaves.ToList());
        }

        /// <summary>
        /// Counts the slaves with mdp support.
        /// </summary>
        /// <param name="slaves">
        /// list of slaves.
        /// </param>
        /// <returns>
        /// number of MDP supports slave
        /// </returns>
        private static uint CountSlavesWithMdpSupport(List<EcSlave> slaves)
        {
            // A null list reports an internal error and counts as 0. Null entries in the list are
            // skipped.
            if (EcResources.Logger.InternalError.AssertArgument(slaves != null,
                                                                AppStrings.ResourceStrings.SlavesNullMessage()))
                return 0;

            uint count = 0;
            foreach (var slave in slaves)
            {
                if (slave != null && slave.HasFeature(EcEniSlave.EFeature.EMdp))
                    ++count;
            }

            return count;
        }

        /// <summary>
        /// rebuilds the slave tree from the given tree description.
        /// </summary>
        /// <param name="deviceTree">the tree description</param>
        public void RebuildTree(DeviceTree deviceTree)
        {
            // The tree is stored as a change record. The dependency update that follows runs
            // without force.
            GetChangeLog().AddValues(ChangeLog.ChangeKind.Code19, new object[] { deviceTree });
            UpdateDependencies(false);
        }

        /// <summary>
        /// clears all contained slaves.
        /// </summary>
        public void ClearAllSlaves()
        {
            GetChangeLog().AddEntry(ChangeLog.ChangeKind.Code11);
            UpdateDependencies();
        }

        /// <summary>
        /// Updates and refresh list of network adapters.
        /// </summary>
        /// <param name="onlyIfDirty"> only do update when list is dirty </param>
        /// <returns> true, if network adapter list could be updated successfully </returns>
        public bool UpdateNetworkAdapterList(bool onlyIfDirty)
        {
            if (onlyIfDirty && !NetworkAdapterListIsDirty)
                return true;
            // The dirty flag is cleared before the scan, even when the result turns out unchanged.
            NetworkAdapterListIsDirty = false;

            var tempTapDeviceList = GetTapDevicenames();
            var tempAdapterList = new List<NetworkInterface>();
            var tapTempAdapterList = new List<NetworkInterface>();
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only Ethernet adapters are considered. All other interface types are ignored.
                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    continue;
                // An adapter whose id is in the TAP list goes to the TAP list only, and only if it
                // has IP properties.
                if (tempTapDeviceList.FirstOrDefault(id => id.Equals(adapter.Id)) != null)
                {
                    if(adapter.GetIPProperties() != null)
                        tapTempAdapterList.Add(adapter);
                    continue;
                }
                tempAdapterList.Add(adapter);
            }

            // The lists are compared position by position via ToString. An unchanged main list
            // returns false and leaves the TAP list as it was.
            if (NetworkAdapters != null && NetworkAdapters.Count == tempAdapterList.Count &&
                NetworkAdapters.Count == NetworkAdapters.Where((t, i) => t.ToString().Equals(tempAdapterList[i].ToString())).Count())
                return false;

            NetworkAdapters = tempAdapterList;
            TapNetworkAdapters = tapTempAdapterList;
            return true;
        }

        /// <summary>
        /// get a list of tap device names
        /// </summary>
        /// <returns>
        /// list of device names
        /// </returns>
        private string[] GetTapDevicenames()
        {
            var list = new List<string>();
            return list.ToArray();
        }

        /// <summary>
        /// reset settings data to default ones
        /// </summary>
        /// <param name="resetModulesCache"></param>
        public bool ResetEsiData(bool resetModulesCache)
        {
            // Without cached ESI data nothing is reset, no change is recorded and false is
            // returned.
            if (!GetEniEngine().EsiSlaveCache.CanReloadEsiData())
                return false;
            GetEniEngine().EsiSlaveCache.ReloadEsiData(resetModulesCache);
            GetChangeLog().AddEntry(ChangeLog.ChangeKind.Code21);
            return UpdateDependencies(true);
        }

        /// <summary>
        /// Changes the slave to a new revision.
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <param name="revisionNo">The revision no.</param>
        /// <param name="tryOnly">If set to <c>true</c> return true or false depending on whether a change is possible without actually doing the change.</param>
        /// <returns><code>true</code> if and only if the slave was modified.</returns>
        public bool ChangeSlave(EcSlave slave, uint revisionNo, bool tryOnly = false)
        {
            var result = false;
            // Only the first record that matches the slave is rewritten. With tryOnly set, the
            // method returns true on the first match without touching any record.
            foreach (var callItem in GetChangeLog().Commands)
            {
                if (callItem.Operation == ChangeLog.ChangeKind.Code8
                    || callItem.Operation == ChangeLog.ChangeKind.Code10
                    || callItem.Operation == ChangeLog.ChangeKind.Code9
                    || callItem.Operation == ChangeLog.ChangeKind.Code20)
                {
                    var args = GetChangeLog().GetValues(callItem);
                    // For these four record kinds the slave's unique id is argument 2 and the
                    // revision is argument 5. A record whose argument array is too short is
                    // skipped.
                    if (args.Length < 6 || (uint)args[2] != slave.UniqueSlaveId) continue;
                    if (tryOnly)
                        return true;
                    args[5] = revisionNo;
                    GetChangeLog().SetValues(callItem, args);
                    result = true;
                    break;
                }
                else if (callItem.Operation == ChangeLog.ChangeKind.Code12)
                {
                    var args = GetChangeLog().GetValues(callItem);
                    // SlaveRevisionFive uses a shorter layout: the unique id is argument 1 and the
                    // revision is argument 4.
                    if (args.Length < 5 || (uint)args[1] != slave.UniqueSlaveId) continue;
                    if (tryOnly)
                        return true;
                    args[4] = revisionNo;
                    GetChangeLog().SetValues(callItem, args);
                    result = true;
                    break;
                }
                else if (callItem.Operation == ChangeLog.ChangeKind.Code30)
                {
                    var args = GetChangeLog().GetValues(callItem);
                    // SlaveRevisionSix keeps the unique id at argument 1 but the revision at
                    // argument 5.
                    if (args.Length < 6 || (uint)args[1] != slave.UniqueSlaveId) continue;
                    if (tryOnly)
                        return true;
                    args[5] = revisionNo;
                    GetChangeLog().SetValues(callItem, args);
                    result = true;
                    break;
                }
                else if (callItem.Operation == ChangeLog.ChangeKind.Code31
                         || callItem.Operation == ChangeLog.ChangeKind.Code32
                         || callItem.Operation == ChangeLog.ChangeKind.Code37)
                {
                    var args = GetChangeLog().GetValues(callItem);
                    if (args.Length<7 || (uint)args[2] != slave.UniqueSlaveId) continue;
                    if (tryOnly)
                        return true;
                    args[5] = revisionNo;
                    // These kinds carry a second value after the revision, which is reset to 0
                    // whenever the revision is rewritten.
                    args[6] = 0u;
                    GetChangeLog().SetValues(callItem, args);
                    result = true;
                    break;
                }
                else if (callItem.Operation == ChangeLog.ChangeKind.Code36)
                {
                    var args = GetChangeLog().GetValues(callItem);
                    if (args.Length < 6 || (uint)args[1] != slave.UniqueSlaveId) continue;
                    if (tryOnly)
                        return true;
                    args[4] = revisionNo;
                    // SlaveRevisionEight clears argument 5 together with the revision at argument
                    // 4.
                    args[5] = 0u;
                    GetChangeLog().SetValues(callItem, args);
                    result = true;
                    break;
                }
                else if (callItem.Operation == ChangeLog.ChangeKind.Code33)
                {
                    var args = GetChangeLog().GetValues(callItem);
                    // The test is written positively here, but the layout matches the other
                    // seven-argument kinds: id at 1, revision at 5, argument 6 reset to 0.
                    if (args.Length >= 7 && (uint)args[1] == slave.UniqueSlaveId)
                    {
                        if (tryOnly)
                            return true;
                        args[5] = revisionNo;
                        args[6] = 0u;
                        GetChangeLog().SetValues(callItem, args);
                        result = true;
                        break;
                    }
                }
            }
            if (result)
            {
                // After a record is rewritten, a ResetEsi record is appended and a forced
                // dependency update is run. No record or update happens when nothing matched.
                GetChangeLog().AddEntry(ChangeLog.ChangeKind.Code21);
                UpdateDependencies(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// replaces an existing slave with a new one.
        /// </summary>
        /// <param name="slave1">originating slave</param>
        /// <param name="slave2">
        /// slave that whose position will be filled by originating
        /// slave
        /// </param>
        /// <param name="isDifferentDevice">
        /// true of slave1 and slave2 belongs to different ec devices.
        /// otherwise set to false.
        /// </param>
        /// <param name="skipUpdateDependencies">
        /// if true, update dependency is skipped and it is the duty
        /// of the caller to do a UpdateDependencies() next time
        /// </param>
        /// <returns>
        /// true, if no error, otherwise false
        /// </returns>
        public bool ReplaceSlave(EcSlave slave1, EcSlave slave2, bool isDifferentDevice,
                                 bool skipUpdateDependencies = false)
        {
            // save the position of slave2 relative to all other devices
            var toDeviceIndex = slave2.Device.GetDeviceSource().Configuration.Devices.IndexOf(slave2.Device);
            var toSlaveId = slave2.UniqueSlaveId;
            byte[] deviceData = null;

            // try to move the slave
            if (!slave1.InsertSlaveBefore(slave2, true) && ConfigHandle.FindNodeById(slave1.GetEniSlave(), slave2.GetEniSlave()) == null)
            {
                return false;
            }

            if (isDifferentDevice)
            {
                using (var s = new MemoryStream())
                {
                    // For a copy between devices, the target configuration is serialized first and
                    // passed along to CopySlave.
                    if (!slave2.Device.GetDeviceSource().Configuration.Save(s, true))
                        return false;
                    deviceData = s.ToArray();
                }
            }

            // Batch mode is switched on here. Every return after this point switches it off again.
            slave1.Device.GetEniSlaveLocator().SetLocked(true);
            if (
                !EcSlave.CopySlave(slave1, slave2, toDeviceIndex, toSlaveId, 1, EcSlave.EOperation.ECopySingle, true,
                                   deviceData, EcSlave.SlavePort.PortName.EPortUndef))
            {
                slave1.Device.GetEniSlaveLocator().SetLocked(false);
                return false;
            }

            // After the copy, the parent of slave1 is the newly copied slave.
            var copiedSlave = slave1.Parent;
            // move all next ConnectedSlaves have to be fixed
            var childrenOfCurrentSlave = copiedSlave.Ports.ToArray();
            for (var iport = 0; iport < childrenOfCurrentSlave.Count(); ++iport)
            {
                var port = childrenOfCurrentSlave[iport];
                // Children of the old slave are moved onto the copy's free output ports that have
                // the same name.
                if (port.IsOutput && port.ConnectedSlave == null)
                {
                    var copiedSlavePorts = slave1.Ports.FirstOrDefault(item => item.Name == port.Name);
                    if (copiedSlavePorts?.ConnectedSlave != null)
                    {
                        copiedSlavePorts.ConnectedSlave.OpChangePreviousSlave(copiedSlave, copiedSlavePorts);
                    }
                }
            }

            // remove the slave will do the entire update
            if (!RemoveSlave(slave1, false))
            {
                slave1.Device.GetEniSlaveLocator().SetLocked(false);
                return false;
            }

            // at end, copy name and other misc data
            copiedSlave.Name = slave1.Name;
            copiedSlave.Address = slave1.Address;
            // do UpdateDependencies now
            this.UpdateDependencies();

            // make slave unqiue in name
            var i = 1;
            var newName = slave2.Name;

            // Suffixes count from 2 upward until the name is not used by any slave of the device.
            while (slave1.Device.Slaves.FirstOrDefault(x => x.Name.Equals(newName)) != null)
            {
                newName = string.Format(AppStrings.ResourceStrings.UniqueNameFormat(), slave2.Name, ++i);
            }
            copiedSlave.Name = newName;

            slave1.Device.GetEniSlaveLocator().SetLocked(false);
            // The final update is forced unless the caller asked to skip it.
            UpdateDependencies(!skipUpdateDependencies);

            return true;
        }

        /// <summary>
        /// Creates a slave with SII and ESI from system.
        /// </summary>
        /// <param name="vendorId">Identifier for the vendor.</param>
        /// <param name="productCode">The product code.</param>
        /// <param name="revisionNo">The revision number.</param>
        public EcSlave CreateSlave(uint vendorId, uint productCode, uint revisionNo)
        {
            return EcSlave.CreateSlave(this, vendorId, productCode, revisionNo);
        }

        /// <summary>
        /// tries to add a new slave to end of the slave tree
        /// </summary>
        /// <param name="newSlave">
        /// new slave to append
        /// </param>
        /// <returns>
        /// always true
        /// </returns>
        public bool AddSlave(EcSlave newSlave)
        {
            // The port is left undefined and the result is not checked, so this always reports
            // success.
            RootSlave.AppendSlave(newSlave, EcSlave.SlavePort.PortName.EPortUndef);
            return true;
        }

        /// <summary>
        /// tries to add a new slave by searching the first slave that
        /// can hold another slave
        /// </summary>
        /// <param name="newSlave">
        /// new slave to append
        /// </param>
        /// <returns>
        /// true, if no error, otherwise false
        /// </returns>
        public bool AddSlaveToFirstCompatiblePort(EcSlave newSlave)
        {
            // try to find a capable slave
            EcEniSlave targetSlave;
            EcEniSlave.SlavePort.PortName targetPort;
            // Appending to a free port is tried first. Only when that fails is the slave inserted
            // after a slave that can take it.
            if (ConfigHandle.FindSlavePortForConnect(this.Slaves.Select(x => x.GetEniSlave()).ToList(), newSlave.GetEniSlave(), false,
                                                     out targetSlave, out targetPort))
            {
                var parentSlave = Slaves.FirstOrDefault(device => device.GetEniSlave() == targetSlave);
                if (parentSlave != null)
                    return parentSlave.AppendSlave(newSlave, (EcSlave.SlavePort.PortName) targetPort);
            }

            // try to find a capable slave
            if (ConfigHandle.FindSlavePortForConnect(this.Slaves.Select(x => x.GetEniSlave()).ToList(), newSlave.GetEniSlave(),
                                                     true, out targetSlave, out targetPort))
            {
                var parentSlave = Slaves.FirstOrDefault(device => device.GetEniSlave() == targetSlave);
                if (parentSlave != null)
                    return parentSlave.InsertAfterSlave(newSlave, (EcSlave.SlavePort.PortName)targetPort);

            }
            return false;
        }

        /// <summary>
        /// tries to delete a slave of a slave tree
        /// </summary>
        /// <param name="slave">
        /// slave to delete
        /// </param>
        /// <param name="skipUpdateDependencies">
        /// if true, update dependency is skipped and it is the duty
        /// of the caller to do a UpdateDependencies() next time
        /// </param>
        /// <returns>
        /// true, if no error, otherwise false
        /// </returns>
        public bool RemoveSlave(EcSlave slave, bool skipUpdateDependencies = false)
        {
            var slaves = new List<EcSlave> {slave};
            return RemoveSlaves(slaves, skipUpdateDependencies);
        }

        /// <summary>
        /// Removes the slaves.
        /// </summary>
        /// <param name="slaves">
        /// The slaves.
        /// </param>
        /// <param name="skipUpdateDependencies">
        /// A flag.
        /// </param>
        /// <returns>
        /// true, if succeeded otherwise false.
        /// </returns>
        public bool RemoveSlaves(IEnumerable<EcSlave> slaves, bool skipUpdateDependencies = false)
        {
            // reverse list order b/c remove starts at bottom and is checked from the bottom on up
            var orderedSlaveCollection = slaves.ToList();
            // Removal records are written in reverse input order.
            orderedSlaveCollection.Reverse();
            foreach (var slave in orderedSlaveCollection)
            {
                // A slave without a parent is recorded with parent id 0.
                var parentId = slave.Parent != null ? slave.Parent.UniqueSlaveId : 0u;

                GetChangeLog().AddValues(
                    ChangeLog.ChangeKind.Code122,
                    new object[] { slave.UniqueSlaveId, parentId });
            }

            UpdateDependencies();
            return true;
        }

        /// <summary>
        /// Changes the master unit the configure device is using.
        /// </summary>
        /// <param name="emi">
        /// The data information object.
        /// </param>
        /// <returns>
        /// true, if no error, otherwise false.
        /// </returns>
        public bool ChangeMasterUnit(EcEmi emi)
        {
            // copy instance to get a independent object
            Emi = emi.Clone();

            Emi.Hash = EcEmi.BuildHash(emi);

            // do a special name handling in this case
            DoNameFromMasterEmi();

            // settings data object has cached Settings data from device settings xml file,
            // so when changing to new Master unit, read attribute again from xml which
            // has been refreshed by settings object itself
            SettingsData = EcDeviceCfgSettings.Create(this);

            GetChangeLog().AddEntry(ChangeLog.ChangeKind.Code21);

            UpdateDependencies(true);
            return true;
        }

        /// <summary>
        /// Generate hash value from passed data object
        /// </summary>
        /// <param name="data"></param>
        /// <returns>hash string</returns>
        public string GenerateHash(object data)
        {
            return GetChangeLog().ComputeHash(data);
        }
        
        #endregion

        /// <summary>
        /// Resolves the eni slave of a slave within the given session.
        /// </summary>
        /// <param name="session">the target session</param>
        /// <param name="slave">the slave</param>
        /// <returns>the eni slave of the session</returns>
        internal static EcEniSlave ResolveEniSlave(CoreSession session, EcSlave slave)
        {
            EcEniSlave eniSlave;
            // A positive ENI unique id is looked up by id. Otherwise vendor id, product code and
            // revision are used.
            if (slave.GetEniSlave().UniqueId > 0)
                eniSlave = slave.Device.GetEniEngine().EsiSlaveCache.FindEsiSlaveById(slave.GetEniSlave().UniqueId, true);
            else
                eniSlave = slave.Device.GetEniEngine().EsiSlaveCache.FindEsiSlave(slave.VendorId, slave.ProductCode, slave.RevisionNo, true);

            if (eniSlave != null)
            {
                // When the cache returns a different identity, the slave's own ENI data is copied
                // instead, with group settings and copy links reset.
                if (slave.VendorId != eniSlave.VendorId || slave.ProductCode != eniSlave.ProductCode || slave.RevisionNo != eniSlave.RevisionNo)
                {
                    EcResources.Logger.InternalError.ShowAssertion(AppStrings.ResourceStrings.SlaveMismatchMessage() + slave.Name);
                    eniSlave = slave.GetEniSlave().Copy();
                    eniSlave.ResetGroupSettings();
                    eniSlave.ResetCopyLinks();
                }
            }

            if (eniSlave == null)
            {
                // When the source cache has nothing, the target session's ESI data is tried, and
                // as a last resort the slave's own ENI data is copied.
                eniSlave = session.FindEsiSlave(slave.VendorId, slave.ProductCode, slave.RevisionNo, true);
                if (eniSlave == null)
                {
                    eniSlave = slave.GetEniSlave().Copy();
                    eniSlave.ResetGroupSettings();
                    eniSlave.ResetCopyLinks();
                }
            }

            // The lookup result is not used, so only the cache state it leaves behind is kept.
            if (eniSlave.UniqueId == 0)
                session.EsiSlaveCache.FindEsiSlave(slave.VendorId, slave.ProductCode, slave.RevisionNo, true);

            // An equivalent entry in the target cache is reused. Otherwise a copy is added under
            // the next free unique id.
            var resolvedSlave = session.EsiSlaveCache.FindEsiSlaveByContent(eniSlave);
            if (resolvedSlave == null)
            {
                var uniqueId = session.EsiSlaveCache.NextUniqueId;
                var copiedSlave = eniSlave.Copy();
                copiedSlave.ResetCopyLinks();
                resolvedSlave = session.EsiSlaveCache.Add(uniqueId, copiedSlave);
            }

            // The source engine's changes are merged into the target session after the slave has
            // been resolved.
            session.CopyModulesCache(slave.Device.GetEniEngine());
            return resolvedSlave;
        }
    }
}
