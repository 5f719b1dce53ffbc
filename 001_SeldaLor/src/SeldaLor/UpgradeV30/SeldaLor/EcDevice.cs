using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using App.Engine;
using App.Ethercat.Configuration;
using App.Outline;
using App.SlaveConfiguration;
using EcEniEngine;
using Topology;
using ResourceStrings = SeldaLor.AppStrings.ResourceStrings;
using static App.Outline.ConfigHandle;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// This class represents an EtherCAT device.
    /// </summary>
    public class EcDevice : EcTreeDevice, IDisposable
    {
        #region Public Classes for Project Template Support
        /// <summary>
        /// Serializable data of a disabled slave chain.
        /// </summary>
        public class ConfigDisabledSlave
        {
            /// <summary>
            /// Unique ids of the chain members, matched against Children on load.
            /// </summary>
            public List<uint> Members { get; set; }

            public List<EcTree.ConfigEntry> Tree { get; set; }

            public EcDeviceCfgGroups.Group Group { get; set; }

            public ConfigDisabledSlave()
            {
                Members = new List<uint>();
                Tree = new List<EcTree.ConfigEntry>();
            }
        }

        public class ConfigEsiCache
        {
            /// <summary>
            /// The ESI bytes shared by every slave whose index is in Slaves.
            /// </summary>
            public byte[] Data { get; set; }

            /// <summary>
            /// Indexes into ConfigDevice.Slaves, not unique ids.
            /// </summary>
            public List<int> Slaves { get; set; }
        }

        public class ConfigDevice
        {
            public string Name { get; set; }

            public byte[] Emi { get; set; }

            public List<EcSlave.ConfigSlave> Slaves { get; set; }

            public List<EcTree.ConfigEntry> Tree { get; set; }

            public List<EcDeviceCfgGroups.Group> Groups { get; set; }

            public List<EcDeviceCfgTraceData.Variable> TraceVariables { get; set; }

            public List<EcDeviceCfgSlaveToSlave.CopyLink> CopyLinks { get; set; }

            /// <summary>
            /// Serialize does not fill this list.
            /// </summary>
            public List<ConfigDisabledSlave> DisabledSlaves { get; set; }

            public EcDeviceCfgSettings.DeviceSettings Settings { get; set; }

            public List<EcDeviceCfgCyclicTasks.MasterSyncUnit> MasterSyncUnits { get; set; }

            public List<EcDeviceCfgCyclicTasks.SyncUnitPair> SyncUnitPairs { get; set; }

            public List<EcConfiguration.KeyValue<string, string>> CustomProperties { get; set; }

            public List<ConfigEsiCache> EsiCache { get; set; }
        }

        public class ProjectTemplate
        {
            /// <summary>
            /// File path of the project template.
            /// </summary>
            public string Path { get; set; }

            /// <summary>
            /// Should the revision from the project template be ignored.
            /// </summary>
            public bool IgnoreRevision { get; set; }
        }
        #endregion

        #region Internal Classes for Project Template Support
        internal class DisabledSlaveGroup
        {
            private List<EcSlave> _slaves;
            private EcTree _tree;
            private EcDeviceCfgGroups.Group _group;

            public List<EcSlave> GetSlaves()
            {
                return _slaves;
            }

            public void SetSlaves(List<EcSlave> slaves)
            {
                _slaves = slaves;
            }

            public EcTree GetTree()
            {
                return _tree;
            }

            public void SetTree(EcTree tree)
            {
                _tree = tree;
            }

            public EcDeviceCfgGroups.Group GetGroup()
            {
                // The group may be null, and RestoreDisabledSlaves then adds no group.
                return _group;
            }

            public void SetGroup(EcDeviceCfgGroups.Group group)
            {
                _group = group;
            }

            public DisabledSlaveGroup()
            {
                SetSlaves(new List<EcSlave>());
                SetTree(new EcTree());
            }
        }
        #endregion

        /// <summary>
        /// Interface type of virtual network adapters.
        /// </summary>
        private const NetworkInterfaceType PropVirtualInterfaceType = (NetworkInterfaceType)53;

        /// <summary>
        /// This event is sent, when a notification was sent by a slave or a group.
        /// </summary>
        public event GenericNotificationEventHandler GenericNotificationEvent;

        /// <summary>
        /// Thread id which has access to thread sensitive methods.
        /// </summary>
        private static int? StartThreadId { get; set; }

        private NotificationBatcher _eventNotifier;

        private CoreSession _slaveRepository;

        private EniDeviceSync _eniManager;

        private bool _featuresEnabled;

        private ConfigStore _customProperties;

        private EcEniSlave _defaultEniSlave;

        private int _configIndex;

        internal NotificationBatcher GetEventNotifier()
        {
            return _eventNotifier;
        }

        /// <summary>
        /// This property contains a list of children.
        /// </summary>
        public List<EcTreeDevice> Children { get; private set; }

        /// <summary>
        /// Get a list of all slaves, which are in the collection "Children".
        /// </summary>
        public ReadOnlyCollection<EcSlave> Slaves
        {
            get
            {
                // This builds a new snapshot on every access, so it does not reflect later changes
                // to Children.
                return Children.OfType<EcSlave>().ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// This property contains an EtherCAT tree.
        /// </summary>
        public EcTree Tree { get; set; }

        internal CoreSession GetSlaveRepository()
        {
            return _slaveRepository;
        }

        internal void SetSlaveRepository(CoreSession session)
        {
            _slaveRepository = session;
        }

        internal ConfigHandle GetSlaveTopology()
        {
            if (GetSlaveRepository() == null)
            {
                return null;
            }

            return GetSlaveRepository().GetConfigHandle();
        }

        internal EniDeviceSync GetEniManager()
        {
            return _eniManager;
        }

        internal EngineSession GetProjectFile()
        {
            return Configuration.GetEngine();
        }

        /// <summary>
        /// This property contains an ethercat engine config object (ENI).
        /// </summary>
        public EcConfiguration Configuration { get; private set; }

        /// <summary>
        /// File name of the related capture file.
        /// </summary>
        public string CaptureFileName { get; set; }

        /// <summary>
        /// Return a new unused unique id.
        /// </summary>
        public uint NextUniqueId
        {
            // Post-increment returns the current value. The counter starts at 1, so 0 is never
            // given out as a unique id.
            get { return _uniqueIdCounter++; }
        }

        /// <summary>
        /// Return a new unused station address.
        /// </summary>
        public uint NextStationAddress
        {
            get { return _stationAddressCounter++; }
        }

        /// <summary>
        /// Return a new unused invisible station address.
        /// </summary>
        public uint NextStationAddressInvisible
        {
            // Invisible addresses start at 0x10000, above the 16-bit range of visible station
            // addresses.
            get { return _stationAddressInvisibleCounter++; }
        }

        /// <summary>
        /// This property is true if a connection to the master is established otherwise false.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// This property specifies the name of the device.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This property specifies the description from the current EMI file if available, otherwise a default text.
        /// </summary>
        public string Description => Emi == null ? ResourceStrings.NoSlavesSelected() : Emi.Description;

        internal bool GetFeaturesEnabled()
        {
            return _featuresEnabled;
        }

        internal ConfigStore GetCustomProperties()
        {
            return _customProperties;
        }

        internal void SetCustomProperties(ConfigStore customProperties)
        {
            _customProperties = customProperties;
        }

        internal EcEniSlave GetDefaultEniSlave()
        {
            return _defaultEniSlave;
        }

        internal void SetDefaultEniSlave(EcEniSlave eniSlave)
        {
            _defaultEniSlave = eniSlave;
        }

        internal int GetConfigIndex()
        {
            return _configIndex;
        }

        internal void SetConfigIndex(int index)
        {
            _configIndex = index;
        }

        /// <summary>
        /// This property gets or sets the purposed network adapter.
        /// </summary>
        public NetworkInterface AssignedNetworkAdapter
        {
            get
            {
                // An out-of-range stored index falls back to adapter 0 instead of failing. With no
                // adapters the result is null.
                if (NetworkAdapters.Count > 0)
                {
                    int id = SettingsData.Settings.SelectedNetworkAdapter;

                    if (id >= 0 && id < NetworkAdapters.Count)
                    {
                        return NetworkAdapters[id];
                    }
                    else
                    {
                        return NetworkAdapters[0];
                    }
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // An adapter that is not in the list is stored as index 0.
                int id = 0;

                for (int i = 0; i < NetworkAdapters.Count; i++)
                {
                    if (value == NetworkAdapters[i])
                    {
                        id = i;
                        break;
                    }
                }

                SettingsData.Settings.SelectedNetworkAdapter = id;
            }
        }

        public List<NetworkInterface> NetworkAdapters { get; private set; }

        public List<NetworkInterface> TapNetworkAdapters { get; private set; }

        /// <summary>
        /// This property specifies the assigned emi file.
        /// </summary>
        public EcEmi Emi { get; set; }

        /// <summary>
        /// Returns True if the device dependencies for this device need to be updated.
        /// </summary>
        public bool UpdateDependenciesNeeded
        {
            get
            {
                // This throws if no slave repository is set, because GetSlaveTopology then returns
                // null.
                return GetSlaveTopology().IsUpdateNeeded();
            }
        }

        /// <summary>
        /// Returns True if the configuration contains imported safety slaves.
        /// </summary>
        public bool ContainsImportedSafetySlaves
        {
            get
            {
                return GetEniManager().GetConfigSynced().ContainsImportedSafetySlaves();
            }
        }

        #region data files

        /// <summary>
        /// This property contains data from the device data file.
        /// </summary>
        public EcDeviceCfgSettings SettingsData { get; private set; }
        #region property - SettingsData

        /// <summary>
        /// This property contains the data file config for cyclic tasks.
        /// </summary>
        public EcDeviceCfgCyclicTasks CyclicTasksData { get; private set; }

        /// <summary>
        /// This property contains the data file config for groups.
        /// </summary>
        public EcDeviceCfgGroups GroupsData { get; private set; }

        /// <summary>
        /// This property contains data from the variables data file.
        /// </summary>
        public EcDeviceCfgVariables VariablesData { get; private set; }

        public EcDeviceCfgSlaveToSlave SlaveToSlaveData { get; private set; }

        public EcDeviceCfgTraceData TraceData { get; private set; }
        #endregion property - SettingsData

        #endregion data files

        /// <summary>
        /// This property means if the scanned slave should be projected if its revision matches.
        /// </summary>
        public bool IsScanWithoutRevisionPossible { get; set; }

        /// <summary>
        /// This property stores the response of the last scan.
        /// </summary>
        public byte[] LastScan { get; set; }

        /// <summary>
        /// This property contains all slaves which are disabled.
        /// </summary>
        public List<EcSlave> DisabledSlaves { get; private set; }

        /// <summary>
        /// This property contains all slaves, which weren't detected during the last scan.
        /// </summary>
        public List<EcSlave> UnconnectedSlaves { get; private set; }

        /// <summary>
        /// This method creates an instance of EcDevice.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="emi"></param>
        /// <returns></returns>
        [Obsolete("CreateDefaultDevice is deprecated, please use CreateDevice instead.")]
        public static EcDevice CreateDefaultDevice(EcConfiguration configuration, EcEmi emi = null)
        {
            return CreateDevice(configuration, emi);
        }

        /// <summary>
        /// This method creates an instance of EcDevice.
        /// </summary>
        /// <param name="configuration"></param>
        /// The config object for the Engineering Configuration Core, which is a reference.
        /// <param name="emi"></param>
        /// This engineering object selects master and slaves which are contained in the project
        /// by specifying the EMI data instance inside the engineering object.
        /// If no engineering object is specified the project contains the master 
        /// and all slaves on the network for scan.<br/>
        /// Prerequisite:<br/>
        /// None
        /// <returns></returns>
        /// Returns an instance of a default device
        public static EcDevice CreateDevice(EcConfiguration configuration, EcEmi emi = null)
        {
            // AssertArgument returns true when the condition fails, so a null configuration gives
            // a null device.
            if (EcResources.Logger.InternalError.AssertArgument(configuration != null,
                ResourceStrings.ConfigurationIsNull()))
            {
                return null;
            }

            EcDevice device = new EcDevice(configuration, emi);

            // Add cyclic tasks to device settings
            device.SettingsData.Settings.CyclicTasks.Add(new EcDeviceCfgSettings.CyclicTask()
            {
                TaskId = ResourceStrings.PrimaryCyclicTaskId(),
                Comment = ResourceStrings.PrimaryCyclicTaskComment()
            });

            // The primary cyclic task is written before UpdateDependencies, so the cycle lookup
            // can find it.
            device.SettingsData.Write(device.SettingsData.Settings, false);

            device.UpdateDependencies(false);

            return device;
        }

        /// <summary>
        /// This property holds the currently next unique id for all devices and slaves.
        /// </summary>
        private uint _uniqueIdCounter = 0x00000001;

        /// <summary>
        /// This property holds the currently next station address.
        /// </summary>
        private uint _stationAddressCounter = 0x00000001;

        /// <summary>
        /// This property holds the currently next invisible station address.
        /// </summary>
        private uint _stationAddressInvisibleCounter = 0x00010000;

        /// <summary>
        /// This constructor initializes a new instance of the <see cref="EcDevice"/> class with default values.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="emi"></param>
        protected EcDevice(EcConfiguration configuration, EcEmi emi)
        {
            // SetSlaveRepository is called twice, and the second session below replaces this one.
            // Both sessions use the same engine and the same error caching.
            SetCustomProperties(new ConfigStore());
            Configuration = configuration;

            CoreSession configurationSession = new CoreSession(Configuration.GetEngine(), null);
            configurationSession.HideErrors = Configuration.GetEngine().GetCore().HideErrors;
            SetSlaveRepository(configurationSession);

            UpdateNetworkAdapterList();

            if (emi != null)
                Emi = emi.Clone();
            else
                Emi = new EcEmi();

            // The hash is built from the clone, so it matches what this device stores.
            Emi.Hash = EcEmi.BuildHash(Emi);

            Children = new List<EcTreeDevice>();

            Tree = new EcTree();
            _eniManager = new EniDeviceSync(this);
            _eventNotifier = new NotificationBatcher(this);

            CoreSession session = new CoreSession(GetProjectFile(), null);
            session.HideErrors = GetProjectFile().GetCore().HideErrors;
            SetSlaveRepository(session);

            Name = ResourceStrings.DefaultDeviceName();
            // The name from the EMI is applied before the data files are created. Those files are
            // created with this device, so they see it.
            RefreshEcDeviceSettingsOnEmiChange();

            SettingsData = EcDeviceCfgSettings.Create(this);
            CyclicTasksData = EcDeviceCfgCyclicTasks.Create(this);
            GroupsData = EcDeviceCfgGroups.Create(this);
            VariablesData = EcDeviceCfgVariables.Create(this);
            SlaveToSlaveData = EcDeviceCfgSlaveToSlave.Create(this);
            TraceData = EcDeviceCfgTraceData.Create(this);
            DisabledSlaves = new List<EcSlave>();
            UnconnectedSlaves = new List<EcSlave>();

            // The station counter must be set after the EMI is in place, because with no slaves it
            // starts from the EMI's master station address.
            UpdateStationAddress();
        }

        #region Global
        /// <summary>
        /// This method needs to be implemented to clean up all managed and unmanaged ressources.
        /// </summary>
        /// Prerequisite:<br/>
        /// None
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// This method builds a string presentation for the device.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }

        public override string ToTreeName()
        {
            return ResourceStrings.DeviceTreeName();
        }
        #endregion Global

        #region Serialize, Deserialize

        /// <summary>
        /// Generates a serializable device by using tha data of the current device instance.
        /// </summary>
        /// <returns></returns>
        public override object Serialize()
        {
            // save emi
            byte[] emi;

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                Emi.Save(stream);
                emi = stream.ToArray();
            }

            // create cache list
            List<EcSlave.ConfigSlave> slaves =
                Children.Select(d => d.Serialize() as EcSlave.ConfigSlave).Where(s => s != null).ToList();

            List<ConfigEsiCache> esiCache = new List<ConfigEsiCache>();

            for (int i = 0; i < slaves.Count; i++)
            {
                // Slaves whose ESI bytes are equal share one cache blob, and each blob records the
                // slave indexes that use it. For example, three slaves with bytes A, B, A give two
                // blobs: A with [0, 2] and B with [1].
                byte[] esiData = slaves[i].EsiCache;
                ConfigEsiCache list =
                    esiCache.FirstOrDefault(e => e.Data.SequenceEqual(esiData));

                if (list == null)
                {
                    list = new ConfigEsiCache()
                    {
                        Data = esiData,
                        Slaves = new List<int>()
                    };
                    esiCache.Add(list);
                }

                list.Slaves.Add(i);
                // The per-slave copy is cleared so every blob is stored only once. Deserialize
                // puts the data back by index. If a slave has no ESI data, its null bytes make
                // SequenceEqual throw on a later comparison.
                slaves[i].EsiCache = null;
            }

            List<EcConfiguration.KeyValue<string, string>> customProperties = new List<EcConfiguration.KeyValue<string, string>>();
            GetCustomProperties().ExportKeyValues(customProperties);

            return new ConfigDevice()
            {
                Name = Name,
                Emi = emi,
                Slaves = slaves,
                Tree = Tree.Serialize() as List<EcTree.ConfigEntry>,
                Groups = GroupsData.Groups,
                TraceVariables = TraceData.Variables,
                CopyLinks = SlaveToSlaveData.CopyLinks,
                Settings = SettingsData.Settings,
                MasterSyncUnits = CyclicTasksData.MasterSyncUnits,
                SyncUnitPairs = CyclicTasksData.SyncUnitPairs,
                CustomProperties = customProperties,
                EsiCache = esiCache
            };
        }

        /// <summary>
        /// Reloads the specified device data.
        /// </summary>
        /// <param name="data"></param>
        public override void Deserialize(object data)
        {
            ConfigDevice device = data as ConfigDevice;

            if (device == null)
            {
                //
                // This is a fallback for incomplete or invalid files
                //
                return;
            }

            GetCustomProperties().LoadFromKeyValues(device.CustomProperties);

            // include the esi data from the cache list into the slave list
            Dictionary<int, byte[]> esiCacheList = new Dictionary<int, byte[]>();

            // Each cache blob lists the indexes of the slaves that share it, as written by
            // Serialize. Dictionary.Add throws if two blobs claim the same index.
            foreach (ConfigEsiCache spec in device.EsiCache)
            {
                foreach (int slaveId in spec.Slaves)
                {
                    esiCacheList.Add(slaveId, spec.Data);
                }
            }

            EcEmi emi = new EcEmi();

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(device.Emi))
            {
                emi.Load(stream);
            }

            Name = device.Name;
            Emi = emi;

            SettingsData.Settings = device.Settings;

            Children.Clear();

            using (ProfileScope progress = ProfileScope.Begin(device.Slaves.Count))
            {
                foreach (EcSlave.ConfigSlave slaveConfig in device.Slaves)
                {
                    // Cancelling returns with Children only partly filled. Groups, trace data,
                    // tree and disabled chains are then not restored.
                    if (!progress.Next())
                    {
                        // Loading was canceled!
                        return;
                    }

                    // IndexOf finds the first equal element, so for each entry this gives its own
                    // position in device.Slaves, matching the index stored by Serialize. The
                    // dictionary lookup throws if a slave index has no cache entry.
                    int i = device.Slaves.IndexOf(slaveConfig);
                    slaveConfig.EsiCache = esiCacheList[i];

                    // Each slave is created empty and then filled from its config. The unique ids
                    // come from the file, which is why the counter is raised right after this
                    // loop.
                    EcSlave slave = EcSlave.CreateFromEniSlave(this, null);
                    slave.Deserialize(slaveConfig);
                    Children.Add(slave);
                }
            }

            // The id counter must be raised above every loaded unique id before any new slave can
            // take one. Otherwise NextUniqueId could hand out an id that is already in use.
            UpdateUniqueIdCounter();

            GroupsData.Groups.Clear();

            foreach (EcDeviceCfgGroups.Group entry in device.Groups)
            {
                GroupsData.Add(entry, true);
            }

            TraceData.Variables.Clear();

            foreach (EcDeviceCfgTraceData.Variable variable in device.TraceVariables)
            {
                TraceData.Variables.Add(variable);
            }

            SlaveToSlaveData.CopyLinks.Clear();

            foreach (EcDeviceCfgSlaveToSlave.CopyLink copyLink in device.CopyLinks)
            {
                SlaveToSlaveData.CopyLinks.Add(copyLink);
            }

            List<DisabledSlaveGroup> collection = new List<DisabledSlaveGroup>();

            if (device.DisabledSlaves != null && device.DisabledSlaves.Count > 0)
            {
                // Members are looked up by unique id in a list that also holds the device, but
                // only matches that are EcSlave are kept. So an id belonging to the device is
                // ignored.
                foreach (ConfigDisabledSlave disabledSlave in device.DisabledSlaves)
                {
                    List<EcTreeDevice> list = new List<EcTreeDevice>();
                    list.Add(this);
                    list.AddRange(Children);
                    List<EcSlave> disabledMembers = new List<EcSlave>();

                    foreach (uint id in disabledSlave.Members)
                    {
                        EcTreeDevice slave = list.FirstOrDefault(s => s.UniqueId == id);

                        if (slave != null && slave is EcSlave)
                        {
                            disabledMembers.Add(slave as EcSlave);
                        }
                    }

                    EcTree subTree = new EcTree();
                    subTree.Deserialize(disabledSlave.Tree, this);

                    DisabledSlaveGroup disabledGroup = new DisabledSlaveGroup();
                    disabledGroup.SetSlaves(disabledMembers);
                    disabledGroup.SetTree(subTree);
                    disabledGroup.SetGroup(disabledSlave.Group);
                    collection.Add(disabledGroup);
                }
            }

            CyclicTasksData.MasterSyncUnits.Clear();

            foreach (EcDeviceCfgCyclicTasks.MasterSyncUnit entry in device.MasterSyncUnits)
            {
                CyclicTasksData.MasterSyncUnits.Add(entry);
            }

            CyclicTasksData.SyncUnitPairs.Clear();

            foreach (EcDeviceCfgCyclicTasks.SyncUnitPair entry in device.SyncUnitPairs)
            {
                CyclicTasksData.SyncUnitPairs.Add(entry);
            }

            // The main tree is rebuilt after Children are loaded, because its entries resolve
            // unique ids against this device. Disabled chains are joined last because they need
            // Tree to exist and to give out group ids.
            Tree = new EcTree();
            Tree.Deserialize(device.Tree, this);

            RestoreDisabledSlaves(collection);
        }

        /// <summary>
        /// This method connects the restored disabled slave chains to the device tree.
        /// </summary>
        /// <param name="disabledGroups"></param>
        internal void RestoreDisabledSlaves(List<DisabledSlaveGroup> disabledGroups)
        {
            foreach (DisabledSlaveGroup disabledGroup in disabledGroups)
            {
                // Groups with no resolved members or no tree entries are skipped silently. Members
                // that cannot be matched by unique id have already been dropped during
                // deserialization.
                if (disabledGroup.GetSlaves().Count != 0 && disabledGroup.GetTree().Entries.Count != 0)
                {
                    EcSlave firstSlave = disabledGroup.GetSlaves()[0];
                    EcTree.Entry firstEntry = disabledGroup.GetTree().Entries[0];
                    // The head entry stores how the chain was attached before it was disabled. If
                    // the head hung off a slave, the parent id is that slave's unique id. If it
                    // hung off anything else, such as the master, the id is 0. The port is the
                    // head entry's uint payload.
                    uint parentUniqueId = firstEntry.Type == EcTree.EntryType.ESlave ? firstEntry.Dst.UniqueId : 0u;
                    uint parentPort = firstEntry.TypeDataAsUint;

                    EcTree.Entry disabledEntry = new EcTree.Entry()
                    {
                        Dst = this,
                        Src = firstSlave,
                        Type = EcTree.EntryType.EDisabled
                    };

                    // Slot layout: [new disabled group id, old parent unique id, old parent port].
                    // DisableSlaves writes this same layout, so a saved project restores to the
                    // same shape.
                    disabledEntry.TypeDataAsUintArray = new uint[]
                    {
                        Tree.GenNextGroupId(EcTree.EntryType.EDisabled),
                        parentUniqueId,
                        parentPort
                    };

                    Tree.Entries.Add(disabledEntry);

                    // The original head entry is left out because the EDisabled anchor above takes
                    // its place. The comparison is by reference.
                    foreach (EcTree.Entry entry in disabledGroup.GetTree().Entries)
                    {
                        if (firstEntry != entry)
                        {
                            Tree.Entries.Add(entry);
                        }
                    }

                    if (disabledGroup.GetGroup() != null)
                    {
                        // The group saved with the chain goes back into GroupsData only here.
                        // Deserialize clears the groups before this is called.
                        GroupsData.Groups.Add(disabledGroup.GetGroup());
                    }
                }
            }
        }
        #endregion Serialize, Deserialize

        #region Update Functions

        /// <summary>
        /// This method will update the next free station address.
        /// </summary>
        /// <returns></returns>
        /// Prerequisite:<br/>
        /// None
        public void UpdateStationAddress()
        {
            // Only visible slaves set the next address. With none, counting starts at the master's
            // configured station address from the EMI.
            List<EcSlave> slaves = Slaves.Where(s => !s.SettingsData.Settings.Invisible).ToList();

            if (slaves.Count == 0)
            {
                _stationAddressCounter = Emi.MasterGrp[ResourceStrings.StationAddressKey()].GetAsUint32(EcEmiProperty.EObject.EValue);
            }
            else
            {
                uint lastId = 0;

                foreach (EcSlave slave in slaves)
                {
                    // The root slave is left out of the maximum. The next address is one past the
                    // highest remaining address. For example, addresses 1001 and 1003 give 1004.
                    if (!slave.IsRootSlave && slave.Address > lastId)
                    {
                        lastId = slave.Address;
                    }
                }

                _stationAddressCounter = lastId + 1;
            }

            uint masterProductionDataStationAddress = Emi.MasterGrp[ResourceStrings.StationAddressKey()].GetAsUint32(EcEmiProperty.EObject.EValue);
            uint masterProductionDataStationAddressCount = Emi.MasterGrp[ResourceStrings.StationAddressCountKey()].GetAsUint32(EcEmiProperty.EObject.EValue);

            // Check if the next station address is invisible because of the station address count.
            if (masterProductionDataStationAddressCount > 0 && _stationAddressCounter + 1 > masterProductionDataStationAddress + masterProductionDataStationAddressCount)
            {
                // Loop to the end of the visible station address.
                for (uint address = masterProductionDataStationAddress; address < masterProductionDataStationAddress + masterProductionDataStationAddressCount; address++)
                {
                    // Check if current address is unused.
                    if (!Slaves.Any(s => s.Address == address))
                    {
                        _stationAddressCounter = address;
                        break;
                    }
                }
            }
        }

        #endregion Update Functions

        #region Generate ENI

        /// <summary>
        /// This method generates an EtherCAT network configuration (ENI) file. 
        /// </summary>
        /// <param name="filename"></param>
        /// input file for the EtherCAT network configuration (ENI).
        /// <returns>True if a local ENI could be created otherwise False.</returns>
        /// Prerequisite:<br/>
        /// None
        public bool GenerateEni(string filename)
        {
            Stream fileStream = null;

            try
            {
                using (MemoryStream backupStream = new MemoryStream())
                {
                    // The ENI is built fully in memory first. The target file is opened, and so
                    // truncated, only after generation succeeds, so a failed generation leaves any
                    // existing file untouched.
                    if (!GenerateEni(backupStream))
                        return false;

                    backupStream.Position = 0;

                    fileStream = File.Open(filename, FileMode.Create, FileAccess.Write);
                    EniFileWriter.Copy(backupStream, fileStream);

                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception, including failures to open or write the file, is reported as
                // false.
                return false;
            }
            finally
            {
                // Because of the using statement backupStream is always closed and disposed at this point.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// This method generates an EtherCAT network configuration (ENI) file. 
        /// </summary>
        /// <param name="outStream"></param>
        /// output stream for the EtherCAT network configuration (ENI).
        /// <returns>True if a local ENI could be created otherwise False.</returns>
        /// Prerequisite:<br/>
        /// None
        public bool GenerateEni(Stream outStream)
        {
            return GetEniManager().LoadFromStream(outStream);
        }
        #endregion Generate ENI

        #region Emi and Device

        private void RefreshEcDeviceSettingsOnEmiChange()
        {
            // Update name according to EMI file.
            if (!string.IsNullOrEmpty(Emi.MasterGrp[ResourceStrings.UserDefinedNameKey()].Value))
            {
                Name = Emi.MasterGrp[ResourceStrings.UserDefinedNameKey()].Value;
            }

            if (!string.IsNullOrEmpty(Emi.FeaturesGrp[ResourceStrings.NetworkInterfaceAccessKey()].Value))
            {
                _featuresEnabled = Emi.FeaturesGrp[ResourceStrings.NetworkInterfaceAccessKey()].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }
        }
        #endregion Emi and Device

        #region Project Functions

        /// <summary>
        /// This method adds a new slave.
        /// </summary>
        /// <param name="newSlave"></param>
        /// new slave which is to be added to the device
        /// <returns>True if the slave was added successfully otherwise False.</returns>
        /// Prerequisite:<br/>
        /// None
        [Obsolete("AddSlave is deprecated, please use AppendSlave instead.")]
        public bool AddSlave(EcSlave newSlave)
        {
            // The slave is added to Children and notified before the ENI copy. If the copy fails,
            // it stays in Children.
            AddSlave2(newSlave);

            EcEniSlave eniSlave = GetEniManager().CopyEniSlave(newSlave);

            if (eniSlave == null)
            {
                return false;
            }

            // The ENI copy is appended to the root slave on an undefined port, and the tree is
            // then rebuilt from the configuration.
            GetEniManager().GetConfigSynced().GetRootSlave().AppendSlave(eniSlave, EcEniSlave.SlavePort.PortName.EPortUndef, false);

            return GetEniManager().BuildTreeFromConfig();
        }

        /// <summary>
        /// This method adds a new slave.
        /// </summary>
        /// <param name="slave"></param>
        public void AddSlave2(EcSlave slave)
        {
            slave.CreateDefaultSlaveName();
            Children.Add(slave);

            GetEventNotifier().Notify(NotificationCode.EOnAddSlave, slave);
        }

        /// <summary>
        /// This method updates the device dependencies.
        /// </summary>
        /// Prerequisite:<br/>
        /// None
        public void UpdateDependencies(bool force = false)
        {
            foreach (EcSlave slave in Slaves)
            {
                // The cycle timing is pushed into a slave's ENI document only when its timing key
                // differs from the one the document already holds. Unchanged slaves are not
                // reapplied or refreshed.
                CycleTimeCalculator slaveCycleTime = GetCycleTiming(slave);
                CycleTimeCalculator eniCycleTime = slave.GetEniSlave().GetEniDocument().GetCycleTiming(slave.GetEniSlave());
                if (slaveCycleTime.GetTimingKey() != eniCycleTime.GetTimingKey())
                {
                    slave.GetEniSlave().GetEniDocument().GetCycleSettings().SetCycleTime(slaveCycleTime.GetCycleTimeUs());
                    slave.GetEniSlave().GetEniDocument().GetCycleSettings().SetCycleFrequency(slaveCycleTime.GetCycleFrequency());
                    slave.GetEniSlave().GetEniDocument().ApplyCycleSettings(slave.GetEniSlave().GetEniDocument().GetCycleSettings(), false);
                    slave.GetEniSlave().GetEniDocument().Refresh(false);
                }
                slave.OnUpdateDependency();
            }
            // Per-slave updates run before the ENI manager's update, so that update sees the new
            // cycle settings.
            GetEniManager().UpdateDependencies(force);

            // Batched notifications are sent only when the repository reports no unmanaged engine
            // memory. In either case the pending queue is cleared afterwards, so notifications
            // that were held back are dropped.
            if (!GetSlaveRepository().HideErrors)
            {
                GetEventNotifier().Flush();
            }

            GetEventNotifier().ClearPending();
        }

        internal uint GetTaskIdForSlave(EcSlave slave)
        {
            // Lookup order for the task id: group membership first, then the slave's sync unit
            // pair matched by station address. Returning 0 means the device-wide cycle is used.
            EcDeviceCfgGroups.Group group = GroupsData.GetGroupByMemberSlave(slave);
            if (group != null)
                return group.TaskId;

            EcDeviceCfgCyclicTasks.SyncUnitPair syncUnitPair = CyclicTasksData.SyncUnitPairs.FirstOrDefault(p => p.SlaveAddress == slave.Address);
            if (syncUnitPair != null)
            {
                // Sync unit numbers below 10 are used directly as task ids. Higher numbers go
                // through a master sync unit, whose TaskId string must parse as a uint, otherwise
                // Parse throws.
                if (syncUnitPair.SyncUnit < 10)
                    return syncUnitPair.SyncUnit;

                EcDeviceCfgCyclicTasks.MasterSyncUnit masterSyncUnit = CyclicTasksData.MasterSyncUnits.FirstOrDefault(m => m.SyncUnitId == syncUnitPair.SyncUnit);
                if (masterSyncUnit != null)
                    return uint.Parse(masterSyncUnit.TaskId);
            }

            return 0;
        }

        internal CycleTimeCalculator GetCycleTiming(EcSlave slave)
        {
            // The device cycle is the default. It is replaced only when the slave's task id
            // matches a configured cyclic task. The match is done as text, so the task with id "2"
            // matches task id 2.
            CycleTimeCalculator result = new CycleTimeCalculator(SettingsData.Settings.CycleTimeUs, SettingsData.Settings.CycleFrequency);
            uint taskId = GetTaskIdForSlave(slave);
            if (taskId != 0)
            {
                EcDeviceCfgSettings.CyclicTask task = SettingsData.Settings.CyclicTasks.FirstOrDefault(t => t.TaskId.Equals(taskId.ToString()));
                if (task != null)
                    result.SetCycle(task.CycleTime, task.CycleFrequency);
            }

            return result;
        }

        internal uint GetSlaveCycleTimeUs(EcSlave slave)
        {
            return GetCycleTiming(slave).GetCycleTimeUs();
        }

        /// <summary>
        /// This method will update the next free unique id.
        /// </summary>
        internal void UpdateUniqueIdCounter()
        {
            if (Children.Count == 0)
            {
                return;
            }

            uint id = Children.Max(c => c.UniqueId);

            // The counter only moves up. For example, with a counter of 10 and a highest child id
            // of 7, it stays at 10; with a highest id of 12, it becomes 13.
            if (id >= _uniqueIdCounter)
            {
                _uniqueIdCounter = id + 1;
            }
        }

        public void OnUpdateDependency()
        {
            VariablesData.Read();
        }

        /// <summary>
        /// This method verifies the dependencies of this device.
        /// </summary>
        /// <returns></returns>
        /// Prerequisite:<br/>
        /// None
        public void VerifyDependencies()
        {
            // Verification is skipped while connected to a master.
            if (IsConnected)
            {
                return;
            }

            uint masterProductionDataStationAddress = Emi.MasterGrp[ResourceStrings.StationAddressKey()].GetAsUint32(EcEmiProperty.EObject.EValue);
            uint masterProductionDataStationAddressCount = Emi.MasterGrp[ResourceStrings.StationAddressCountKey()].GetAsUint32(EcEmiProperty.EObject.EValue);

            if (masterProductionDataStationAddressCount > 0)
            {
                foreach (EcSlave slave in Slaves)
                {
                    // Only visible station addresses are relevant and checked.
                    if (!slave.SettingsData.Settings.Invisible && slave.Address >= masterProductionDataStationAddress + masterProductionDataStationAddressCount)
                    {
                        GetProjectFile().RaiseCoreCode(SeldaLorCode.EErrInvalidSlaveAddress, new object[] { slave.Address });

                        break;
                    }
                }
            }

            if (UnconnectedSlaves.Count > 0)
            {
                GetProjectFile().RaiseCoreCode(SeldaLorCode.EErrUnconnectedSlaveFound, new object[] { UnconnectedSlaves[0].Name });
            }

            // Check tree for bank violation
            {
                EcSlave violatedSlave;
                string bankReference;

                // The bank check runs only when every slave is connected. An unconnected slave
                // would make the parent lookups incomplete.
                if (UnconnectedSlaves.Count == 0 && !CheckBankViolation(out violatedSlave, out bankReference))
                {
                    GetProjectFile().RaiseCoreCode(SeldaLorCode.EErrInvalidTopology, new object[] { violatedSlave.Name, bankReference });
                }
            }
        }

        #region Bank Violation

        private bool CheckBankViolation(out EcSlave violatedSlave, out string bankReference)
        {
            violatedSlave = null;
            bankReference = null;

            // List of all slaves located in bank group.
            List<EcSlave> hcSlaves = Slaves.Where(EcDeviceCfgGroups.IsMemberOfHcGroup).ToList();

            // Check all slaves which are not located in a bank group for bank violation.
            foreach (EcSlave slave in Slaves.Where(s => hcSlaves.All(h => h != s)).ToList())
            {
                EcTreeDevice parentSlave = Tree.GetParentSlave(slave);

                if (parentSlave != null && hcSlaves.Any(s => s == parentSlave))
                {
                    violatedSlave = slave;
                    bankReference = ResourceStrings.BankViolationConnectedToOtherBanks();

                    // Bank violation found
                    return false;
                }
            }

            List<EcSlave> headSlaves = Slaves.Where(EcDeviceCfgGroups.IsHeadOfHcGroup).ToList();

            // Rule 2: the head of an HC group must not be connected directly to the master.
            foreach (EcSlave slave in headSlaves)
            {
                EcTree.Entry entry = Tree.Entries.FirstOrDefault(e => e.Src == slave);

                if (entry != null && entry.Type == EcTree.EntryType.EMaster)
                {
                    violatedSlave = slave;
                    bankReference = ResourceStrings.BankViolationConnectedToMaster();

                    // Bank violation found
                    return false;
                }
            }

            foreach (EcSlave slave in Slaves)
            {
                foreach (EcSlave.SlavePort port in slave.Ports)
                {
                    // Only check EBUS ports for mixed port types
                    if (port.Name == EcSlave.SlavePort.PortName.EPortA)
                    {
                        continue;
                    }

                    EcSlave connectedSlave = Tree.GetConnectedSlave(slave, port.Name) as EcSlave;

                    if (connectedSlave == null)
                    {
                        continue;
                    }

                    EcSlave.SlavePort bankReferenceSlavePort = connectedSlave.Ports.FirstOrDefault(p => p.Name == EcSlave.SlavePort.PortName.EPortA);

                    if (bankReferenceSlavePort != null && bankReferenceSlavePort.Type != port.Type)
                    {
                        violatedSlave = connectedSlave;
                        bankReference = ResourceStrings.BankViolationIncompatiblePort();

                        // Bank violation found
                        return false;
                    }
                }
            }

            // No bank violation found
            return true;
        }

        #endregion Bank Violation

        #endregion Project Functions

        #region Import ENI
        /// <summary>
        /// This method imports an EtherCAT network configuration (ENI) file.
        /// </summary>
        /// <param name="fileName"></param>
        /// file name of the EtherCAT network configuration (ENI)
        /// <param name="skipUpdateDependencies"></param>
        /// skip update dependencies after configuration was loaded
        /// <returns>Returns True if the ENI could be imported otherwise False.</returns>
        /// Prerequisite:<br/>
        /// -
        public bool ImportEni(string fileName, bool skipUpdateDependencies = false)
        {
            DeviceConfigurator converter = new DeviceConfigurator(this);

            return converter.ApplyConfiguration(fileName, skipUpdateDependencies);
        }
        #endregion Import ENI

        #region Common Slave Features

        /// <summary>
        /// Returns the number of modular devices which are in the collection "Children".
        /// </summary>
        /// <returns></returns>
        public uint CountSlavesWithMdpSupport()
        {
            return CountSlavesWithMdpSupport(Slaves.ToList());
        }

        /// <summary>
        /// This method counts the number of slaves with MDP support located in slaves.
        /// </summary>
        /// <param name="slaves"></param>
        /// list of slaves which are to be checked
        /// <returns>count of the slaves with MDP support</returns>
        /// Prerequisite:<br/>
        /// None
        private static uint CountSlavesWithMdpSupport(List<EcSlave> slaves)
        {
            // The assert returns true when the list is null, which makes the count 0.
            if (EcResources.Logger.InternalError.AssertArgument(slaves != null,
                ResourceStrings.MdpSlavesIsNull()))
            {
                return 0;
            }

            uint countSlaves = 0;

            foreach (EcSlave slave in slaves)
            {
                if (slave != null && slave.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EMdp))
                {
                    countSlaves++;
                }
            }

            return countSlaves;
        }

        /// <summary>
        /// Returns the number of slaves with AutoPdoUpload support which are in the collection "Children".
        /// </summary>
        /// <returns></returns>
        public uint CountSlavesWithAutoPdoUploadSupport()
        {
            return CountSlavesWithAutoPdoUploadSupport(Slaves.ToList());
        }

        /// <summary>
        /// This method counts the number of slaves with AutoPdoUpload support located in slaves.
        /// </summary>
        /// <param name="slaves"></param>
        /// list of slaves which are to be checked
        /// <returns>count of the slaves with AutoPdoUpload support</returns>
        /// Prerequisite:<br/>
        /// None
        private static uint CountSlavesWithAutoPdoUploadSupport(List<EcSlave> slaves)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slaves != null,
                ResourceStrings.PdoUploadSlavesIsNull()))
            {
                return 0;
            }

            uint countSlaves = 0;

            foreach (EcSlave slave in slaves)
            {
                if (slave != null && IsAutoPdoUploadSupportEnabled(slave))
                {
                    countSlaves++;
                }
            }

            return countSlaves;
        }

        /// <summary>
        /// This method checks whether the slave supports auto pdo upload or not.
        /// </summary>
        /// <param name="slave"></param>
        /// <returns>True if the slave supports auto pdo upload and mdp is off otherwise False.</returns>
        private static bool IsAutoPdoUploadSupportEnabled(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null,
                ResourceStrings.SlaveIsNull()))
            {
                return false;
            }

            // MDP slaves never count as auto PDO upload, even if they support CoE PDO upload.
            if (slave.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EMdp))
            {
                return false;
            }

            return slave.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.ECoePdoUpload);
        }

        /// <summary>
        /// This method removes all slaves from the device.
        /// </summary>
        public void ClearAllSlaves()
        {
            // The dependency update runs after both the children and the tree are cleared.
            Children.Clear();
            Tree.Clear();
            UpdateDependencies(false);
        }

        /// <summary>
        /// This method raises the generic notification event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SendGenericNotification(object sender, GenericNotificationEventArgs e)
        {
            if (GenericNotificationEvent != null)
            {
                GenericNotificationEvent(sender, e);
            }
        }

        /// <summary>
        /// This method takes over the generic notification handlers of another device.
        /// </summary>
        /// <param name="device"></param>
        public void CopyGenericNotificationHandler(EcDevice device)
        {
            // This replaces all handlers on this device with those of the other device.
            GenericNotificationEvent = device.GenericNotificationEvent;
        }

        #endregion Common Slave Features

        #region Network

        /// <summary>
        /// Updates the list of network adapters (NetworkAdapters).
        /// </summary>
        /// <returns></returns>
        public bool UpdateNetworkAdapterList()
        {
            // The ignore list is always empty here, so every Ethernet or PropVirtualInterfaceType
            // adapter ends up in NetworkAdapters and TapNetworkAdapters stays empty.
            string[] tapDeviceIdsToIgnore = GetTapDeviceIdsToIgnore();

            // Save new list of network adapters.
            List<NetworkInterface> networkAdapters = new List<NetworkInterface>();
            List<NetworkInterface> tapNetworkAdapters = new List<NetworkInterface>();

            NetworkInterface[] allNetworkInfs = NetworkInterface.GetAllNetworkInterfaces();

            for (int i = 0; i < allNetworkInfs.Length; i++)
            {
                NetworkInterface networkInf = allNetworkInfs[i];

                if (networkInf.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkInf.NetworkInterfaceType == PropVirtualInterfaceType)
                {
                    if (tapDeviceIdsToIgnore.FirstOrDefault(tapId => tapId.Equals(networkInf.Id)) == null)
                    {
                        networkAdapters.Add(networkInf);
                    }
                    else
                    {
                        // Only keep TAP devices with IP properties.
                        if (networkInf.GetIPProperties() != null)
                        {
                            tapNetworkAdapters.Add(networkInf);
                        }
                    }
                }
            }

            // Update network adapter list only if list whether updated interface list is different
            if (NetworkAdapters != null && NetworkAdapters.Count == networkAdapters.Count && NetworkAdapters.Count == NetworkAdapters.Where((t, i) => t.ToString().Equals(networkAdapters[i].ToString())).Count())
            {
                // New list is identical with previous list of network adapters.
                return false;
            }

            NetworkAdapters = networkAdapters;
            TapNetworkAdapters = tapNetworkAdapters;

            return true;
        }

        private string[] GetTapDeviceIdsToIgnore()
        {
            List<string> tapDeviceIds = new List<string>();
            return tapDeviceIds.ToArray();
        }
        #endregion Network

        #region Slave functions

        #region Change Slave

        /// <summary>
        /// This method checks whether all enabled mdp devices of slave are present within the slaveCopy or not.
        /// </summary>
        /// <param name="slave"></param>
        /// slave which contains enabled MDP devices.
        /// <param name="revisionNo"></param>
        /// specifies the new revision of slave
        /// <param name="firstMissingModuleEntry"></param>
        /// pointer to SlotModule of firstMissingModuleEntry entry.
        /// <returns>True if all enabled modular device of slave are present within the copy of slave otherwise False.</returns>
        /// Prerequisite:<br/>
        /// None
        public bool CheckMdpModulesForChangeSlave(EcSlave slave, uint revisionNo, out EcSlaveCfgMdp.ModuleEntry firstMissingModuleEntry)
        {
            firstMissingModuleEntry = null;

            EcSlave slaveCopy = EcSlave.CreateSlave(this, slave.VendorId, slave.ProductCode, revisionNo);

            // If the new revision cannot be created, this returns true, so the module check does
            // not block the change. ChangeSlave itself then fails.
            if (slaveCopy == null)
            {
                return true;
            }

            if (slave.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EMdp))
            {
                // Get ModuleEntries of the new revision of the slave.
                List<EcSlaveCfgMdp.ModuleEntry> moduleEntries = new List<EcSlaveCfgMdp.ModuleEntry>();

                foreach (EcSlaveCfgMdp.Module module in slaveCopy.MdpData.Modules)
                {
                    moduleEntries.AddRange(module.ModuleEntries);
                }

                // Check whether all ModuleEntries of the old slave revision are also present within the new revision.
                foreach (EcSlaveCfgMdp.SlotModule slotModulePair in slave.MdpData.SlotModulePairs)
                {
                    // Entries are matched only by ModuleIdent. The first slot whose module is
                    // missing from every module of the new revision is reported.
                    if (moduleEntries.All(m => m.ModuleIdent != slotModulePair.ModuleEntry.ModuleIdent))
                    {
                        // Mdp Device with high Module Ident is not available within the new revision.
                        // Copying the new revision of slave is not possible.
                        firstMissingModuleEntry = slotModulePair.ModuleEntry;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// This method clones the slave, changes revision and replaces it by the original, if the referenced xml version is available.
        /// </summary>
        /// <param name="slave"></param>
        /// original slave
        /// <param name="revisionNo"></param>
        /// new revision number
        /// <param name="resetMdpCouplerData"></param>
        /// Reset Pdos and Variables if true
        /// <returns>True if the operation was successful otherwise False.</returns>
        /// Prerequisite:<br/>
        /// None
        public bool ChangeSlave(EcSlave slave, uint revisionNo, bool resetMdpCouplerData = false)
        {
            EcSlave slaveCopy = EcSlave.CreateSlave(this, slave.VendorId, slave.ProductCode, revisionNo);

            if (slaveCopy == null)
            {
                return false;
            }

            slaveCopy.UpdateSlaveDependencies(false);

            EcSlave.ConfigSlave configSlaveOld = slave.Serialize() as EcSlave.ConfigSlave;
            EcSlave.ConfigSlave configSlaveCopy = slaveCopy.Serialize() as EcSlave.ConfigSlave;

            // The old configuration is kept and only the revision and ESI data from the new
            // revision are taken over. Names, addresses and settings therefore carry across.
            configSlaveOld.RevisionNo = configSlaveCopy.RevisionNo;

            configSlaveOld.EsiCache = configSlaveCopy.EsiCache;

            if (resetMdpCouplerData && slave.SupportsFeature(EcEniEngine.EcEniSlave.EFeature.EMdp))
            {
                // The template is built at the old revision. Its PDOs, variables and CoE init
                // commands mark which entries are template defaults. Those are removed and
                // replaced at the front by the new revision's defaults, while entries the user
                // added stay.
                EcSlave mdpCoupler = EcSlave.CreateSlave(this, slave.VendorId, slave.ProductCode, slave.RevisionNo);

                // replace pdos & variables with the ones from template
                foreach (EcSlaveCfgPdo.Pdo pdo in configSlaveOld.Pdos.Where(pdo => mdpCoupler.PdosData.Pdos.Any(o => o.Index == pdo.Index)).ToList())
                {
                    configSlaveOld.Pdos.Remove(pdo);
                }

                configSlaveOld.Pdos.InsertRange(0, configSlaveCopy.Pdos);

                foreach (EcSlaveCfgVariables.ConfigVariable variable in configSlaveOld.Variables.Where(v => mdpCoupler.PdosData.Pdos.Any(pdo => pdo.ToListItem() == v.Pdo)).ToList())
                {
                    configSlaveOld.Variables.Remove(variable);
                }

                configSlaveOld.Variables.InsertRange(0, configSlaveCopy.Variables);

                foreach (EcSlaveCfgCoe.InitCmd initCmd in configSlaveOld.CoeInitCmds.Where(v => mdpCoupler.CoeData.InitCmds.Any(cmd => cmd.Index == v.Index && cmd.SubIndex == v.SubIndex)).ToList())
                {
                    configSlaveOld.CoeInitCmds.Remove(initCmd);
                }

                configSlaveOld.CoeInitCmds.InsertRange(0, configSlaveCopy.CoeInitCmds);
            }

            EcSlave slave2 = EcSlave.CreateFromEniSlave(this, null);
            slave2.Deserialize(configSlaveOld);

            // The replacement keeps the id that the freshly deserialized slave carries, rather
            // than taking a new one.
            ReplaceSlave(slave, slave2, slave2.UniqueId);

            return true;
        }

        #region Replace

        /// <summary>
        /// This method replaces slave1 with a copy of slave2.
        /// </summary>
        /// <param name="slave1"></param>
        /// slave which will be replaced
        /// <param name="slave2"></param>
        /// slave which content is used for the new slave
        /// <param name="newUniqueId"></param>
        /// new unique id. if null will be replaced automatically
        /// <param name="skipUpdateDependencies"></param>
        /// skips the UpdateDependencies() function
        /// <returns></returns>
        public EcSlave ReplaceSlave(EcSlave slave1, EcSlave slave2, uint? newUniqueId = null, bool skipUpdateDependencies = false)
        {
            // Serializing and deserializing gives an independent copy, so slave2, which may belong
            // to another session, is never put into this device.
            object config = slave2.Serialize();
            EcSlave slave2copy = EcSlave.CreateFromEniSlave(this, null);
            slave2copy.Deserialize(config);

            slave2copy.Name = slave1.Name;
            slave2copy.Address = slave1.Address;

            if (newUniqueId != null)
            {
                slave2copy.UniqueId = newUniqueId.Value;
            }
            else
            {
                slave2copy.UniqueId = NextUniqueId;
            }

            int counter = 1;
            string newName = slave2.Name;

            // The copy takes slave2's name, with a counter added until it differs from every other
            // slave of slave1's device, slave1 itself excluded. For example, "X" becomes "X" with
            // counter 2, then 3 and so on, in NameCounterFormat.
            while (slave1.Device.Slaves.FirstOrDefault(s => s != slave1 && s.Name.Equals(newName)) != null)
            {
                newName = string.Format(ResourceStrings.NameCounterFormat(), slave2.Name, (++counter));
            }

            slave2copy.Name = newName;

            // slave1 must be in Children. Otherwise IndexOf returns -1 and the assignment throws.
            // The copy takes the same position so the order stays the same.
            int id = Children.IndexOf(slave1);
            Children[id] = slave2copy;

            // update tree
            foreach (EcTree.Entry entry in Tree.Entries)
            {
                if (entry.Src == slave1)
                {
                    entry.Src = slave2copy;
                }

                if (entry.Dst == slave1)
                {
                    entry.Dst = slave2copy;
                }
            }

            GetEventNotifier().Notify(NotificationCode.EOnUpdateTree, null);
            if (skipUpdateDependencies)
            {
                return slave2copy;
            }
            UpdateDependencies(false);

            return slave2copy;
        }

        #endregion Replace
        #endregion Change Slave

        #region Update Xml

        /// <summary>
        /// This method replaces the selected slaves with matching slaves of the specified project template file.
        /// </summary>
        /// <param name="projectTemplate"></param>
        /// <param name="slaves"></param>
        /// unique ids of the slaves to be replaced
        /// <returns>unique ids of the replaced slaves</returns>
        public List<uint> ProjectTemplateScan(EcDevice.ProjectTemplate projectTemplate, List<uint> slaves)
        {
            List<uint> updatedSlaves = new List<uint>();
            UpdateDependencies(false);

            // The template is loaded into a separate engine session, which is disposed at the end
            // of the using block, so it does not share state with this device.
            using (EngineSession templateSession = new EngineSession(null, null))
            {
                if (templateSession.GetConfiguration().Load(projectTemplate.Path, ResourceStrings.ProjectTemplateLoadOption()))
                {
                    foreach (uint id in slaves)
                    {
                        EcSlave slave = Slaves.FirstOrDefault(s => s.UniqueId == id);

                        if (slave != null)
                        {
                            List<EcSlave> list = new List<EcSlave>();

                            foreach (EcDevice templateDevice in templateSession.GetConfiguration().Devices)
                            {
                                foreach (EcSlave templateSlave in templateDevice.Slaves)
                                {
                                    if (templateSlave.VendorId == slave.VendorId && templateSlave.ProductCode == slave.ProductCode)
                                    {
                                        if (projectTemplate.IgnoreRevision || templateSlave.RevisionNo == slave.RevisionNo)
                                        {
                                            list.Add(templateSlave);
                                        }
                                    }
                                }
                            }

                            if (list.Count > 0)
                            {
                                // Dependencies are skipped for each replacement and run once with
                                // force at the end, only if something changed. The first matching
                                // template slave is used, even when several match.
                                ReplaceSlave(slave, list[0], slave.UniqueId, true);
                                string slaveString = list.Count > 1 ? ResourceStrings.SlavesText() : ResourceStrings.SlaveText();
                                GetProjectFile().RaiseCoreCode(SeldaLorCode.EDebug, new object[] { string.Format(ResourceStrings.SlaveReplacedFormat(), slave.Address, slaveString) });
                                // slave still refers to the replaced object. Its UniqueId equals
                                // the copy's because it was passed as the new id.
                                updatedSlaves.Add(slave.UniqueId);
                            }
                        }
                    }

                    if (updatedSlaves.Count > 0)
                    {
                        UpdateDependencies(true);
                    }
                }
            }

            return updatedSlaves;
        }

        #endregion Update Xml

        #region Create && Add
        public EcSlave CreateSlave(uint vendorId, uint productCode, uint revisionNo)
        {
            return EcSlave.CreateSlave(this, vendorId, productCode, revisionNo);
        }

        /// <param name="newSlave"></param>
        /// <param name="skipUpdateDependencies"></param>
        /// <returns></returns>
        public bool AppendSlave(EcSlave newSlave, bool skipUpdateDependencies = false)
        {
            AddSlave2(newSlave);
            // The slave is attached straight to the device in the tree with type data 0.
            Tree.Add(this, newSlave, 0);

            if (!skipUpdateDependencies)
            {
                UpdateDependencies(false);
            }

            return true;
        }
        #endregion Create && Add

        #region Sub devices

        /// <param name="parentSlave"></param>
        /// <param name="slaves"></param>
        /// <param name="subTree"></param>
        /// <param name="free"></param>
        /// <returns></returns>
        public List<EcTree.PortConnection> GetPossiblePortConnections(EcTreeDevice parentSlave, List<EcSlave> slaves, EcTree subTree = null, bool free = true)
        {
            if (subTree == null)
                subTree = Tree.BuildSubTree(slaves, false);

            List<EcTree.PortConnection> connections = Tree.GetPossiblePortConnections(parentSlave, slaves, subTree, free);

            EcSlave parentSlaveAsEcSlave = parentSlave as EcSlave;

            if (parentSlaveAsEcSlave == null)
                return connections;

            //
            // Remove already connected ports from list
            //
            if (parentSlaveAsEcSlave.IsMainSubDevice || parentSlaveAsEcSlave.IsSubDevice)
            {
                List<EcTree.PortConnection> connectionsClear = new List<EcTree.PortConnection>();
                foreach (EcTree.PortConnection connection in connections)
                {
                    // Ports of the parent's ENI slave that already hold a sub-device are removed
                    // from the list. Port names are compared as ints across the two enums.
                    var eniSlave = parentSlaveAsEcSlave.Device.GetEniManager().FindEniSlave(parentSlaveAsEcSlave);

                    if (eniSlave != null && eniSlave.Ports.Any(p => (int)p.Name == (int)connection.InputPort.PortName && p.ConnectedSlave != null && p.ConnectedSlave.IsSubDevice))
                    {
                        continue;
                    }

                    connectionsClear.Add(connection);
                }
                return connectionsClear;
            }

            return connections;
        }

        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="free"></param>
        /// <returns></returns>
        public EcSlave.SlavePort.PortName FindCompatiblePort(EcTreeDevice src, EcTreeDevice dst, bool free)
        {
            EcSlave slave = src as EcSlave;

            if (slave == null)
            {
                return EcSlave.SlavePort.PortName.EPortUndef;
            }

            return Tree.FindCompatiblePort(src, dst, free);
        }

        /// <summary>
        /// Returns a list of possible ports to which a child slave can be connected
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="free"></param>
        /// <returns></returns>
        public IEnumerable<EcSlave.SlavePort.PortName> GetCompatiblePorts(EcTreeDevice src, EcTreeDevice dst, bool free)
        {
            EcSlave slave = src as EcSlave;

            if (slave == null)
            {
                return new List<EcSlave.SlavePort.PortName>();
            }

            return Tree.GetCompatiblePorts(src, dst, free);
        }

        /// <param name="parentSlave"></param>
        /// <param name="parentPort"></param>
        /// <returns></returns>
        public EcTreeDevice GetConnectedSlave(EcSlave parentSlave, EcSlave.SlavePort.PortName parentPort)
        {
            // Returns null when the parent has no child entry on that port. For the root slave,
            // this means no master entry exists.
            var entry = Tree.Entries.Where(e => !parentSlave.IsRootSlave ? (e.Dst == parentSlave && e.TypeDataAsUint == EcTree.PortNameToPort(parentPort)) : (e.Type == EcTree.EntryType.EMaster)).ToList();

            if (entry.Count == 0)
            {
                return null;
            }

            return parentSlave.Device.Tree.GetConnectedSlave(parentSlave, parentPort);
        }
        #endregion Sub devices

        #region AddSlaves
        /// <param name="slaves"></param>
        /// <returns></returns>
        public List<EcSlave> AddSlaves(List<EcSlave> slaves)
        {
            List<EcSlave> outSlaves = new List<EcSlave>();
            foreach (EcSlave slave in slaves)
            {
                AddSlave2(slave);

                outSlaves.Add(slave);

                List<EcEniSlave> childSlaves;
                List<int> parentStationAddress;
                List<int> portNo;
                // Child slaves that the topology reports for a valid parent are created and added
                // straight after their parent, so outSlaves lists each parent followed by its
                // children.
                if (GetSlaveTopology().IsValidParent(slave.GetEniSlave(), false, out childSlaves, out parentStationAddress, out portNo))
                {
                    foreach (EcEniSlave auxSubSlave in childSlaves)
                    {
                        EcSlave newSubSlave = EcSlave.CreateSlave(this, auxSubSlave.VendorId, auxSubSlave.ProductCode, auxSubSlave.RevisionNo);
                        AddSlave2(newSubSlave);

                        outSlaves.Add(newSubSlave);

                        GetEniManager().MarkSlaveForUpdate(newSubSlave);
                    }
                }
                GetEniManager().MarkSlaveForUpdate(slave);
            }
            return outSlaves;
        }
        #endregion AddSlaves

        #region Add Slave To FirstCompatiblePort
        /// <param name="newSlave"></param>
        /// <returns></returns>
        public bool AddSlaveToFirstCompatiblePort(EcSlave newSlave)
        {
            EcEniSlave validParent;
            EcEniSlave.SlavePort.PortName port;

            //
            // Try to add without using a free port
            //
            var parentList = GetEniManager().ToDeviceSlaves(Slaves)
                .ToList();
            parentList.Insert(0, GetEniManager().GetConfigSynced().GetRootSlave());
            if (ConfigHandle.FindValidParent(parentList, newSlave.GetEniSlave(), false, out validParent, out port))
            {
                EcSlave parentSlave = GetEniManager().FindSlaveForEniSlave(validParent);
                // AppendSlaveCore is called twice: first with true, whose result alone decides
                // whether to go on, then with false to make the change. If the first call succeeds
                // but the second fails, the method still returns true.
                if (parentSlave != null && parentSlave.AppendSlaveCore(newSlave, (EcSlave.SlavePort.PortName)port, true))
                {
                    parentSlave.AppendSlaveCore(newSlave, (EcSlave.SlavePort.PortName)port, false);
                    UpdateDependencies(false);
                    return true;
                }
            }

            //
            // Try to add using a free port
            //
            if (ConfigHandle.FindValidParent(parentList, newSlave.GetEniSlave(), true, out validParent, out port))
            {
                EcSlave parentSlave = GetEniManager().FindSlaveForEniSlave(validParent);
                // The free-port fallback inserts after the parent instead of appending to it. It
                // runs only if the parent reports that inserting after it is allowed.
                if (parentSlave != null && parentSlave.IsInsertAfterAllowed())
                {
                    parentSlave.InsertAfterSlaveCore(newSlave, (EcSlave.SlavePort.PortName)port, false);
                    UpdateDependencies(false);
                    return true;
                }
            }

            //
            // No valid port found
            //
            return false;
        }
        #endregion Add Slave To FirstCompatiblePort

        #region RemoveSlave

        /// <summary>
        /// This method removes slave from device.
        /// </summary>
        /// <param name="slave"></param>
        /// slave to be removed
        /// <param name="skipUpdateDependencies"></param>
        /// skip update dependencies after configuration was loaded
        /// <returns>True if the slave could be removed otherwise False.</returns>
        [Obsolete("RemoveSlave is deprecated, please use RemoveSlave3 instead.")]
        public bool RemoveSlave(EcSlave slave, bool skipUpdateDependencies = false)
        {
            return RemoveSlavesInternal(new List<EcSlave>() { slave }, skipUpdateDependencies);
        }

        /// <summary>
        /// This method removes the slaves which are in the list slaves from device.
        /// </summary>
        /// <param name="slaves"></param>
        /// slaves to be removed
        /// <param name="skipUpdateDependencies"></param>
        /// skip update dependencies after configuration was loaded
        /// <returns>True if the slaves could be removed otherwise False.</returns>
        /// Prerequisite:<br/>
        /// None
        [Obsolete("RemoveSlaves is deprecated, please use RemoveSlaves3 instead.")]
        public bool RemoveSlaves(IEnumerable<EcSlave> slaves, bool skipUpdateDependencies = false)
        {
            return RemoveSlavesInternal(slaves, skipUpdateDependencies);
        }

        /// <param name="slaves"></param>
        /// <param name="skipUpdateDependencies"></param>
        /// <returns></returns>
        private bool RemoveSlavesInternal(IEnumerable<EcSlave> slaves, bool skipUpdateDependencies = false)
        {
            List<EcSlave> removeSlaveList = slaves.ToList();
            // Slaves are removed in reverse input order, so if callers list parents before
            // children, the children leave the engine first. The notification map is built from
            // the caller's order, before anything is removed, so each slave's parent is taken
            // while it is still connected.
            removeSlaveList.Reverse();

            Dictionary<EcSlave, EcSlave> sendNotificationInfo = new Dictionary<EcSlave, EcSlave>();

            foreach (EcSlave slave in slaves)
            {
                // Dictionary.Add throws if the same slave is listed twice, so the list must not
                // hold duplicates.
                sendNotificationInfo.Add(slave, slave.GetParentSlave());
            }

            // Remove from EcEniEngine
            foreach (EcSlave slave in removeSlaveList)
            {
                EcEniSlave eniSlave = GetEniManager().FindEniSlave(slave);

                // Returning here leaves the slaves already handled in this loop removed from
                // Children and the engine, while the rest stay. No rollback happens.
                if (eniSlave == null)
                {
                    return false;
                }

                Children.Remove(slave);

                GetEventNotifier().Notify(NotificationCode.EOnRemoveSlave, new List<EcSlave>() { slave, sendNotificationInfo[slave] });

                GetEniManager().GetConfigSynced().RemoveSlave(eniSlave, skipUpdateDependencies);
            }

            // When dependencies are not skipped, this returns true without rebuilding the tree
            // from the configuration. The rebuild runs only when skipUpdateDependencies is true.
            if (!skipUpdateDependencies)
            {
                return true;
            }

            return GetEniManager().BuildTreeFromConfig();
        }
        #endregion RemoveSlave


        #region RemoveSlaves3
        /// <param name="slaves"></param>
        /// <returns></returns>
        public bool CanRemoveSlaves3(List<EcSlave> slaves)
        {
            //
            // Check for linked copy link slaves
            //
            if (slaves.Any(s => s.LinkedCopyLinkSlave))
            {
                return false;
            }

            //
            // Check for usage in Group
            //
            if (slaves.Any(EcDeviceCfgGroups.IsMemberOfGroup))
            {
                return false;
            }

            return true;
        }

        /// <param name="slave"></param>
        /// <param name="skipUpdateDependencies"></param>
        /// if true the final call to UpdateDependencies is skipped
        /// <returns></returns>
        public bool RemoveSlave3(EcSlave slave, bool skipUpdateDependencies = false)
        {
            return RemoveSlaves3(new List<EcSlave>() { slave }, EcSlave.SlavePort.PortName.EPortUndef, skipUpdateDependencies);
        }

        /// <param name="slaves"></param>
        /// <param name="parentPort"></param>
        /// <param name="skipUpdateDependencies"></param>
        /// <returns></returns>
        public bool RemoveSlaves3(List<EcSlave> slaves, EcSlave.SlavePort.PortName parentPort = EcSlave.SlavePort.PortName.EPortUndef, bool skipUpdateDependencies = false)
        {
            // Used to restore tree if something goes wrong during the process
            EcTree cloneTree = Tree.Clone() as EcTree;
            if (cloneTree == null)
            {
                return false;
            }

            // Used to send a notification to parents after slave has been deleted
            Dictionary<EcSlave, EcSlave> sendNotificationInfo = new Dictionary<EcSlave, EcSlave>();
            // The parent slaves are recorded before DisconnectSlaves runs, because after that
            // GetParentSlave can no longer see the old parent. Dictionary.Add throws if a slave is
            // listed twice.
            foreach (EcSlave slave in slaves)
            {
                sendNotificationInfo.Add(slave, slave.GetParentSlave());
            }

            // The true argument makes DisconnectSlaves return the entries of the removed chain,
            // and those entries are then deleted from Tree. parentPort EPortUndef is what the
            // single-slave overload passes.
            EcTree subTree = Tree.DisconnectSlaves(slaves, true, parentPort, EcTree.EntryType.EUnknown);

            if (subTree == null)
            {
                // Tree is not disconnected
                Tree = cloneTree;

                return false;
            }

            foreach (EcTree.Entry entry in subTree.Entries)
            {
                Tree.Entries.Remove(entry);
            }

            foreach (EcSlave slave in slaves)
            {
                // Remove sync unit usages
                foreach (EcDeviceCfgCyclicTasks.SyncUnitPair pair in CyclicTasksData.SyncUnitPairs.Where(p => p.SlaveAddress == slave.Address).ToList())
                {
                    CyclicTasksData.SyncUnitPairs.Remove(pair);
                }

                Children.Remove(slave);

                GetEventNotifier().Notify(NotificationCode.EOnRemoveSlave, new List<EcSlave>() { slave, sendNotificationInfo[slave] });
            }

            if (!skipUpdateDependencies)
            {
                UpdateDependencies(false);
            }

            return true;
        }
        #endregion RemoveSlaves3


        #endregion Slave functions

        #region Change Emi

        /// <summary>
        /// This method changes the emi which is used by the device.
        /// </summary>
        /// <param name="emi"></param>
        /// file which contains the new emi description
        /// <returns>True if the emi could be changed successfully otherwise False.</returns>
        /// Prerequisite:<br/>
        /// None
        public bool ChangeMasterUnit(EcEmi emi)
        {
            Emi = emi.Clone();
            // The hash is built from the argument, not from the stored clone.
            Emi.Hash = EcEmi.BuildHash(emi);

            RefreshEcDeviceSettingsOnEmiChange();

            // Reload the data files if necessary.
            SettingsData = EcDeviceCfgSettings.Create(this);

            GetEventNotifier().Notify(NotificationCode.EOnUpdateTree, null);
            // Force is passed so the dependencies are rebuilt against the new EMI.
            UpdateDependencies(true);

            return true;
        }

        #endregion Change Emi

        #region Enable Slave

        /// <param name="slaves"></param>
        /// <returns></returns>
        public bool CanEnableSlaves(List<EcSlave> slaves)
        {
            // An empty list passes this check, but EnableSlaves then fails when it reads
            // slaves[0].
            return slaves.All(s => IsSlaveDisabled(s));
        }

        /// <summary>
        /// This method enables the disabled slaves in the list slaves.
        /// </summary>
        /// <param name="slaves"></param>
        /// list of slaves which are to be enabled
        /// <param name="parentSlave"></param>
        /// parent slave to which the first slave is supposed to be connected
        /// <param name="parentPort"></param>
        /// parent port of parent slave to which the first slave is supposed to be connected
        /// <returns>True if all slaves in list could be enabled otherwise False.</returns>
        /// Prerequisite:<br/>
        /// None
        public bool EnableSlaves(List<EcSlave> slaves, EcTreeDevice parentSlave, EcSlave.SlavePort.PortName parentPort,
            EcTreeDevice parentSlave2, EcSlave.SlavePort.PortName parentPort2)
        {
            if (!CanEnableSlaves(slaves))
            {
                return false;
            }

            // The first slave in the list must already have a tree entry with it as source. For a
            // disabled chain this is the EDisabled entry that DisableSlaves or
            // RestoreDisabledSlaves created.
            EcTree.Entry entry = Tree.Entries.FirstOrDefault(e => e.Src == slaves[0]);

            if (entry == null)
            {
                return false;
            }

            EcTree cloneTree = Tree.Clone() as EcTree;

            if (cloneTree == null)
            {
                return false;
            }

            // The chain is extracted by passing EDisabled as the entry type, which presumably
            // selects the disabled group that holds these slaves.
            EcTree extractedTree = Tree.DisconnectSlaves(slaves, false, EcSlave.SlavePort.PortName.EPortUndef, EcTree.EntryType.EDisabled);

            if (extractedTree == null)
            {
                // Place the cloned tree back. Enable slave failed.
                Tree = cloneTree;

                return false;
            }


            // A null parentSlave skips reconnecting. The extracted chain is then no longer in the
            // tree, yet the method still reports success and sends the enable notifications. The
            // second parent and port are passed on to ConnectSubTree unchanged.
            if (parentSlave != null && !Tree.ConnectSubTree(parentSlave, extractedTree, parentPort, parentSlave2, parentPort2))
            {
                // Place the cloned tree back. Enable slave failed.
                Tree = cloneTree;
                return false;
            }

            foreach (EcSlave slave in slaves)
            {
                GetEventNotifier().Notify(NotificationCode.EOnEnableSlave, slave);
            }

            UpdateDependencies(false);

            return true;
        }

        #endregion Enable Slave

        #region Disable Slave

        /// <param name="slaves"></param>
        /// <returns></returns>
        public bool CanDisableSlaves(List<EcSlave> slaves)
        {
            //
            // Check for already disabled slaves
            //
            if (slaves.Any(s => s.IsDisabled))
            {
                return false;
            }

            //
            // Check for linked copy link slaves
            //
            if (slaves.Any(s => s.LinkedCopyLinkSlave))
            {
                return false;
            }

            //
            // Check for usage in group
            //
            foreach (EcDeviceCfgGroups.Group group in GroupsData.Groups)
            {
                // Count is how many of the given slaves are members of this group. Zero means the
                // group is not touched. A floating HC group blocks disabling even for a single
                // member. For any other group, all of its members must be disabled together. For
                // example, disabling 2 members of a 3-member group is refused.
                int count = slaves.Count(s => group.Members.Any(m => m == s.UniqueId));

                if (count == 0)
                {
                    continue;
                }

                // Check if the group is a floating HC group
                if (count > 0 && GroupsData.IsFloatingHcGroup(group))
                {
                    return false;
                }

                // Only if all slaves of this group are disabled
                if (count != group.Members.Count)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This method disables the slaves in the list slaves.
        /// </summary>
        /// <param name="slaves"></param>
        /// list of slaves which are supposed to be disabled
        /// <param name="skipUpdateDependencies"></param>
        /// if true the final call to UpdateDependencies is skipped
        /// <returns>True if all slaves from the list slaves have been disabled otherwise False.</returns>
        /// Prerequisite:<br/>
        /// None
        public bool DisableSlaves(List<EcSlave> slaves, bool skipUpdateDependencies = false)
        {
            if (!CanDisableSlaves(slaves))
            {
                return false;
            }

            EcTree cloneTree = Tree.Clone() as EcTree;

            if (cloneTree == null)
            {
                return false;
            }

            EcTree removedSlaveTree = Tree.DisconnectSlaves(slaves, false, EcSlave.SlavePort.PortName.EPortUndef, EcTree.EntryType.EUnknown);

            if (removedSlaveTree == null)
            {
                // Place the cloned tree back. Disable slave failed.
                Tree = cloneTree;

                return false;
            }

            // Entry 0 of the sorted removed subtree is taken as the chain head. It is turned into
            // the EDisabled anchor that hangs off the device itself.
            List<EcTree.Entry> entries = removedSlaveTree.SortedEntries;

            if (entries.Count == 0)
            {
                // Place the cloned tree back. Disable slave failed.
                Tree = cloneTree;

                return false;
            }

            EcTree.Entry entry = entries[0];
            uint[] data = entry.TypeDataAsUintArray;

            // The anchor keeps its old parent id and port in slots 1 and 2 and gets a new disabled
            // group id in slot 0. RestoreDisabledSlaves builds the same three-slot layout.
            entry.TypeDataAsUintArray = new uint[]
            {
                Tree.GenNextGroupId(EcTree.EntryType.EDisabled),
                data[1],
                data[2]
            };

            entry.Type = EcTree.EntryType.EDisabled;
            entry.Dst = this;
            // SortPosition 0 makes the anchor the first entry of its group, which matches
            // RestoreDisabledSlaves reading Entries[0] as the head.
            entry.SortPosition = 0;

            foreach (EcSlave slave in slaves)
            {
                GetEventNotifier().Notify(NotificationCode.EOnDisableSlave, slave);
            }

            if (!skipUpdateDependencies)
            {
                UpdateDependencies(false);
            }

            return true;
        }

        #endregion Disable Slave

        #region Caching

        /// <summary>
        /// This stack stores the current cache settings (This help to return to the latest cache mode).
        /// </summary>
        private readonly Stack<ECaching> _cachingStack = new Stack<ECaching>();

        /// <summary>
        /// Defines if notifications are sent at slave changes.
        /// </summary>
        [Flags]
        public enum ECaching
        {
            /// <summary>
            /// No caching.
            /// </summary>
            EOff = 0,

            /// <summary>
            /// Switches notifications off.
            /// </summary>
            ENoNotifications = 1,

            /// <summary>
            /// Switches process image update off.
            /// </summary>
            ENoProcessImageUpdate = 2,

            /// <summary>
            /// Switches eni engine errors off.
            /// </summary>
            ENoEniEngineErrors = 4,
        }

        /// <summary>
        /// This method sets the caching for this device.
        /// </summary>
        /// <param name="caching"></param>
        /// Defines what caching to use
        /// <returns></returns>
        /// Prerequisite:<br/>
        /// None
        public void SetCaching(ECaching caching)
        {
            // The cache modes form a stack. Turning caching on pushes the union with the current
            // mode. EOff pops one level and returns to the previous mode, so every on-call needs a
            // matching EOff. An EOff on an empty stack throws from Stack.Pop.
            if (caching == ECaching.EOff)
            {
                // switch off == go one level up
                _cachingStack.Pop();

                // get new current mode
                caching = GetCaching();
            }
            else
            {
                // switch on == add new mode to old one
                caching |= GetCaching();

                // enque new mode
                _cachingStack.Push(caching);
            }

            // y = ENoProcessImageUpdate
            bool y = (caching & ECaching.ENoProcessImageUpdate) != ECaching.EOff;

            // notifications off
            bool n = (caching & ECaching.ENoNotifications) != ECaching.EOff;

            // eni errors off
            bool m = (caching & ECaching.ENoEniEngineErrors) != ECaching.EOff;

            // All three subsystems are set again from the combined mode on every call, including
            // after a pop.
            GetEniManager().SetIsStructureDirty(!y);
            GetEventNotifier().SetSuspended(n); // true == cache == no notifications
            GetSlaveRepository().HideErrors = m; // true == cache == no errors
        }

        /// <summary>
        /// This method returns the current cache settings.
        /// </summary>
        /// <returns></returns>
        /// Prerequisite:<br/>
        /// None
        public ECaching GetCaching()
        {
            return _cachingStack.Count == 0 ? ECaching.EOff : _cachingStack.Peek();
        }

        #endregion Caching

        #region Thread Lock Free Methods
        /// <summary>
        /// This method checks the external thread access of the calling thread.
        /// </summary>
        /// <returns></returns>
        /// True if no thread access is currently granted or the calling thread has permission to access thread sensitive methods.
        public static bool CheckThreadAccess()
        {
            // While a thread id is stored, only that thread passes. With no id stored, every
            // thread passes. The id is static, so it applies to all devices in the process.
            if (StartThreadId.HasValue)
            {
                return StartThreadId.Value == Thread.CurrentThread.ManagedThreadId;
            }

            return true;
        }

        /// <summary>
        /// This method locks external thread access to this device.
        /// </summary>
        /// Prerequisite:<br/>
        /// None
        public static void LockThreadAccess()
        {
            StartThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// This method unlocks external thread access to this device.
        /// </summary>
        /// Prerequisite:<br/>
        /// None
        public static void UnlockThreadAccess()
        {
            StartThreadId = null;
        }
        #endregion Thread Lock Free Methods

        #region internal

        /// <summary>
        /// Checks if a specific master option is available according to the EMI file.
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        internal bool HasMasterOption(MasterOptions flags)
        {
            // An empty capability value means no option, and is checked before parsing. Otherwise
            // any flag bit that is set in the EMI value counts.
            if (String.IsNullOrEmpty(Emi.MasterGrp[ResourceStrings.OperatingModesCapabilityKey()].Value))
            {
                return false;
            }

            return (Emi.MasterGrp[ResourceStrings.OperatingModesCapabilityKey()].GetAsUint32(EcEmiProperty.EObject.EValue) & (uint)flags) != 0;
        }

        /// <summary>
        /// Checks if a specific device option is available according to the EMI file.
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        internal bool HasDeviceOption(DeviceOptions flags)
        {
            if (String.IsNullOrEmpty(Emi.MasterGrp[ResourceStrings.ParameterDevicesKey()].Value))
            {
                return false;
            }

            return (Emi.MasterGrp[ResourceStrings.ParameterDevicesKey()].GetAsUint32(EcEmiProperty.EObject.EValue) & (uint)flags) != 0;
        }

        internal EcEniSlave LoadEniSlave(uint vendorID, uint productCode, uint revNo)
        {
            EcEniSlave slave = null;

            // The ESI file found by the finder comes first. The repository cache is the fallback,
            // including when the file cannot be loaded.
            if (GetProjectFile().GetEsiFinder() != null)
            {
                string esiFileName = GetProjectFile().GetEsiFinder().GetEsiFileName(this, vendorID, productCode, revNo);

                if (esiFileName != null)
                {
                    slave = GetSlaveRepository().CreateEsiSlaveFromEsiFile(esiFileName, vendorID, productCode, revNo);
                }
            }

            if (slave == null)
            {
                slave = GetSlaveRepository().CreateEsiSlave(vendorID, productCode, revNo);
            }

            return slave;
        }

        #region DisableSlaves

        /// <param name="slave"></param>
        /// <returns></returns>
        private bool IsSlaveDisabled(EcSlave slave)
        {
            // The check is by reference against DisabledSlaves.
            return DisabledSlaves.Any(s => s == slave);
        }
        #endregion DisableSlaves
        #endregion internal
    }
}
