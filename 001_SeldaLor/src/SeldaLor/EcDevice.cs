/*
 * Models one master device in a configuration: the slaves in Children, their connections in Tree,
 * a process image, an emi settings object and a set of per-device configuration sections, with a
 * Master unit behind it for every live bus operation. CreateDevice builds the instance and its
 * default cyclic task. Scan clears the configuration, turns scanned bus nodes into slaves and tree
 * entries in ReadBusConfig, and then runs optional MDP and PDO uploads. Editing methods such as
 * add, remove, enable, disable and replace change Children and Tree and queue notifications on
 * Notifier; UpdateDependencies then rebuilds the process image and flushes the queue. Connect
 * prepares the master's current scan from the settings mode before it opens the connection, and
 * Serialize and Deserialize map the whole device to and from ConfigDevice. SetCaching keeps a
 * per-device stack of suppression flags, while the thread access key is static and shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using SeldaLor;
using EcEniEngine;
using EcEniEngine.Xml.Eni;
using EcResources;
using EcResources.Logger;
using EcWrapperDotNet;
using EniImport;
using EtherCatMaster;

namespace SeldaLor
{
    /// <summary>
    /// Root node of the topology tree for one master. It implements IDisposable so that the Master
    /// unit's notification subscription and the process image caches are released together; after
    /// Dispose, members that check _master fall back to their default results.
    /// </summary>
    public class EcDevice : EcTreeDevice, IDevice, IDisposable
    {
        /// <summary>
        /// Suppression flags that callers combine with bitwise or. SetCaching turns each bit into
        /// one effect: ENoProcessImageUpdate switches off automatic process image rebuilds,
        /// ENoNotifications silences the Notifier, and ENoEniEngineErrors hides ENI file errors.
        /// EOff (0) carries no bits and makes SetCaching pop one level instead of pushing.
        /// </summary>
        [Flags]
        public enum ECaching
        {
            EOff = 0,
            ENoNotifications = 1,
            ENoProcessImageUpdate = 2,
            ENoEniEngineErrors = 4,
        }

        /// <summary>
        /// Raised by SendGenericNotification for every notification from the master unit, after
        /// Master_GenericNotificationEvent has updated this device's state.
        /// CopyGenericNotificationHandler can overwrite the whole invocation list.
        /// </summary>
        public event GenericNotificationEventHandler GenericNotificationEvent;

        /// <summary>
        /// Master unit created in the constructor and set to null by Dispose. Many members test it
        /// for null and return a neutral default, such as false, 0, null or EDisconnected, so the
        /// device can still be queried after disposal.
        /// </summary>
        private Master _master;

        /// <summary>
        /// Addresses at or above this value, 65536, one past the largest 16-bit value 65535, count
        /// as invisible slave addresses. FindNextStationAddress keeps new visible addresses below
        /// it, and FindNextInvisibleStationAddress starts counting from it.
        /// </summary>
        public const uint InvisibleSlaveStartAddress = 0x10000;
        /// <summary>
        /// Numeric interface type accepted next to Ethernet when adapters are enumerated in
        /// UpdateNetworkAdapterList and GetNetcfgSettingsGuids.
        /// </summary>
        private const NetworkInterfaceType PropVirtualInterfaceType = (NetworkInterfaceType)53;
        /// <summary>
        /// Counter behind NextUniqueId, starting at 1. UpdateNextUniqueId only ever raises it,
        /// which keeps newly issued ids above those restored by Deserialize.
        /// </summary>
        private uint nextUniqueDeviceId = 1;
        /// <summary>
        /// Taken from the owning configuration's counter in the constructor and overwritten by
        /// Deserialize. Another device's LinkedSimulatorUnit refers to this value, and
        /// GetParentDevice looks it up.
        /// </summary>
        public uint UniqueDeviceId { get; set; }

        private EcProcessImage processImage;

        /// <summary>
        /// Stack of combined caching levels. Each SetCaching call with flags pushes, and each EOff
        /// call pops. Calls must stay balanced, because Stack.Pop on an empty stack throws
        /// InvalidOperationException. The top entry is the state in force.
        /// </summary>
        private readonly Stack<ECaching> cachings;

        /// <summary>
        /// Static, so one key governs every EcDevice in the process. It holds the managed thread id
        /// of the thread that last called LockThreadAccess, and null means any thread may proceed.
        /// </summary>
        private static int? threadAccessKey;

        /// <summary>
        /// Collects notifications queued by the editing methods. UpdateDependencies delivers them,
        /// unless ENI errors are hidden, and then clears the queue in both cases.
        /// </summary>
        public EcNotifier Notifier { get; private set; }
        /// <summary>
        /// Every tree node owned by the device, in insertion order. Serialize relies on this order,
        /// because the ESI cache stores slave positions rather than references.
        /// </summary>
        public List<EcTreeDevice> Children { get; private set; }
        /// <summary>
        /// Builds a new read-only list of the EcSlave children on each access. Callers may change
        /// Children while they loop over a snapshot, but every read allocates, so hot loops should
        /// keep one snapshot.
        /// </summary>
        public ReadOnlyCollection<EcSlave> Slaves { get { return Children.OfType<EcSlave>().ToList().AsReadOnly(); } }
        /// <summary>
        /// Connections between the device and its slaves. Failed topology edits replace it with a
        /// clone taken beforehand, and Deserialize replaces it with a freshly built instance.
        /// </summary>
        public EcTree Tree { get; set; }
        public EcEniFile EniFile { get; set; }
        /// <summary>
        /// Returns null while no EniFile is assigned. Otherwise it is the ENI-side device that
        /// UpdateDependenciesNeeded, ScanForPdos and AddSlaves work with.
        /// </summary>
        public EcEniDevice EniDevice
        {
            get
            {
                if (EniFile == null)
                {
                    return null;
                }

                return EniFile.Device;
            }
        }

        public EcProcessImage ProcessImage
        {
            get { return processImage; }
            private set { processImage = value; }
        }

        /// <summary>
        /// Read through Configuration on each access, so the constructor has to assign
        /// Configuration before its first use of AppInstance when it creates the EniFile.
        /// </summary>
        public EcAppInstance AppInstance { get { return this.Configuration.AppInstance; } }

        private EcConfiguration configuration;
        public EcConfiguration Configuration
        {
            get { return configuration; }
            private set { configuration = value; }
        }

        public string CaptureFileName { get; set; }

        private string pcapFileName;
        public string PcapFileName
        {
            get { return pcapFileName; }
            set { pcapFileName = value; }
        }

        /// <summary>
        /// The getter has a side effect: each read returns the current counter and then increments
        /// it. With the counter at 5, a read returns 5 and leaves 6, so even a debugger watch uses
        /// up ids.
        /// </summary>
        public uint NextUniqueId { get { return nextUniqueDeviceId++; } }

        /// <summary>
        /// Set by the EConnected notification and cleared by EDisconnected and Disconnect.
        /// VerifyDependencies skips all of its checks while this is true.
        /// </summary>
        public bool IsConnected { get; set; } 

        public string Name { get; set; }  
        /// <summary>
        /// Falls back to an empty string when no Emi is assigned, instead of throwing.
        /// </summary>
        public string Description { get { return Emi == null ? String.Empty : Emi.Description; } }
        public EcCustomPropertyList CustomProperties { get; protected set; }
        /// <summary>
        /// ENI-side root slave. GetRootSlave maps it to the matching EcSlave through the process
        /// image.
        /// </summary>
        public EcEniEngine.EcEniSlave RootSlave { get; internal set; }

        private bool useEsiNames;
        private int masterIndex;

        /// <summary>
        /// Set only by InitFromEmi from the emi feature for alias slave names, and only when the
        /// emi carries a master name.
        /// </summary>
        internal bool GetUseEsiNames()
        {
            return this.useEsiNames;
        }

        private void SetUseEsiNames(bool value)
        {
            this.useEsiNames = value;
        }

        internal Master GetMasterUnit()
        {
            return _master;
        }

        internal int GetMasterIndex()
        {
            return this.masterIndex;
        }

        internal void SetMasterIndex(int value)
        {
            this.masterIndex = value;
        }

        #region Master Unit Info
        /// <summary>
        /// The getters in this region ask the master unit live and return a neutral value without
        /// one: 0 here, an empty string for the error text, null for detail, capture file and
        /// version, EDisconnected for the state, and false for each flag.
        /// </summary>
        public uint LastErrorCode
        {
            get { return _master == null ? (uint)0 : _master.GetErrorCode(); }
        }
        public string LastErrorText
        {
            get { return _master == null ? String.Empty : _master.GetErrorMessage(); }
        }
        public string LastTriggerText
        {
            get { return _master == null ? null : _master.GetErrorDetail(); }
        }
        public EcMasterUnitState State
        {
            get { return _master == null ? EcMasterUnitState.EDisconnected : _master.GetMasterUnitState(); }
        }
        public EcCaptureFile CaptureFile
        {
            get { return _master == null ? null : _master.GetCaptureFile(); }
        }
        public bool IsBusMisMatch
        {
            get { return _master != null && _master.GetIsBusMismatch(); }
        }
        public bool IsLinkConnected
        {
            get { return _master != null && _master.GetIsLinkConnected(); }
        }
        public bool IsLineCrossed
        {
            get { return _master != null && _master.GetIsLineCrossed(); }
        }

        /// <summary>
        /// Maps to the master's recording flag. While no master unit exists, the setter does
        /// nothing and the getter reports false.
        /// </summary>
        public bool EnableRescueScan
        {
            get { return _master != null && _master.GetIsRecording(); }
            set
            {
                if (_master != null)
                {
                    _master.SetIsRecording(value);
                }
            }
        }

        /// <summary>
        /// Maps to the master's automatic capture file flag, with the same null-master behaviour as
        /// EnableRescueScan.
        /// </summary>
        public bool EnableAutomaticMode
        {
            get { return _master != null && _master.GetCaptureFileAutomatic(); }
            set
            {
                if (_master != null)
                {
                    _master.SetCaptureFileAutomatic(value);
                }
            }
        }

        /// <summary>
        /// Maps to the master's capture-enabled flag. Without a master unit, the setter does
        /// nothing and the getter reports false.
        /// </summary>
        public bool AutomaticModeActive
        {
            get { return _master != null && _master.GetCaptureEnabled(); }
            set
            {
                if (_master != null)
                {
                    _master.SetCaptureEnabled(value);
                }
            }
        }

        /// <summary>
        /// Time of the next automatic capture, taken from the master. It is null without a master
        /// unit, and setting it without one does nothing.
        /// </summary>
        public DateTime? NextSaveDeviceState
        {
            get { return _master == null ? null : _master.GetAutomaticCaptureTime(); }
            set
            {
                if (_master != null)
                {
                    _master.SetAutomaticCaptureTime(value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Reset at the start of each ScanInternal. Set when a bus scan without RAS configuration
        /// creates slaves whose ESI information is invalid; the scan then stops early and skips MDP
        /// and PDO handling.
        /// </summary>
        public bool ScanResultContainsInvalidSlaves { get; set; }
        /// <summary>
        /// True when at least one slave with invalid ESI information matches some known ESI device
        /// by vendor and product code alone, so a rescan with ignoreRevision can resolve it.
        /// </summary>
        public bool IsScanWithoutRevisionPossible { get; set; }
        /// <summary>
        /// True after an invalid-slave scan unless that scan already generated ESI data from
        /// EEPROM, so a second EEPROM attempt is offered only once.
        /// </summary>
        public bool IsScanWithGenEsiFromEepromPossible { get; set; }
        /// <summary>
        /// Reports the master's synced flag, and false without a master unit.
        /// </summary>
        public bool LastProcessDataUpdateWasSuccessful
        {
            get { return _master != null && _master.GetIsSynced(); }
        }
        /// <summary>
        /// Reports the master's capture-running flag, and false without a master unit.
        /// </summary>
        public bool CommunicationTimeout
        {
            get { return _master != null && _master.GetIsCaptureRunning(); }
        }

        /// <summary>
        /// Whole configuration saved into memory at the end of a successful ScanInternal. It is
        /// left unchanged when saving fails or the scan returns early.
        /// </summary>
        public byte[] LastScan { get; set; }
        /// <summary>
        /// CanEnableSlaves accepts only slaves whose references are held in this list; the
        /// membership check is IsDisabled near the end of the class.
        /// </summary>
        public List<EcSlave> DisabledSlaves { get; private set; }
        /// <summary>
        /// VerifyDependencies reports the first entry by name and skips the topology check while
        /// the list is not empty.
        /// </summary>
        public List<EcSlave> UnconnectedSlaves { get; private set; }

        /// <summary>
        /// Status text from the master unit, or null without one.
        /// </summary>
        public string MasterVersion
        {
            get { return _master == null ? null : _master.GetStatusText(); }
        }

        /// <summary>
        /// Subscribed in Connect and unsubscribed in Disconnect and Cleanup.
        /// </summary>
        public EcDeviceDiagStatistic DiagStatistic { get; private set; }
        /// <summary>
        /// Gets OnConnect in Connect and Update calls from master notifications while the state is
        /// EConnectedAndBusScanned; Scan switches its notifications off for the duration.
        /// </summary>
        public EcDeviceDiagDiagnostic DiagDiagnostic { get; private set; }

        #region EcDevice Model

        /// <summary>
        /// Replaced as a whole by UpdateNetworkAdapterList. Settings store only an index into this
        /// list (SelectedNetworkAdapter), so reordering the list changes which adapter that index
        /// selects.
        /// </summary>
        public List<NetworkAdapterInterface> NetworkAdapters { get; private set; }

        /// <summary>
        /// Subset of the adapters whose id appears in the netcfg settings list and that returned IP
        /// properties.
        /// </summary>
        public List<NetworkAdapterInterface> TapNetworkAdapters { get; private set; }

        public string[] LinkLayers { get { return EcLinkLayer.GetSupportedLinkLayers(); } }

        /// <summary>
        /// The getter sets a default lazily: when the setting is null, it stores the first
        /// supported link layer, or null when none is supported. The first read may therefore write
        /// settings.
        /// </summary>
        public string LinkLayer
        {
            get
            {
                if (SettingsData.Settings.LinkLayer == null)
                {
                    var layers = EcLinkLayer.GetSupportedLinkLayers();
                    SettingsData.Settings.LinkLayer = layers.Length > 0 ? layers[0] : null;
                    return SettingsData.Settings.LinkLayer;
                }
                else
                {
                    return SettingsData.Settings.LinkLayer;
                }
            }
            set
            {
                SettingsData.Settings.LinkLayer = value;
            }
        }

        public string TapType
        {
            get
            {
                return SettingsData.Settings.TapType;
            }
            set
            {
                SettingsData.Settings.TapType = value;
            }
        }

        /// <summary>
        /// UniqueDeviceId of another device that this one is linked to as a simulator.
        /// GetParentDevice and IsLinkedToThisDevice compare against it.
        /// </summary>
        public uint? LinkedSimulatorUnit
        {
            get
            {
                return SettingsData.Settings.LinkedSimulatorUnit;
            }
            set
            {
                SettingsData.Settings.LinkedSimulatorUnit = value;
            }
        }

        /// <summary>
        /// The constructor and ChangeMasterUnit assign a clone, so later edits to the caller's emi
        /// object do not reach the device. Deserialize assigns a freshly loaded instance.
        /// </summary>
        public EcEmi Emi { get; set; } 

        /// <summary>
        /// An out-of-range stored index falls back to the first adapter. With three adapters and a
        /// stored index of 5 or -1, adapter 0 is returned. With no adapters, the result is null.
        /// </summary>
        public NetworkAdapterInterface AssignedNetworkAdapter
        {
            get
            {
                if (this.NetworkAdapters.Count > 0)
                {
                    int selNa = SettingsData.Settings.SelectedNetworkAdapter;

                    if (selNa < 0 || selNa >= this.NetworkAdapters.Count)
                    {
                        return this.NetworkAdapters[0];
                    }

                    return this.NetworkAdapters[selNa];
                }

                return null;
            }

            // Matches by Guid. When no adapter matches, index 0 is stored, which selects the first
            // adapter. A null value throws as soon as one adapter is present, because value.Guid
            // is dereferenced.
            set
            {
                var selectedIndex = 0;
                for (int i = 0; i < this.NetworkAdapters.Count; i++)
                {
                    if (value.Guid == this.NetworkAdapters[i].Guid)
                    {
                        selectedIndex = i;
                        break;
                    }
                }

                SettingsData.Settings.SelectedNetworkAdapter = selectedIndex;
            }
        }

        public bool IsStandaloneSimulatorUnit
        {
            get { return Emi.Simulator; }
        }

        public bool IsLinkedSimulatorUnit
        {
            get { return Emi.LinkedSimulator; }
        }

        /// <summary>
        /// Delegates to the ENI device, so it needs an EniFile. The constructor creates one.
        /// </summary>
        public bool UpdateDependenciesNeeded { get { return this.EniDevice.UpdateDependenciesNeeded; } }

        /// <summary>
        /// Answered by the ENI device that belongs to the process image, not by the slave list of
        /// this class.
        /// </summary>
        public bool ContainsImportedSafetySlaves
        {
            get { return this.ProcessImage.GetDevice().ContainsImportedSafetySlaves; }
        }

        // configuration items
        public EcDeviceCfgSettings SettingsData { get; private set; }
        /// <summary>
        /// Each configuration section is created in the constructor through Create(this), after
        /// Emi, EniFile, ProcessImage and Notifier already exist. Serialize and Deserialize move
        /// their contents to and from ConfigDevice.
        /// </summary>
        public EcDeviceCfgMotion MotionData { get; private set; }
        public EcDeviceCfgScripts ScriptsData { get; private set; }
        public EcDeviceCfgCyclicTasks CyclicTasksData { get; private set; }
        public EcDeviceCfgGroups GroupsData { get; private set; }
        public EcDeviceCfgVariables VariablesData { get; private set; }
        public EcDeviceCfgSlaveToSlave SlaveToSlaveData { get; private set; }
        public EcDeviceCfgTraceData TraceData { get; private set; }
        public EcDeviceCfgDaq Daq { get; private set; }
        public EcDeviceCfgTrigger Trigger { get; private set; }

        #endregion

        #region constructor / destructor

        /** @brief Constructs the device with the given configuration and emi file.
         * @param[in] configuration The configuration.
         * @param[in] emi The emi (master settings) file.
         * @return The new created device (or null if the configuration is missing).
         */
        public static EcDevice CreateDevice(EcConfiguration configuration, EcEmi emi = null)
        {
            // The assert helper returns true when the argument check fails, so a null
            // configuration produces a null device, as the doc comment states.
            if (EcResources.Logger.InternalError.AssertArgument(configuration != null, Source.EcDevice_CreateDevice))
            {
                return null;
            }

            var device = new EcDevice(configuration, emi);
            // Every new device starts with cyclic task "0". ScanInternal recreates the same
            // default task after clearing the task list.
            device.SettingsData.Settings.CyclicTasks.Add(new EcDeviceCfgSettings.CyclicTask()
            {
                TaskId = "0",
                Comment = Resources.DefaultTask,
            });
            device.SettingsData.Write(device.SettingsData.Settings, false);
            // The first UpdateDependencies builds the initial process image and flushes any
            // notifications queued during construction.
            device.UpdateDependencies(false);
            return device;
        }

        /** @brief Constructs the device with the given configuration and emi file.
         * @param[in] configuration The configuration.
         * @param[in] emi The emi (master settings) file.
         */
        /// <exclude />
        protected EcDevice(EcConfiguration configuration, EcEmi emi)
        {
            // Order matters in this constructor. Configuration must be set before AppInstance is
            // read for the EniFile; NetworkAdapters must exist before USB TAP entries are
            // appended; Emi must exist before InitFromEmi; and the configuration sections are
            // created last because they receive a fully populated device.
            this.CustomProperties = new EcCustomPropertyList();
            this.UniqueDeviceId = configuration.NextUniqueId;

            this.Configuration = configuration;

            this.cachings = new Stack<ECaching>();

            // The handler subscribed here is removed again in Dispose before the master is
            // disposed.
            _master = new Master(this);
            _master.NotificationReceived += Master_GenericNotificationEvent;
            this.UpdateNetworkAdapterList();

            // On Windows, and only when inspector handling is switched on, the devices listed by
            // ComDeviceEnumerator are added as adapters unless an adapter with the same Guid
            // exists. Their name and description come from the registry, with the NONE resource
            // when no value is found.
            if (EcEniEngineDefaults.ActivateInspectorHandling && EcXmlUtility.GetOsPlatform() == EcXmlUtility.EOsPlatform.Win)
            {
                foreach (var gui in ComDeviceEnumerator.ListDeviceNames())
                {
                    if (!this.NetworkAdapters.Any(x => x.Guid.Equals(gui)))
                    {
                        NetworkAdapterInterface uii = new NetworkAdapterInterface();
                        uii.UsedName = this.GetUsbTapName(gui);
                        uii.Guid = gui;
                        uii.Description = this.GetUsbTapDriverDesc(gui);
                        this.NetworkAdapters.Add(uii);
                    }
                }
            }

            // The emi is cloned so the device owns its copy. The hash is then computed from that
            // copy.
            this.Emi = emi == null ? new EcEmi() : emi.Clone();
            this.Emi.Hash = EcEmi.BuildHash(this.Emi);

            this.Children = new List<EcTreeDevice>();
            this.Tree = new EcTree();
            this.ProcessImage = new EcProcessImage(this);
            this.DiagStatistic = new EcDeviceDiagStatistic(this);
            this.DiagDiagnostic = new EcDeviceDiagDiagnostic(this);

            this.Notifier = new EcNotifier(this);
            // A new ENI file for this device, taking the language tag from the application
            // instance's ENI file.
            this.EniFile = new EcEniFile(this.AppInstance, null)
            {
                LanguageTag = this.AppInstance.EniFile.LanguageTag
            };

            // Default name first; InitFromEmi overrides it when the emi provides a non-empty
            // master name.
            this.Name = Resources.Dev_DefaultMasterName;
            this.InitFromEmi();

            // Create all configuration instances
            this.SettingsData = EcDeviceCfgSettings.Create(this);
            this.MotionData = EcDeviceCfgMotion.Create(this);
            this.ScriptsData = EcDeviceCfgScripts.Create(this);
            this.CyclicTasksData = EcDeviceCfgCyclicTasks.Create(this);
            this.GroupsData = EcDeviceCfgGroups.Create(this);
            this.VariablesData = EcDeviceCfgVariables.Create(this);
            this.SlaveToSlaveData = EcDeviceCfgSlaveToSlave.Create(this);
            this.TraceData = EcDeviceCfgTraceData.Create(this);
            this.Daq = EcDeviceCfgDaq.Create(this);
            this.Trigger = EcDeviceCfgTrigger.Create(this);

            this.DisabledSlaves = new List<EcSlave>();
            this.UnconnectedSlaves = new List<EcSlave>();
        }

        /** @brief Releases all resources used by this EcDevice.
         *
         * The connection to the master is closed.
         */
        public void Dispose()
        {
            // Dispose(true) does the work. A second call finds _master already null and only
            // clears the process image caches again.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Nothing is released on the finalizer path; the master unit and caches are handled
            // only for an explicit Dispose.
            if (!disposing)
            {
                return;
            }

            if (_master != null)
            {
                // Unsubscribing before disposal ensures that no late notification from the master
                // reaches this device. Setting _master to null afterwards makes the guarded
                // members return their defaults.
                _master.NotificationReceived -= Master_GenericNotificationEvent;
                _master.Dispose();
                _master = null;
            }

            this.ProcessImage.ClearCaches();
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region EcTreeDevice
        /// <summary>
        /// Always the constant master name, whatever Name holds.
        /// </summary>
        public override string ToTreeName() { return EcEniEngineDefaults.DefaultMasterNameCapital; }
        #endregion

        #region Universal Methods
        /// <summary>
        /// Builds a ConfigDevice. The emi is written to bytes, and every child is serialized, with
        /// results that are not ConfigSlave dropped. ESI data is stored once per distinct byte
        /// content.
        /// </summary>
        public override object Serialize()
        {
            byte[] emi = null;
            using (var ms = new MemoryStream())
            {
                this.Emi.WriteToStream(ms);
                emi = ms.ToArray();
            }

            // The ESI cache below uses positions in this filtered list. Deserialize reads them
            // back as positions in config.Slaves, so both sides must use the same list.
            var configSlaves = this.Children.Select(t => t.Serialize() as EcSlave.ConfigSlave).Where(t => t != null).ToList();

            var tmpEsiCache = new List<EcDevice.ConfigEsiCache>();

            // Deduplicates ESI blobs by content. If slaves 0 and 2 carry identical bytes and slave
            // 1 differs, two cache entries result: {0, 2} and {1}.
            for (int i = 0; i < configSlaves.Count; i++)
            {
                var esiData = configSlaves[i].EsiCache;
                var exists = tmpEsiCache.FirstOrDefault(t => t.Data.SequenceEqual(esiData));
                if (exists == null)
                {
                    exists = new ConfigEsiCache()
                    {
                        Data = esiData,
                        Slaves = new List<int>()
                    };
                    tmpEsiCache.Add(exists);
                }
                exists.Slaves.Add(i);
                // Cleared on the serialized slave so that its bytes exist only once, inside the
                // shared cache entry.
                configSlaves[i].EsiCache = null;
            }

            var tmpCustomProps = new List<EcConfiguration.KeyValue<string, string>>();
            this.CustomProperties.SerializeToXml(tmpCustomProps);

            return new ConfigDevice()
            {
                UniqueDeviceId = this.UniqueDeviceId,
                Name = this.Name,
                Emi = emi,
                Slaves = configSlaves,
                Tree = this.Tree.Serialize() as List<EcTree.ConfigEntry>,
                Groups = this.GroupsData.Groups,
                TraceVariables = this.TraceData.Variables,
                Recorders = this.Daq.Recorders,
                VariableTriggers = this.Trigger.VariableTriggers,
                NotificationTriggers = this.Trigger.NotificationTriggers,
                CopyLinks = this.SlaveToSlaveData.CopyLinks,
                Settings = this.SettingsData.Settings,
                DeviceMotionSettings = this.MotionData.Settings,
                DeviceScriptSettings = this.ScriptsData.Settings,
                MasterSyncUnits = this.CyclicTasksData.MasterSyncUnits,
                SyncUnitPairs = this.CyclicTasksData.SyncUnitPairs,
                CustomProperties = tmpCustomProps,
                EsiCache = tmpEsiCache
            };
        }

        /// <summary>
        /// Anything other than a ConfigDevice is ignored. Restoration runs in a fixed order: custom
        /// properties, ESI index, emi, settings, slaves, the id counter, groups and links, and
        /// finally the tree.
        /// </summary>
        public override void Deserialize(object data)
        {
            var config = data as ConfigDevice;
            if (config == null)
            {
                return;
            }

            this.CustomProperties.DeserializeXml(config.CustomProperties);

            // Maps each slave position to its ESI bytes. Each position must appear in only one
            // cache entry, because Dictionary.Add throws on a duplicate key, and every slave
            // position must be present, or the lookup for that slave throws KeyNotFoundException.
            var esidata = new Dictionary<int, byte[]>();
            foreach (var esi in config.EsiCache)
            {
                foreach (var slave in esi.Slaves)
                {
                    esidata.Add(slave, esi.Data);
                }
            }

            // The emi is loaded before anything else is replaced, so a load failure returns with
            // only the custom properties already overwritten.
            var emiTmp = new EcEmi();
            using (MemoryStream ms = new MemoryStream(config.Emi))
            {
                if (!emiTmp.Load(ms))
                {
                    return;
                }
            }

            // Copy everything
            this.UniqueDeviceId = config.UniqueDeviceId;
            this.Name = config.Name;
            this.Emi = emiTmp;

            // Copy settings
            this.SettingsData.Settings = config.Settings;
            // Motion and script settings are kept when the stored configuration has none. The main
            // settings are replaced unconditionally.
            if (config.DeviceMotionSettings != null)
            {
                this.MotionData.Settings = config.DeviceMotionSettings;
            }

            if (config.DeviceScriptSettings != null)
            {
                this.ScriptsData.Settings = config.DeviceScriptSettings;
            }

            // Children are cleared before rebuilding. Cancelling the progress bar returns at once,
            // leaving only the slaves restored so far, with groups, links and tree not yet
            // restored.
            this.Children.Clear();
            using (var pbar = EcEniEngine.EcProgressBar.Create(config.Slaves.Count))
            {
                foreach (var sc in config.Slaves)
                {
                    if (!pbar.Update())
                    {
                        return;
                    }

                    // Position of this entry in config.Slaves, which is the index Serialize
                    // recorded in the ESI cache.
                    var id = config.Slaves.IndexOf(sc);
                    sc.EsiCache = esidata[id];

                    var slave = EcSlave.CreateSlave(this, null);
                    slave.Deserialize(sc);
                    this.Children.Add(slave);
                }
            }

            // Restored slaves keep their stored ids, so the counter is raised above the largest
            // one before anything else creates a new id.
            this.UpdateNextUniqueId();

            // Copy groups
            this.GroupsData.Groups.Clear();
            foreach (var g in config.Groups)
            {
                this.GroupsData.Groups.Add(g);
            }

            // copy trace variables
            this.TraceData.Variables.Clear();
            foreach (var t in config.TraceVariables)
            {
                this.TraceData.Variables.Add(t);
            }

            // copy daq recorders
            if (config.Recorders.Count > 0)
            {
                this.Daq.Recorders.Clear();
                foreach (var t in config.Recorders)
                {
                    this.Daq.Recorders.Add(t);
                }
            }

            // copy triggers
            if (config.VariableTriggers.Count > 0)
            {
                this.Trigger.VariableTriggers.Clear();
                foreach (var t in config.VariableTriggers)
                {
                    this.Trigger.VariableTriggers.Add(t);
                }
            }

            if (config.NotificationTriggers.Count > 0)
            {
                this.Trigger.NotificationTriggers.Clear();
                foreach (var t in config.NotificationTriggers)
                {
                    this.Trigger.NotificationTriggers.Add(t);
                }
            }

            // copy copy slave to slave connections
            this.SlaveToSlaveData.CopyLinks.Clear();
            foreach (var t in config.CopyLinks)
            {
                this.SlaveToSlaveData.CopyLinks.Add(t);
            }

            this.CyclicTasksData.MasterSyncUnits.Clear();
            foreach (var t in config.MasterSyncUnits)
            {
                this.CyclicTasksData.MasterSyncUnits.Add(t);
            }
            this.CyclicTasksData.SyncUnitPairs.Clear();
            foreach (var t in config.SyncUnitPairs)
            {
                this.CyclicTasksData.SyncUnitPairs.Add(t);
            }

            // The device comes first, followed by the children, so Tree.Deserialize can resolve
            // stored references against these objects.
            var tmpEntries = new List<EcTreeDevice>();
            tmpEntries.Add(this);
            tmpEntries.AddRange(this.Children);
            this.Tree = new EcTree();
            this.Tree.Deserialize(config.Tree, tmpEntries);
        }
        #endregion

        /**
         * @brief Returns the next possible address. Without visible slaves the configured start address
         *        is returned, otherwise the highest used address plus 1. If this reaches the invisible
         *        address range, the first free address above the start address is searched.
         */
        public uint FindNextStationAddress()
        {
            // Only visible slaves count, meaning non-invisible slaves plus invisible ones that sit
            // below the invisible range. The root slave is excluded from the maximum. With a
            // configured start of 1001 and slaves at 1001 and 1002, the result is 1003.
            uint stationAddr;
            var visibleSlaves = Slaves.Where(t => !t.SettingsData.Settings.Invisible || (t.SettingsData.Settings.Invisible && t.Address < InvisibleSlaveStartAddress)).ToList();
            if (visibleSlaves.Count == 0)
            {
                // With no visible slaves, the configured start address from the emi master group
                // is used as it is.
                stationAddr = this.Emi.MasterGrp[Resources.Master_STATION_ADDRESS_START_IDX].GetAsUint32(EcEmiProperty.EObject.EValue);
            }
            else
            {
                uint highestAddress = 0;
                foreach (var slave in visibleSlaves)
                {
                    if (slave.IsRootSlave == false)
                    {
                        if (slave.Address > highestAddress)
                        {
                            highestAddress = slave.Address;
                        }
                    }
                }

                stationAddr = highestAddress + 1;
            }
            
            // When the next address would enter the invisible range, the search restarts at the
            // configured start and returns the first unused address below 65535. If every address
            // is taken, 65535 itself is returned.
            if (stationAddr >= InvisibleSlaveStartAddress)
            {
                stationAddr = 65535;

                for (uint i = this.Emi.MasterGrp[Resources.Master_STATION_ADDRESS_START_IDX].GetAsUint32(EcEmiProperty.EObject.EValue); i < stationAddr; i++)
                {
                    if (visibleSlaves.All(t => t.Address != i))
                    {
                        stationAddr = i;
                        break;
                    }
                }
            }

            return stationAddr;
        }

        /**
         * @brief Returns the next invisible slave station address. The method starts with 
         *        InvisibleSlaveStartAddress, otherwise the highest used invisible address plus 1 is returned.
         */
        public uint FindNextInvisibleStationAddress()
        {
            // Begins at 0x10000 and returns the highest invisible address plus one. With invisible
            // slaves at 0x10000 and 0x10003, the result is 0x10004; gaps are not reused.
            uint invisibleStationAddress = InvisibleSlaveStartAddress;

            var invisibleSlaves = Slaves.Where(t => t.SettingsData.Settings.Invisible && !(t.Address < InvisibleSlaveStartAddress)).ToList();
            if (invisibleSlaves.Count > 0)
            {
                invisibleStationAddress = invisibleSlaves.Max(t => t.Address) + 1;
            }

            return invisibleStationAddress;
        }

        #region EcDevice Model Helper

        /// <summary>
        /// Both steps depend on the same non-empty master name entry, so an emi without a master
        /// name leaves both the device name and the ESI-name flag unchanged.
        /// </summary>
        private void InitFromEmi()
        {
            if (!String.IsNullOrEmpty(this.Emi.MasterGrp[Resources.MASTER_NAME_IDX].Value))
            {
                this.Name = this.Emi.MasterGrp[Resources.MASTER_NAME_IDX].Value;
            }

            if (!String.IsNullOrEmpty(this.Emi.MasterGrp[Resources.MASTER_NAME_IDX].Value))
            {
                this.SetUseEsiNames(this.Emi.FeaturesGrp[Resources.MASTER_CREATE_ALIAS_SLAVE_NAME_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue));
            }
        }

        /// <summary>
        /// Keeps the current settings when they are allowed by the emi and replaces them with emi
        /// defaults when they are not. Each spec entry is a ';'-separated list of allowed values,
        /// compared as strings. With the spec "1000;2000;4000" and CycleTimeUs 500, the cycle time
        /// is reset to the emi default.
        /// </summary>
        private void InitSettingsFromEmi()
        {
            var cycleTimeUsSpec = this.Emi.MasterGrp[Resources.MASTER_CYCLE_TIME_SPEC_IDX].Value.Split(new char[] { ';' });
            if (Array.IndexOf(cycleTimeUsSpec, SettingsData.Settings.CycleTimeUs.ToString()) == -1)
            {
                SettingsData.Settings.CycleTimeUs = this.Emi.MasterGrp[Resources.MASTER_CYCLE_TIME_IDX].GetAsUint32(EcEmiProperty.EObject.EValue);
            }

            if (Array.IndexOf(cycleTimeUsSpec, SettingsData.Settings.DiagCycleTimeUs.ToString()) == -1)
            {
                SettingsData.Settings.DiagCycleTimeUs = this.Emi.MasterGrp[Resources.MASTER_DIAGNOSIS_CYCLE_TIME_IDX].GetAsUint32(EcEmiProperty.EObject.EValue);
            }

            if (Array.IndexOf(this.Emi.MasterGrp[Resources.MASTER_REQUEST_STATE_SPEC_IDX].Value.Split(new char[] { ';' }), SettingsData.Settings.RequestedMasterState) == -1)
            {
                SettingsData.Settings.RequestedMasterState = this.Emi.MasterGrp[Resources.MASTER_REQUEST_STATE_IDX].Value;
            }

            if (Array.IndexOf(this.Emi.MasterGrp[Resources.MASTER_DIAG_DCM_SPEC_IDX].Value.Split(new char[] { ';' }), SettingsData.Settings.DiagDcmMode) == -1)
            {
                SettingsData.Settings.DiagDcmMode = this.Emi.MasterGrp[Resources.MASTER_DIAG_DCM_IDX].Value;
            }

            // The cycle frequency is checked only when the frame counter feature value is exactly
            // 1 and a frequency is already set; a null frequency stays null.
            if (this.Emi.MasterGrp[Resources.MASTER_FEATURE_CYCLIC_FRAME_COUNTER_IDX].GetAsUint32(EcEmiProperty.EObject.EValue) == 1)
            {
                if (SettingsData.Settings.CycleFrequency.HasValue)
                {
                    if (Array.IndexOf(this.Emi.MasterGrp[Resources.MASTER_FEATURE_CYCLIC_FRAME_COUNTER_SPEC_IDX].Value.Split(new char[] { ';' }), SettingsData.Settings.CycleFrequency.Value.ToString()) == -1)
                    {
                        SettingsData.Settings.CycleFrequency = this.Emi.MasterGrp[Resources.MASTER_FEATURE_CYCLIC_FRAME_COUNTER_IDX_DEFAULT_VALUE_IDX].GetAsUint32(EcEmiProperty.EObject.EValue);
                    }
                }
            }

            if (!String.IsNullOrEmpty(this.Emi.MasterGrp[Resources.INIT_CMDS_RETRIES_IDX].Value))
            {
                SettingsData.Settings.InitCmdsRetries = this.Emi.MasterGrp[Resources.INIT_CMDS_RETRIES_IDX].GetAsUint32(EcEmiProperty.EObject.EValue);
            }

            // The master property list is replaced as a whole whenever the emi params group has
            // entries, and left as it is otherwise.
            if (this.Emi.ParamsGrp != null && this.Emi.ParamsGrp.Properties.Count > 0)
            {
                SettingsData.Settings.MasterProperties.Clear();
                foreach(var property in this.Emi.ParamsGrp.Properties)
                {
                    var p = property.Value;
                    SettingsData.Settings.MasterProperties.Add(new EcDeviceCfgSettings.MasterProperty()
                    {
                        Name = p.Name,
                        Value = p.Value
                    });
                }
            }

            // A value of 1 selects master shift and 2 selects bus shift. Zero and any other value
            // leave DcMode unchanged.
            if (this.Emi.DcGrp[Resources.MASTER_SKIP_DC_SETUP_IDX].GetAsUint32(EcEmiProperty.EObject.EValue) != 0)
            {
                if (this.Emi.DcGrp[Resources.MASTER_SKIP_DC_SETUP_IDX].GetAsUint32(EcEmiProperty.EObject.EValue) == 1)
                {
                    SettingsData.Settings.DcMode = EcDeviceCfgSettings.SettingsDcMode.EDcModeMasterShift;
                }

                if (this.Emi.DcGrp[Resources.MASTER_SKIP_DC_SETUP_IDX].GetAsUint32(EcEmiProperty.EObject.EValue) == 2)
                {
                    SettingsData.Settings.DcMode = EcDeviceCfgSettings.SettingsDcMode.EDcModeBusShift;
                }
            }

            // The three flags in this and the next two blocks are copied only when the emi value
            // is true, so a false in the emi never clears a setting that is already true.
            if (this.Emi.DcGrp[Resources.MASTER_CONTINUOUS_RUNTIME_MEASUREMENT_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue))
            {
                SettingsData.Settings.ContinuousRunTimeMeasuring = this.Emi.DcGrp[Resources.MASTER_CONTINUOUS_RUNTIME_MEASUREMENT_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }

            if (this.Emi.DcGrp[Resources.MASTER_SYNC_WINDOW_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue))
            {
                SettingsData.Settings.SyncWindowMonitoring = this.Emi.DcGrp[Resources.MASTER_SYNC_WINDOW_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }

            if (this.Emi.DcGrp[Resources.MASTER_SYSTEM_TIME_64BIT_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue))
            {
                SettingsData.Settings.SystemTime64Bit = this.Emi.DcGrp[Resources.MASTER_SYSTEM_TIME_64BIT_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }

            // The stored text must be a decimal integer, because int.Parse throws FormatException
            // otherwise. It becomes the index that AssignedNetworkAdapter resolves.
            if (!String.IsNullOrEmpty(this.Emi.LocalSystemGrp[Resources.DEVICE_ASSIGNED_NETWORK_ADAPTER_IDX].Value))
            {
                SettingsData.Settings.SelectedNetworkAdapter = int.Parse(this.Emi.LocalSystemGrp[Resources.DEVICE_ASSIGNED_NETWORK_ADAPTER_IDX].Value);
            }
        }

        /** @brief Returns root slave. */
        public EcSlave GetRootSlave()
        {
            // Maps the ENI root slave to the matching EcSlave through the process image.
            return this.ProcessImage.GetSlave(this.RootSlave);
        }

        /// <summary>
        /// Gives the slave its default name and adds it to Children without connecting it in Tree.
        /// The add notification waits in the queue until the next UpdateDependencies.
        /// </summary>
        public void AddSlave(EcSlave slave)
        {
            slave.CreateDefaultSlaveName(false);
            this.Children.Add(slave);
            this.Notifier.Add(NotificationCode.EOnAddSlave, slave);
        }

        /**
         * @brief Call this method to update dependencies in case of attributes or slaves changed. 
         *        This method also updates cycle time.
         */
        public void UpdateDependencies(bool force = false)
        {
            if (this.Emi.MasterGrp[Resources.MASTER_ALIAS_ADDRESSING_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue))
            {
                // CheckLrwSettings calls UpdateDependencies again when it changes something. That
                // nested run finds UseLrdLwr already set on every LRW-capable slave, changes
                // nothing, and the recursion ends after one level.
                this.CheckLrwSettings(this.Slaves.ToList(), true);
            }
            
            foreach (var slave in Slaves)
            {
                var cycleTimeInfo = GetCycleTimeInfoOfSlave(slave);
                var emiCycleTimeInfo = slave.EniSlave.Device.GetCycleTimeInfoOfSlave(slave.EniSlave);
                // Compared in nanoseconds. The slave's ENI device settings are written only on a
                // difference, which avoids needless verification passes.
                if (cycleTimeInfo.CycleTimeNs != emiCycleTimeInfo.CycleTimeNs)
                {
                    slave.EniSlave.Device.SettingsData2.Settings.CycleTimeUs = cycleTimeInfo.CycleTimeUs;
                    slave.EniSlave.Device.SettingsData2.Settings.CycleFrequency = cycleTimeInfo.CycleFrequency;
                    slave.EniSlave.Device.SettingsData2.Write(slave.EniSlave.Device.SettingsData2.Settings, false);
                    slave.EniSlave.Device.VerifyUpdateDependencies(false);
                }

                if (force)
                {
                    if (slave.Gateways.Gateways.Count > 0)
                    {
                        foreach (var gw in slave.Gateways.Gateways)
                        {
                            gw.ProcessImage.MarkDirty();
                        }
                    }
                }
                slave.OnUpdateDependency();
            }

            this.ProcessImage.Rebuild(force);

            // Notifications are delivered only while errors are visible, but the queue is cleared
            // in both cases, so anything queued while errors are hidden is discarded.
            if(EniFile.HideErrors == false)
            {
                this.Notifier.Notify();
            }
            this.Notifier.Clear();
        }

        #region Cycle time Handling

        /// <summary>
        /// Keeps the smallest non-zero value seen. Zero inputs are ignored, and a result of zero
        /// takes the first non-zero input. Feeding 4, 0, 2 into a result of 0 gives 4, then 4, then
        /// 2.
        /// </summary>
        private static void UpdateCycleTime(ref uint resultTimeUs, uint currentTimeUs)
        {
            if (currentTimeUs == 0)
            {
                return;
            }

            if (resultTimeUs == 0)
            {
                resultTimeUs = currentTimeUs;
            }
            else
            {
                if (currentTimeUs < resultTimeUs)
                {
                    resultTimeUs = currentTimeUs;
                }
            }
        }

        /// <summary>
        /// Returns the smallest non-zero task id drawn from the slave's group, from sync unit pairs
        /// below 10 taken directly, and from master sync units at 10 or above mapped to their
        /// TaskId. With group task 3 and a pair on unit 2, the result is 2. Without any source the
        /// result is 0. A non-numeric TaskId makes uint.Parse throw.
        /// </summary>
        internal uint GetSlaveTaskId(EcSlave slave)
        {
            uint actualCycleTimeUs = 0;

            // get the task id of the group
            var group = this.GroupsData.GetGroupByMemberSlave(slave);
            if (group != null)
            {
                UpdateCycleTime(ref actualCycleTimeUs, (uint)group.TaskId);
            }

            // get also from transfer tasks, cycle time is the smallest
            foreach (var unit in this.CyclicTasksData.SyncUnitPairs.Where(t => t.SlaveAddress == slave.Address))
            {
                if (unit.SyncUnit < 10)
                {
                    UpdateCycleTime(ref actualCycleTimeUs, unit.SyncUnit);
                }
                else
                {
                    // master sync unit
                    var mu = CyclicTasksData.MasterSyncUnits.FirstOrDefault(t => t.SyncUnitId == unit.SyncUnit);
                    if (mu != null)
                    {
                        UpdateCycleTime(ref actualCycleTimeUs, uint.Parse(mu.TaskId));
                    }
                }
            }

            return actualCycleTimeUs;
        }

        /// <summary>
        /// Starts from the device cycle time and frequency. When the slave has a non-zero task id
        /// that matches a CyclicTasks entry by its string TaskId, that task's cycle time and
        /// frequency replace the defaults. Id 0, or an id without a matching entry, keeps the
        /// device values.
        /// </summary>
        public EcEniDevice.CycleTimeInfo GetCycleTimeInfoOfSlave(EcSlave slave)
        {
            var cycleTimeInfo = new EcEniDevice.CycleTimeInfo(this.SettingsData.Settings.CycleTimeUs, this.SettingsData.Settings.CycleFrequency);

            // get cycle time of active cyclic tasks
            uint actSyncUnit = this.GetSlaveTaskId(slave);
            if (actSyncUnit != 0)
            {
                var syncUnit = this.SettingsData.Settings.CyclicTasks.FirstOrDefault(t => t.TaskId.Equals(actSyncUnit.ToString()));
                if (syncUnit != null)
                {
                    cycleTimeInfo.Update(syncUnit.CycleTime, syncUnit.CycleFrequency);
                }
            }

            return cycleTimeInfo;
        }

        public uint GetCycleTimeOfSlave(EcSlave slave)
        {
            // get cycle time of active cyclic tasks
            return GetCycleTimeInfoOfSlave(slave).CycleTimeUs;
        }
        
        #endregion
        
        /// <summary>
        /// Only ever raises the counter. With a largest child id of 7 and a counter of 3, the
        /// counter becomes 8; with a counter of 10, it stays 10.
        /// </summary>
        internal void UpdateNextUniqueId()
        {
            if (this.Children.Count > 0)
            {
                var maxId = this.Children.Max(t => t.UniqueId);
                if (maxId >= this.nextUniqueDeviceId)
                {
                    this.nextUniqueDeviceId = maxId + 1;
                }
            }
        }

        /// <summary>
        /// Only rules of type 0 are evaluated; Data[0] is compared with the vendor id and Data[1]
        /// with the product code. Other rule types are skipped.
        /// </summary>
        private void CheckBlockedSlaves()
        {
            if (EcDefaultSettings.BlockedSlaveRules.Count == 0)
            {
                return;
            }

            foreach (var slave in this.Slaves)
            {
                foreach (var rule in EcDefaultSettings.BlockedSlaveRules)
                {
                    if (rule.Type == 0)
                    {
                        uint vendorId = (uint)rule.Data[0];
                        uint productCode = (uint)rule.Data[1];
                        if (slave.VendorId == vendorId && slave.ProductCode == productCode)
                        {
                            this.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrSlaveIsNotSupportedFromMaster, new object[] { slave.Name });
                            // Returns at the first match, so only one blocked slave is reported
                            // even when several are present.
                            return;
                        }
                    }
                }
            }
        }

        public void OnUpdateDependency()
        {
            this.VariablesData.Read();
        }

        /// <summary>
        /// All checks are skipped while connected. Crossed lines give one of two warnings depending
        /// on whether slaves exist. Unconnected slaves are reported by the first one's name. The
        /// topology is verified only when no slave is unconnected.
        /// </summary>
        public void VerifyDependencies()
        {
            if (this.IsConnected)
            {
                return;
            }

            this.CheckBlockedSlaves();

            if (this.IsLineCrossed && this.Slaves.Count != 0)
            {
                this.AppInstance.RaiseCoreNotification(SeldaLorCode.EWrnLineCrossed, new object[0]);
            }
            else if (this.IsLineCrossed && this.Slaves.Count == 0)
            {
                this.AppInstance.RaiseCoreNotification(SeldaLorCode.EWrnLineCrossedUnsupported, new object[0]);
            }

            if (this.UnconnectedSlaves.Count > 0)
            {
                this.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrUnconnectedSlaveFound, new object[] { this.UnconnectedSlaves[0].Name });
            }

            EcSlave invalidSlave;
            string reason;
            if (this.UnconnectedSlaves.Count == 0 && !this.VerifyTopology(out invalidSlave, out reason))
            {
                this.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrInvalidTopology, new object[] { invalidSlave.Name, reason });
            }
        }

        /// <summary>
        /// Enforces two rules and reports the first violation. First, a slave outside every hc
        /// group must not have a parent inside one. Second, for any slave connected to another
        /// slave's port other than A, the connected slave's port A type must equal that port's
        /// type. The slave reported is the connected, downstream one.
        /// </summary>
        private bool VerifyTopology(out EcSlave invalidSlave, out string reason)
        {
            invalidSlave = null;
            reason = null;

            var hcSlaves = this.Slaves.Where(EcDeviceCfgGroups.IsMemberOfHcGroup).ToList();
            foreach (var slave in this.Slaves.Where(s => hcSlaves.All(h => h != s)).ToList())
            {
                var parent = this.Tree.GetParentSlave(slave);
                // The object casts force reference comparison, whatever equality the slave type
                // defines.
                if (parent != null && hcSlaves.Any(h => (object)h == (object)parent))
                {
                    invalidSlave = slave;
                    reason = Resources.Dev_InvalidTopology_HcGroupParent;
                    return false;
                }
            }

            foreach (var slave in this.Slaves)
            {
                foreach (var port in slave.Ports)
                {
                    if (port.Name != EcSlave.SlavePort.PortName.EPortA)
                    {
                        var connected = this.Tree.GetConnectedSlave(slave, port.Name) as EcSlave;
                        if (connected != null)
                        {
                            var portA = connected.Ports.FirstOrDefault(p => p.Name == EcSlave.SlavePort.PortName.EPortA);
                            if (portA != null && portA.Type != port.Type)
                            {
                                invalidSlave = connected;
                                reason = Resources.Dev_InvalidTopology_PortTypeMismatch;
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        #endregion

        #region Import

        /// <summary>
        /// Uses the default import flags and forwards skipUpdateDependencies to the flagged
        /// overload.
        /// </summary>
        public bool ImportEni(string fileName, bool skipUpdateDependencies = false)
        {
            return this.ImportEni(fileName, default(EcEniImport.EFlags), skipUpdateDependencies);
        }

        /// <summary>
        /// Imports through EniImporter2 with the ENI format; the importer's result is returned as
        /// it is.
        /// </summary>
        public bool ImportEni(string fileName, EcEniImport.EFlags flags, bool skipUpdateDependencies = false)
        {
            var importer = new EniImporter2(this);
            return importer.ImportEni3(fileName, EcEniImport.EFormat.EEni, flags, skipUpdateDependencies);
        }

        /// <summary>
        /// Imports through EniImporter3.ImportFile and returns its result.
        /// </summary>
        public bool ImportEbi(string fileName, bool skipUpdateDependencies = false)
        {
            var importer = new EniImporter3(this);
            return importer.ImportFile(fileName);
        }

        #endregion

        #region Slave scan helpers

        public uint CountSlavesWithMdpSupport()
        {
            return CountSlavesWithMdpSupport(this.Slaves.ToList());
        }

        /// <summary>
        /// Null entries in the list are skipped. A null list fails the argument check and gives 0.
        /// </summary>
        private static uint CountSlavesWithMdpSupport(List<EcSlave> slaves)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slaves != null, Source.EcDevice_CountSlavesWithMdpSupport))
            {
                return 0;
            }

            uint count = 0;
            foreach (var slave in slaves)
            {
                if (slave != null && slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
                {
                    count++;
                }
            }

            return count;
        }

        public uint CountSlavesWithAutoPdoUploadSupport()
        {
            return CountSlavesWithAutoPdoUploadSupport(this.Slaves.ToList());
        }

        /// <summary>
        /// Counts slaves that HasPdoUploadSupport accepts, so MDP slaves are never counted even
        /// when they support PDO upload.
        /// </summary>
        private static uint CountSlavesWithAutoPdoUploadSupport(List<EcSlave> slaves)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slaves != null, Source.EcDevice_CountSlavesWithAutoPdoUploadSupport))
            {
                return 0;
            }

            uint count = 0;
            foreach (var slave in slaves)
            {
                if (slave != null && HasPdoUploadSupport(slave))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Asks the master to turn the slave's station address into the id that the state and
        /// mailbox calls below take. There is no null check, so a master unit must exist.
        /// </summary>
        public uint GetSlaveId(EcSlave slave)
        {
            return this._master.ReadObjectValue(slave.Address);
        }

        /// <summary>
        /// Clears the output first, then reads module entries from each MDP slave. A failed read is
        /// skipped during a bus scan and stored as an empty map otherwise. Returns true when at
        /// least one slave was stored. A cancel returns false with the map partly filled.
        /// </summary>
        private bool ReadModulesFromMdpSlaves(List<EcSlave> slaves, Dictionary<EcSlave, Dictionary<uint, uint>> mdpEntries, bool scanBus)
        {
            mdpEntries.Clear();
            using (var pbar = EcEniEngine.EcProgressBar.Create(slaves.Count))
            {
                foreach (var slave in slaves)
                {
                    if (!pbar.Update())
                    {
                        return false;
                    }

                    if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
                    {
                        var modules = this.ReadModuleEntries(slave);
                        if (modules == null)
                        {
                            if (scanBus)
                            {
                                continue;
                            }

                            modules = new Dictionary<uint, uint>();
                        }

                        mdpEntries.Add(slave, modules);
                    }
                }
            }

            return mdpEntries.Count > 0;
        }

        /// <summary>
        /// Single-slave form of the MDP refresh. A failed read returns false without changing the
        /// slave.
        /// </summary>
        public bool ScanModulesAndUpdate(EcSlave slave)
        {
            var modules = this.ReadModuleEntries(slave);
            if (modules == null)
            {
                return false;
            }

            this.UpdateMdpModules(new Dictionary<EcSlave, Dictionary<uint, uint>>() { { slave, modules } });
            return true;
        }

        /// <summary>
        /// The slave must be at least in PreOp; when it is lower and the state change fails, a
        /// debug notification is raised and null is returned. Each GetSlaveId call is a separate
        /// master request.
        /// </summary>
        internal Dictionary<uint, uint> ReadModuleEntries(EcSlave slave)
        {
            if (this._master.GetState(this.GetSlaveId(slave)) < EcEtherCatState.EPreop && !this._master.ChangeState(this.GetSlaveId(slave), EcEtherCatState.EPreop))
            {
                this.AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { string.Format(Resources.Dev_SetSlaveStateFailed, this._master.GetErrorMessage(), this._master.GetErrorCode()) });
                return null;
            }

            return this._master.ReadPdoMapping(this.GetSlaveId(slave), this.HasCoeObjectOfSlaveCompleteAccess(slave, 0xF050), (ushort)0xF050, slave.Address);
        }

        /// <summary>
        /// The first object dictionary entry with the given index whose subentry 0 carries an
        /// explicit complete-access or no-complete-access flag decides the result. Entries without
        /// either flag let the search continue. Without a decision, the ENI slave's complete-access
        /// feature is used. Matching entries must have at least one subentry.
        /// </summary>
        public bool HasCoeObjectOfSlaveCompleteAccess(EcSlave slave, int index)
        {
            foreach (var entry in slave.CoeData.OdEntries)
            {
                if (entry.Index == index)
                {
                    if (entry.SubEntries[0].Flags.Contains(EcEniSlaveCoe.ECoeOdFlags.ECompleteAccess))
                    {
                        return true;
                    }

                    if (entry.SubEntries[0].Flags.Contains(EcEniSlaveCoe.ECoeOdFlags.ENoCompleteAccess))
                    {
                        return false;
                    }
                }
            }

            return slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoeCompleteAccess);
        }

        /// <summary>
        /// Only slaves that support MDP, appear in the map and own an MDP gateway are updated.
        /// Their variables are read before the module entries are assigned.
        /// </summary>
        private void UpdateMdpModules(Dictionary<EcSlave, Dictionary<uint, uint>> mdpEntries)
        {
            foreach (var slave in this.Slaves)
            {
                if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp) && mdpEntries.ContainsKey(slave))
                {
                    var gateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                    if (gateway != null)
                    {
                        slave.VariablesData.Read();
                        gateway.AssignModuleEntries(mdpEntries[slave]);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the slave to at least PreOp, reads its PDO groups from the master and writes them
        /// as the slave's PDO configuration. Returns false on a failed state change, on an empty or
        /// null result, or when cancelled between steps.
        /// </summary>
        public bool PdoScan(EcSlave slave)
        {
            if (this._master.GetState(this.GetSlaveId(slave)) < EcEtherCatState.EPreop && !this._master.ChangeState(this.GetSlaveId(slave), EcEtherCatState.EPreop))
            {
                return false;
            }

            if (EcProgressBar.WasCancelPressed())
            {
                return false;
            }

            var pdoGroups = this._master.BuildSlaveList(this.GetSlaveId(slave), slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoeCompleteAccess));
            if (pdoGroups == null || pdoGroups.Count == 0)
            {
                return false;
            }

            if (EcProgressBar.WasCancelPressed())
            {
                return false;
            }

            var pdos = new List<EcSlaveCfgPdo.Pdo>();
            foreach (var pdoGroup in pdoGroups)
            {
                // Each group returned by the master becomes one Pdo. A group without channels is
                // marked virtual and not fixed, and one with channels is fixed. No PDO created
                // here is mandatory.
                var pdo = new EcSlaveCfgPdo.Pdo()
                {
                    IsOutput = !pdoGroup.IsRunning,
                    Name = pdoGroup.Name,
                    Index = pdoGroup.SampleCount,
                    Sm = pdoGroup.TriggerIndex,
                    Virtual = pdoGroup.Channels.Count == 0,
                    Mandatory = false,
                    Fixed = pdoGroup.Channels.Count > 0
                };

                // Each channel becomes one PDO entry, with its properties assigned as written. The
                // entries keep the order in which the master returned the channels.
                foreach (var channel in pdoGroup.Channels)
                {
                    var pdoEntry = new EcSlaveCfgPdo.PdoEntry()
                    {
                        Name = channel.Name,
                        Index = channel.BitOffset,
                        Subindex = channel.BitLength,
                        Datatype = channel.Unit,
                        BitLen = channel.Index,
                        RootVarName = channel.Comment
                    };
                    pdo.PdoEntries.Add(pdoEntry);
                }

                pdos.Add(pdo);

                if (EcProgressBar.WasCancelPressed())
                {
                    return false;
                }
            }

            return slave.PdosData.WritePdos(pdos, false);
        }

        /// <summary>
        /// For a slave assigned to PDI, the slave must be brought to Init unless it is already
        /// there. A null value returns false, but only after that state change.
        /// </summary>
        public bool WriteIdentificationValueToEeprom(EcSlave busSlave, object eepromValue)
        {
            if (busSlave.SettingsData.Settings.AssignToPdi && this._master.GetState(this.GetSlaveId(busSlave)) != EcEtherCatState.EInit && !this._master.ChangeState(this.GetSlaveId(busSlave), EcEtherCatState.EInit))
            {
                return false;
            }

            if (EcProgressBar.WasCancelPressed())
            {
                return false;
            }

            if (eepromValue == null)
            {
                return false;
            }

            // Reads the EEPROM and writes the value into the first entry at offset 4, returning
            // the write result. When no entry has that offset, the result is false.
            var eeprom = EcSlaveDiagEeprom.Create(busSlave);
            eeprom.Read();
            foreach (var entry in eeprom.Entries)
            {
                if (entry.Offset == 4)
                {
                    return eeprom.Write(entry, eepromValue);
                }

                if (EcProgressBar.WasCancelPressed())
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Empties Children and Tree together, then runs UpdateDependencies so the process image
        /// and notifications match the empty device.
        /// </summary>
        public void ClearAllSlaves()
        {
            this.Children.Clear();
            this.Tree.Clear();
            this.UpdateDependencies(false);
        }

        #endregion

        #region Setup EcDevice functions

        /** @brief Generates ENI for ENI Loader.
         * @param[in] filename The filename.
         * @return Returns false if an error has occurred.
         */
        public bool GenerateEni(string filename)
        {
            Stream fileOutStream = null;

            try
            {
                using (var tmpStream = new MemoryStream())
                {
                    if (!this.GenerateEni(tmpStream))
                    {
                        return false;
                    }

                    tmpStream.Position = 0;

                    fileOutStream = File.Open(filename, FileMode.Create, FileAccess.Write);
                    EcXmlUtility.CopyStream(tmpStream, fileOutStream);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if(fileOutStream != null)
                {
                    fileOutStream.Close();
                }
            }
        }

        /** @brief Generates ENI into outStream.
         * @param[in] outStream The outStream.
         * @return Returns false if an error has occurred.
         */
        public bool GenerateEni(Stream outStream)
        {
            return this.ProcessImage.GenerateEni(outStream);
        }
        #endregion

        #region EcDevice Topology Scan

        /** @brief Reads the bus nodes from the master and builds slaves and tree from them.
         * @return Returns true if no error has occurred otherwise false is returned.
         */
        public bool ReadBusConfig(bool scanBus, bool rasIsConfigured, bool ignoreRevision, bool genEsiFromEeprom = false)
        {
            if (_master == null)
            {
                return false;
            }

            var slaves = new List<Master.SlaveInfo>();
            // Simulator flags from the emi or a simulator RAS are passed to the scan so that the
            // master can handle that case itself.
            bool isSimulator = this.IsLinkedSimulatorUnit || this.IsStandaloneSimulatorUnit || this.IsSimulatorRas();

            if (_master.ScanBusSlaves(slaves, isSimulator))
            {
                // The source MAC address is read only from masters that are not older than the
                // required version. A missing address gives a debug notification; otherwise it is
                // stored in the device settings.
                if (!this.IsMasterVersionSmaller(Resources.EcMasterMinVersionSourceMac, true))
                {
                    byte[] sourceMAC = _master.GetEthernetAddress();

                    if (sourceMAC == null)
                    {
                        AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { String.Format(Resources.MasterUnit_ReadDataFromMasterFailed, this._master.GetErrorMessage(), this._master.GetErrorCode()) });
                    }
                    else
                    {
                        this.SettingsData.Settings.SourceMacAddress = sourceMAC;
                        this.SettingsData.Write(this.SettingsData.Settings, false);
                    }
                }

                // During a bus scan, when the first scanned node's description starts with 'K', a
                // synthetic entry is inserted at index 0 with the invisible start address and
                // marked redundant, and the former first node gets it as its parent.
                if (scanBus && slaves.Count > 0 && !String.IsNullOrEmpty(slaves[0].Description) && slaves[0].Description[0] == 'K')
                {
                    slaves.Insert(0, new Master.SlaveInfo()
                    {
                        Name = Resources.EcMasterDevice_Name,
                        PhysicalAddress = InvisibleSlaveStartAddress,
                        ReceiveOffset = 2,
                        SendOffset = 78654546,
                        MailboxSize = 5000,
                        Description = "wLAN",
                        IsRedundant = true
                    });
                    slaves[1].ParentSlave = slaves[0];
                }

                // busArray caches EEPROM uploads per device identity key, so each identity is
                // uploaded at most once. busSlaveMap links each scan entry to its created slave
                // for the later passes.
                var busArray = new Dictionary<string, byte[]>();
                var busSlaveMap = new Dictionary<Master.SlaveInfo, EcSlave>();

                foreach (var sc in slaves)
                {
                    EcSlave slave;

                    // With ignoreRevision, when no ESI device matches all three identity values,
                    // the third value is replaced by the highest RevisionNo among ESI devices that
                    // match the first two and whose Physics equals the description. Matching
                    // revisions of 2, 5 and 3 give 5.
                    if (ignoreRevision && this.EniFile.EsiManager.GetDevices(sc.ReceiveOffset, sc.SendOffset, sc.MailboxSize).Length == 0)
                    {
                        var esiSlavesWorse = this.EniFile.EsiManager.GetDevices(sc.ReceiveOffset, sc.SendOffset, null).Where(t => t.Physics.Equals(sc.Description)).OrderByDescending(t => t.RevisionNo).ToList();
                        if (esiSlavesWorse.Count > 0)
                        {
                            sc.MailboxSize = esiSlavesWorse[0].RevisionNo;
                        }
                    }

                    // The three scan values fill the vendor, product and revision positions of
                    // CreateSlave.
                    slave = EcSlave.CreateSlave(this, sc.ReceiveOffset, sc.SendOffset, sc.MailboxSize);

                    // Read EEPROM if specified
                    if (genEsiFromEeprom && !slave.EniSlave.IsEsiInfoValid)
                    {
                        bool printError = false;

                        string key = String.Format(Resources.Dev_DeviceId, sc.ReceiveOffset, sc.SendOffset, sc.MailboxSize);

                        if (!busArray.ContainsKey(key))
                        {
                            uint tOut = 60000;
                            uint byteSize = 2048;
                            byte[] buffer;
                            if (_master.UploadSdoBuffer(sc.PhysicalAddress, 0, byteSize, out buffer, tOut))
                            {
                                busArray.Add(key, buffer);
                                printError = true;
                            }
                        }

                        if (busArray.ContainsKey(key))
                        {
                            EcEniSlave tmpEeprom = EcEsiToEeprom.CreateSlaveFromEeprom(slave.GetEniFile().Device, busArray[key]);

                            if (tmpEeprom != null)
                            {
                                slave.UpdateEniSlave(tmpEeprom);
                                var alias = this.Emi.FeaturesGrp[Resources.MASTER_CREATE_ALIAS_SLAVE_NAME_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue);
                                slave.Name = EcSlave.FormatSlaveName(slave.EniSlave, alias);
                                if (printError)
                                {
                                    AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { String.Format(Resources.EcDevice_SuccessfullyCreatedSlaveFromBus, slave.Type) });
                                }
                            }
                            else if (printError)
                            {
                                AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { String.Format(Resources.EcDevice_EEPROMNotFormattedAccordingToEtherCATStandard, slave.VendorId, slave.ProductCode, slave.RevisionNo) });
                            }
                        }
                    }

                    slave.IsLineCrossed = sc.IsEnabled;
                    slave.PortAIsNotConnected = sc.HasLinks;

                    busSlaveMap[sc] = slave;

                    // The scanned description becomes the port physics only when the ESI data
                    // defines none.
                    if (sc.Description != null && String.IsNullOrEmpty(slave.EniSlave.PortPhysics))
                    {
                        slave.PortPhysics = sc.Description;
                    }

                    this.AddSlave(slave);
                    // Outside a bus scan, the scanned address and name replace the defaults, but
                    // an address of 0 and a null name keep them.
                    if (!scanBus)
                    {
                        if (sc.PhysicalAddress != 0)
                        {
                            slave.Address = sc.PhysicalAddress;
                        }

                        if (sc.Name != null)
                        {
                            slave.Name = sc.Name;
                        }
                    }
                }

                // Connections are built only after every slave exists, because a parent may appear
                // later in the scan list than its child.
                foreach (var sc in slaves)
                {
                    var entry = busSlaveMap[sc];

                    EcSlave parentSlave = null;
                    if (sc.ParentSlave != null && busSlaveMap.ContainsKey(sc.ParentSlave))
                    {
                        parentSlave = busSlaveMap[sc.ParentSlave];
                    }

                    // Non-redundant nodes get an EDisconnected entry that records their primary
                    // port and priority. Redundant nodes without a parent attach to port B of the
                    // device, or get an EDisconnected entry if a master entry already exists.
                    // Redundant nodes with a parent attach to its secondary port.
                    if (!sc.IsRedundant)
                    {
                        var eo = new EcTree.Entry();
                        eo.Dst = this;
                        eo.Src = entry;
                        eo.Type = EcTree.EntryType.EDisconnected;
                        eo.TypeDataAsUintArray = new uint[] {
                        (uint) sc.PrimaryPort,
                        sc.Priority
                         };
                        this.Tree.Add(eo);
                    }
                    else
                    {
                        if (parentSlave == null)
                        {
                            if (this.Tree.Entries.Any(t => t.Type == EcTree.EntryType.EMaster))
                            {
                                this.Tree.Add(new EcTree.Entry()
                                {
                                    Dst = this,
                                    Src = entry,
                                    Type = EcTree.EntryType.EDisconnected,
                                });
                            }
                            else
                            {
                                var port = EcTree.PortNameToPort(EcSlave.SlavePort.PortName.EPortB);
                                this.Tree.Add(this, entry, port);
                            }
                        }
                        else
                        {
                            var port = EcTree.PortNameToPort(sc.SecondaryPort);
                            this.Tree.Add(parentSlave, entry, port);
                        }
                    }
                }

                // Copies redundancy data onto the slaves. A non-zero parent address is looked up
                // among the scanned nodes, and the slave keeps the physical address found there.
                foreach (var m in busSlaveMap)
                {
                    if (m.Key.RedundancyConnection != null)
                    {
                        uint pAddress = 0;
                        if (m.Key.RedundancyConnection.ParentAddress > 0)
                        {
                            pAddress = busSlaveMap.FirstOrDefault(t => t.Key.PhysicalAddress == m.Key.RedundancyConnection.ParentAddress).Key.PhysicalAddress;
                        }
                        m.Value.RedConnection = new EcSlave.RedConnectionInfo()
                        {
                            Port = m.Key.RedundancyConnection.Port,
                            ParentAddress = pAddress,
                            ParentPort = m.Key.RedundancyConnection.ParentPort
                        };
                    }
                }

                // Outside a bus scan, and when the emi DC group is not visible, errors are hidden
                // during a first update. Then every DC slave whose op mode enables sync output
                // switches to the first predefined mode without it. Failing that, it switches to a
                // user-defined mode with sync output turned off. Errors are shown again before the
                // final forced update.
                if (!scanBus && this.Emi.DcGrp.Visible == false)
                {
                    this.EniFile.HideErrors = true;
                    this.UpdateDependencies(false);

                    var dcSlaves = this.Slaves.Where(t => t.IsSupportedByEniSlave(EcEniSlave.EFeature.EDc) && t.DcData.Settings.OpMode.RegHelper.SyncOutEnabled).ToArray();
                    if (dcSlaves.Length > 0)
                    {
                        foreach (var s in dcSlaves)
                        {
                            var opMode = s.DcData.OpModes.FirstOrDefault(t => !t.RegHelper.SyncOutEnabled && !t.IsUserDefined);
                            if (opMode != null)
                            {
                                s.DcData.Settings.OpMode = opMode;
                                s.DcData.Write(s.DcData.Settings, false);
                            }
                            else
                            {
                                opMode = s.DcData.OpModes.FirstOrDefault(t => t.IsUserDefined);
                                if (opMode != null)
                                {
                                    opMode.RegHelper.SyncOutEnabled = false;
                                    s.DcData.Settings.OpMode = opMode;
                                    s.DcData.Write(s.DcData.Settings, false);
                                }
                            }
                        }
                    }
                    this.EniFile.HideErrors = false;
                    this.UpdateDependencies(true);
                }
                else
                {
                    this.UpdateDependencies(true);
                }

                return true;
            }

            return false;
        }

        #endregion

        #region Start/Stop EcDevice

        /** @brief Opens all connections. */
        public bool Connect()
        {
            // Capture-file mode replays the file named in the settings, with the remote poll
            // interval and the scan marked dirty and unlocked.
            if (SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ECaptureFile)
            {
                this._master.PollIntervalMs = EcDefaultSettings.MasterUnitRemoteWorkerSleepTimeMs;
                this._master.GetCurrentScan().IsRecording = false;
                this._master.GetCurrentScan().IsDirty = true;
                this._master.GetCurrentScan().IsLocked = false;
                this._master.GetCurrentScan().Path = SettingsData.Settings.CaptureFile;
                this._master.GetCurrentScan().Revision = SettingsData.Settings.CaptureFileIdx;
            }
            else if (SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.EPcapFile)
            {
                this._master.PollIntervalMs = EcDefaultSettings.MasterUnitLocalWorkerSleepTimeMs;
                this._master.GetCurrentScan().IsRecording = false;
                this._master.GetCurrentScan().IsDirty = false;
                this._master.GetCurrentScan().IsLocked = true;
                this._master.GetCurrentScan().Alias = SettingsData.Settings.PcapFile;
                this._master.GetCurrentScan().Retries = SettingsData.Settings.PcapFileIdx;
                this._master.GetCurrentScan().IsSimulated = SettingsData.Settings.ReadMultipleFiles;
                if (!this.StartRecording())
                {
                    return false;
                }
            }
            else if (SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ERemote)
            {
                this._master.PollIntervalMs = EcDefaultSettings.MasterUnitRemoteWorkerSleepTimeMs;
                this._master.GetCurrentScan().IsRecording = true;
                this._master.GetCurrentScan().IsDirty = false;
                this._master.GetCurrentScan().IsLocked = false;

                try
                {
                    this._master.GetCurrentScan().RawBuffer = IPAddress.Parse(Emi.RemoteSystemGrp[Resources.MASTER_IP_IDX].Value).GetAddressBytes();
                }
                catch (FormatException)
                {
                    this.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrInvalidIpAddress, new object[] { Emi.RemoteSystemGrp[Resources.MASTER_IP_IDX].Value });
                }
                this._master.GetCurrentScan().ErrorCount = UInt16.Parse(Emi.RemoteSystemGrp[Resources.MASTER_SOURCE_PORT_IDX].Value);
                this._master.GetCurrentScan().Timeout = UInt32.Parse(Emi.RemoteSystemGrp[Resources.MASTER_TIMEOUT_IDX].Value);
                this._master.GetCurrentScan().Label = Emi.RemoteSystemGrp[Resources.MASTER_TARGET_AMS_NET_ID_IDX].Value;
                this._master.GetCurrentScan().StatusInfo = (Master.LinkDirection)Emi.RemoteSystemGrp[Resources.MASTER_KEEP_ALIVE_TIME_IDX].GetAsUint32(EcEmiProperty.EObject.EValue);

                this._master.GetCurrentScan().IsReady = SettingsData.Settings.EoeUseEndPointDriver;
                this._master.GetCurrentScan().Comment = SettingsData.Settings.EoeConnectionName;
            }
            else if (SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ELocal)
            {
                this._master.PollIntervalMs = EcDefaultSettings.MasterUnitLocalWorkerSleepTimeMs;
                this._master.GetCurrentScan().IsRecording = false;
                this._master.GetCurrentScan().IsDirty = false;

                this._master.GetCurrentScan().Port = UInt16.Parse(Emi.MasterGrp[Resources.MASTER_BACKUP_SOURCE_PORT_IDX].Value);
                this._master.GetCurrentScan().IsOnline = bool.Parse(Emi.LocalSystemGrp[Resources.MASTER_ACCEPT_THIRD_PARTY_FRAMES_IDX].Value);
                this._master.GetCurrentScan().IsReady = SettingsData.Settings.EoeUseEndPointDriver;
                this._master.GetCurrentScan().Comment = SettingsData.Settings.EoeConnectionName;

                object restrictions;
                var result = EcEniEngineApp.CheckRestrictions(null, out restrictions);
                // Under a limited licence, the poll interval is capped at the frame limit. With a
                // limit of 500, an interval of 0 or 1000 becomes 500, while 200 stays.
                if (result == EcEniEngineApp.Restriction.EStatus.ELimited)
                {
                    var tmpMaxNumberOfFramesPerSecond = uint.Parse(((Dictionary<string, string>)restrictions)[EcEniEngineApp.ResrictionData.NumOfFramesKey]);
                    if (tmpMaxNumberOfFramesPerSecond > 0)
                    {
                        if (this._master.GetCurrentScan().PollInterval == 0 || this._master.GetCurrentScan().PollInterval > tmpMaxNumberOfFramesPerSecond)
                        {
                            this._master.GetCurrentScan().PollInterval = (UInt16)tmpMaxNumberOfFramesPerSecond;
                        }
                    }
                }
                if (!this.StartRecording())
                {
                    return false;
                }

                // These link layers cannot run without an adapter. The recorders were already
                // handed over by StartRecording when this returns false.
                var layersNeedActiveAdapter = new string[] { EcDefaultSettings.EcLinkLayerWinPcapName, EcDefaultSettings.EcLinkLayerSockRawName, EcDefaultSettings.EcLinkLayerNdisName };
                if (this.AssignedNetworkAdapter == null && layersNeedActiveAdapter.Any(t => this.IsSelectedLinkLayer(t)))
                {
                    if (this._master != null)
                    {
                        this._master.SetErrorCode(2551250956);
                        this._master.SetErrorMessage(Resources.Dev_General_Connect_Failed);
                    }
                    return false;
                }

                if(this.LinkLayer == EcDefaultSettings.EcLinkLayerWinPcapName)
                {
                    this._master.GetCurrentScan().LinkLayer = new EcLinkLayerWinPcap()
                    {
                        AdapterId = this.AssignedNetworkAdapter.Guid
                    };

                    // For WinPcap, the adapter's first IPv4 address is stored in the motion
                    // settings as the motion link layer text. Entries added for USB TAP devices
                    // carry no NetworkInterface and skip this.
                    if (this.AssignedNetworkAdapter.NetworkAdapter != null)
                    {
                        foreach (var ip in this.AssignedNetworkAdapter.NetworkAdapter.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                this.MotionData.Settings.LinkLayerMotion = "WinPcap [" + ip.Address + "]";
                                this.MotionData.Write(this.MotionData.Settings, false);
                                break;
                            }
                        }
                    }
                }
                else if (this.LinkLayer == EcDefaultSettings.EcLinkLayerSockRawName)
                {
                    this._master.GetCurrentScan().LinkLayer = new EcLinkLayerSockRaw()
                    {
                        AdapterId = this.AssignedNetworkAdapter.Guid
                    };
                }
                else if (this.LinkLayer == EcDefaultSettings.EcLinkLayerIntelGbeName)
                {
                    this._master.GetCurrentScan().LinkLayer = new EcLinkLayerIntelGbe()
                    {
                        Instance = this.SettingsData.Settings.SelectedLayerInstance
                    };
                }
                else if (this.LinkLayer == EcDefaultSettings.EcLinkLayerI8255XName)
                {
                    this._master.GetCurrentScan().LinkLayer = new EcLinkLayerI8255X()
                    {
                        Instance = this.SettingsData.Settings.SelectedLayerInstance
                    };
                }
                else if (EcLinkLayer.IsGeneralLinkLayer(this.LinkLayer))
                {
                    this._master.GetCurrentScan().LinkLayer = new EcLinkLayerGeneral()
                    {
                        Name = this.LinkLayer,
                        Instance = this.SettingsData.Settings.SelectedLayerInstance
                    };
                }
                else if(this.LinkLayer == EcDefaultSettings.EcLinkLayerNdisName)
                {
                    this._master.GetCurrentScan().LinkLayer = new EcLinkLayerNdis()
                    {
                        AdapterId = this.AssignedNetworkAdapter.Guid
                    };

                    // Same IPv4 lookup as the WinPcap branch, with the NDIS label.
                    if (this.AssignedNetworkAdapter.NetworkAdapter != null)
                    {
                        foreach (var ip in this.AssignedNetworkAdapter.NetworkAdapter.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                this.MotionData.Settings.LinkLayerMotion = "NDIS [" + ip.Address + "]";
                                this.MotionData.Write(this.MotionData.Settings, false);
                                break;
                            }
                        }
                    }
                }
                else if (this.LinkLayer == EcDefaultSettings.EcLinkLayerSimulatorName)
                {
                    // The simulator link layer receives an EXI file generated into memory, plus
                    // the OEM key from the licence restrictions when they are limited.
                    var exif = new MemoryStream();
                    if (!EcExiFile.Generate(this, exif))
                    {
                        return false;
                    }

                    ulong oemKey = 0;

                    result = EcEniEngineApp.CheckRestrictions(null, out restrictions);
                    if (result == EcEniEngineApp.Restriction.EStatus.ELimited)
                    {
                        oemKey = ulong.Parse(((Dictionary<string, string>)restrictions)[EcEniEngineApp.ResrictionData.LicenceKey]);
                    }

                    // One-based position of this device in the configuration; the third device
                    // gets instance 3.
                    uint instance = (uint)(this.AppInstance.Configuration.Devices.IndexOf(this) + 1);

                    this._master.GetCurrentScan().LinkLayer = new EcLinkLayerSimulator()
                    {
                        ExiFile = exif.ToArray(),
                        Instance = instance,
                        OemKey = oemKey,
                        RasServerPort = this.SettingsData.Settings.SimulatorRasPort,
                        Priority = 0,
                        LicenseKey = this.SettingsData.Settings.SimulatorLicenseKey,
                        CycleTime = this.SettingsData.CycleTimeUs
                    };

                    if (!this._master.GetCurrentScan().LinkLayer.IsSupported())
                    {
                        return false;
                    }
                }
                else
                {
                    this._master.SetErrorCode(2551250956);
                    this._master.SetErrorMessage(Resources.Dev_General_Connect_Failed);
                    return false;
                }

                // With the EoE endpoint driver, an interface whose Id equals the configured
                // connection name must be down; if it is up, the connect fails with the EoE error.
                // When no interface has that name, the connect goes on.
                if (SettingsData.Settings.EoeUseEndPointDriver)
                {
                    foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (n.Id.Equals(SettingsData.Settings.EoeConnectionName))
                        {
                            if (n.OperationalStatus == OperationalStatus.Down)
                            {
                                break;
                            }
                            
                            if (this._master != null)
                            {
                                this._master.SetErrorCode(2551250952);
                                this._master.SetErrorMessage(Resources.Dev_General_Connect_Failed_EoE);
                            }
                            return false;
                        }
                    }
                }
            }
            else if (SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ESimulator)
            {
                this._master.PollIntervalMs = EcDefaultSettings.MasterUnitLocalWorkerSleepTimeMs;
                this._master.GetCurrentScan().IsRecording = false;
                this._master.GetCurrentScan().IsDirty = false;

                this._master.GetCurrentScan().Port = UInt16.Parse(Emi.MasterGrp[Resources.MASTER_BACKUP_SOURCE_PORT_IDX].Value);
                this._master.GetCurrentScan().IsReady = SettingsData.Settings.EoeUseEndPointDriver;
                this._master.GetCurrentScan().Comment = SettingsData.Settings.EoeConnectionName;

                var exif = new MemoryStream();
                if (!EcExiFile.Generate(this, exif))
                {
                    return false;
                }
                              
                ulong oemKey = 0;

                object restrictions;
                var result = EcEniEngineApp.CheckRestrictions(null, out restrictions);
                if (result == EcEniEngineApp.Restriction.EStatus.ELimited)
                {
                    oemKey = ulong.Parse(((Dictionary<string, string>)restrictions)[EcEniEngineApp.ResrictionData.LicenceKey]);
                }

                uint instance = (uint)(this.AppInstance.Configuration.Devices.IndexOf(this) + 1);

                this._master.GetCurrentScan().LinkLayer = new EcLinkLayerSimulator()
                {
                    ExiFile = exif.ToArray(),
                    Instance = instance,
                    OemKey = oemKey,
                    RasServerPort = this.SettingsData.Settings.SimulatorRasPort,
                    Priority = 0,
                    LicenseKey = this.SettingsData.Settings.SimulatorLicenseKey,
                    CycleTime = this.SettingsData.CycleTimeUs
                };

                if (!this._master.GetCurrentScan().LinkLayer.IsSupported())
                {
                    return false;
                }

                if (SettingsData.Settings.EoeUseEndPointDriver)
                {
                    foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (n.Id.Equals(SettingsData.Settings.EoeConnectionName))
                        {
                            if (n.OperationalStatus == OperationalStatus.Down)
                            {
                                break;
                            }

                            if (this._master != null)
                            {
                                this._master.SetErrorCode(2551250952);
                                this._master.SetErrorMessage(Resources.Dev_General_Connect_Failed_EoE);
                            }
                            return false;
                        }
                    }
                }
            }
            else
            {
                return false;
            }

            this.DiagStatistic.Subscribe();
            this.DiagDiagnostic.OnConnect();
            return _master.Connect();
        }

        /// <summary>
        /// Exports every DAQ recorder into its own buffer and hands them to the master scan, with
        /// AutoStart used as each dump's IsValid. One failed export returns false and leaves the
        /// scan's previous dumps in place. Without recorders, nothing is assigned.
        /// </summary>
        private bool StartRecording()
        {
            if (Daq.Recorders.Count > 0)
            {
                var lst = new List<Master.RecorderDump>();
                for (int i = 0; i < Daq.Recorders.Count; i++)
                {
                    var ms = new MemoryStream();
                    if (!Daq.ExportRecorder(Daq.Recorders[i], ms))
                    {
                        return false;
                    }

                    lst.Add(new Master.RecorderDump()
                    {
                        Data = ms.ToArray(),
                        IsValid = Daq.Recorders[i].Settings.AutoStart,
                        FileName = Daq.Recorders[i].Settings.Name
                    });
                }

                this._master.GetCurrentScan().Dumps = lst.ToArray();
            }

            return true;
        }

        /** @brief Handles generic notifications. */
        void Master_GenericNotificationEvent(object sender, GenericNotificationEventArgs e)
        {
            var code = e.Code;
            var data = e.Data;

            switch (code)
            {
                case NotificationCode.ECyclic:
                    if (this.State == EcMasterUnitState.EConnectedAndBusScanned)
                    {
                        this.DiagDiagnostic.Update();
                    }
                    break;
                case NotificationCode.EConnected:
                    // EConnected carries a bool; any other payload type makes the cast throw
                    // InvalidCastException.
                    if ((bool)data)
                    {
                        this.IsConnected = true;
                    }
                    if (this.State == EcMasterUnitState.EConnectedAndBusScanned)
                    {
                        this.DiagDiagnostic.Update();
                    }
                    break;
                case NotificationCode.EDisconnected:
                    if (this.IsConnected)
                    {
                        this.IsConnected = false;
                    }
                    if (this.State == EcMasterUnitState.EConnectedAndBusScanned)
                    {
                        this.DiagDiagnostic.Update();
                    }
                    break;
                case NotificationCode.ECoeEmergencyError:
                    {
                        // The slave identity for the emergency is read from the master; when that
                        // fails, zeros stand in for the three values. The payload must hold at
                        // least five bytes.
                        var coeEmergencyData = data as Master.CoeEmergencyInfo;
                        if (coeEmergencyData != null && _master != null)
                        {
                            uint portA, portB, portC;
                            if (this._master.ReadDeviceIdentity((uint)coeEmergencyData.Length, out portA, out portB, out portC))
                            {
                                this.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrCoeEmergency, new object[] { coeEmergencyData.Length, portA, portB, portC, coeEmergencyData.Index, coeEmergencyData.Command, coeEmergencyData.Payload[0], coeEmergencyData.Payload[1], coeEmergencyData.Payload[2], coeEmergencyData.Payload[3], coeEmergencyData.Payload[4] });
                            }
                            else
                            {
                                this.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrCoeEmergency, new object[] { coeEmergencyData.Length, 0u, 0u, 0u, coeEmergencyData.Index, coeEmergencyData.Command, coeEmergencyData.Payload[0], coeEmergencyData.Payload[1], coeEmergencyData.Payload[2], coeEmergencyData.Payload[3], coeEmergencyData.Payload[4] });
                            }
                        }
                        break;
                    }
                case NotificationCode.EOnTriggerEvent:
                    {
                        var trigger = data as Master.TriggerEvent;
                        if (trigger != null)
                        {
                            this.AppInstance.RaiseCoreNotification(SeldaLorCode.EInfTrigger, new object[] { trigger.Message, trigger.Source });
                            this.DiagStatistic.OnProcessVariableTriggerEvent(trigger.Level, trigger.Message, trigger.Timestamp);
                        }
                        break;
                    }
                case NotificationCode.ECyclicSlower:
                    break;
                case NotificationCode.ECyclicSlowest:
                    break;
            }

            this.SendGenericNotification(sender, e);
        }

        /** @brief Handles generic notifications. */
        public void SendGenericNotification(object sender, GenericNotificationEventArgs e)
        {
            if (this.GenericNotificationEvent != null)
            {
                this.GenericNotificationEvent(sender, e);
            }
        }

        /** @brief Closes all connections. */
        public void Disconnect()
        {
            this.DiagStatistic.Unsubscribe();
            if (_master != null)
            {
                _master.Disconnect();
            }

            this.IsConnected = false;
        }

        /** @brief Stops the statistics and closes the master connection without changing the connected flag. */
        public void Cleanup()
        {
            this.DiagStatistic.Unsubscribe();
            if (_master != null)
            {
                _master.Disconnect();
            }
        }

#endregion

        #region Generic EcDevice Notification handling

        /** @brief Copies the generic notification handlers of another device. */
        public void CopyGenericNotificationHandler(EcDevice device)
        {
            this.GenericNotificationEvent = device.GenericNotificationEvent;
        }
        #endregion

        #region Linklayer and Network related Methods

        /// <summary>
        /// Rebuilds the adapter lists from the Ethernet-type and numeric-type interfaces. Adapters
        /// named in the netcfg list also go into TapNetworkAdapters when they return IP properties;
        /// the others go only into NetworkAdapters. Returns false and keeps both lists when the
        /// count and the ToString of each pair are unchanged.
        /// </summary>
        public bool UpdateNetworkAdapterList()
        {
            var networkAdaptersFromSettings = this.GetNetcfgSettingsGuids();
            var newAdapterData = new List<NetworkAdapterInterface>();
            var activeNetworks = new List<NetworkAdapterInterface>();

            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < adapters.Length; i++)
            {
                if (adapters[i].NetworkInterfaceType == NetworkInterfaceType.Ethernet || adapters[i].NetworkInterfaceType == PropVirtualInterfaceType)
                {
                    if (networkAdaptersFromSettings.FirstOrDefault(x => x.Equals(adapters[i].Id)) != null)
                    {
                        if (adapters[i].GetIPProperties() != null)
                        {
                            newAdapterData.Add(new NetworkAdapterInterface(adapters[i]));
                            activeNetworks.Add(new NetworkAdapterInterface(adapters[i]));
                        }
                    }
                    else 
                    {
                        newAdapterData.Add(new NetworkAdapterInterface(adapters[i]));
                    }
                }
            }

            if (this.NetworkAdapters != null && this.NetworkAdapters.Count == newAdapterData.Count)
            {
                if (this.NetworkAdapters.Count == this.NetworkAdapters.Where((x, i) => x.ToString().Equals(newAdapterData[i].ToString())).Count())
                {
                    return false;
                }
            }

            this.NetworkAdapters = newAdapterData;
            this.TapNetworkAdapters = activeNetworks;
            return true;
        }

        /// <summary>
        /// On Linux, collects the ids of Ethernet-type interfaces that start with the first netcfg
        /// prefix. On other systems, reads the network card registry subkeys and keeps each
        /// NetCfgInstanceId whose filter value starts with either prefix. Exceptions are swallowed
        /// per key and overall, and whatever was collected is returned.
        /// </summary>
        private string[] GetNetcfgSettingsGuids()
        {
            var guids = new List<string>();

            if (EcXmlUtility.GetOsPlatform() == EcXmlUtility.EOsPlatform.Linux)
            {
                foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == PropVirtualInterfaceType)
                    {
                        if (n.Id.StartsWith(Resources.NetCfgPrefix1))
                        {
                            guids.Add(n.Id);
                        }
                    }
                }

                return guids.ToArray();
            }

            try
            {
                var names = EcWin32Registry.GetSubKeyNames(EcDefaultSettings.RegNetworkCardPath);
                if (names == null)
                {
                    return guids.ToArray();
                }

                foreach (var n in names)
                {
                    try
                    {
                        if (n.Equals("Descriptions"))
                        {
                            continue;
                        }

                        var filterValue = (string)EcWin32Registry.GetValue(EcDefaultSettings.RegNetworkCardPath + n, Resources.NetCfgFilterValueName, Resources.NONE);
                        if (!filterValue.StartsWith(Resources.NetCfgPrefix1) && !filterValue.StartsWith(Resources.NetCfgPrefix2))
                        {
                            continue;
                        }

                        var guid = (string)EcWin32Registry.GetValue(EcDefaultSettings.RegNetworkCardPath + n, "NetCfgInstanceId", Resources.NONE);
                        guids.Add(guid);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return guids.ToArray();
        }

        #region USB TAP

        /// <summary>
        /// Finds the network card subkey whose NetCfgInstanceId equals the guid and returns its
        /// DriverDesc. Without a match, or on any registry error, the NONE resource is returned.
        /// </summary>
        public string GetUsbTapDriverDesc(string guid)
        {
            try
            {
                var names = EcWin32Registry.GetSubKeyNames(EcDefaultSettings.RegNetworkCardPath);
                if (names == null)
                {
                    return Resources.NONE;
                }

                foreach (var n in names)
                {
                    try
                    {
                        if (n.Equals("Descriptions"))
                        {
                            continue;
                        }

                        if (((string) EcWin32Registry.GetValue(EcDefaultSettings.RegNetworkCardPath + n, "NetCfgInstanceId", Resources.NONE)).Equals(guid))
                        {
                            return (string)EcWin32Registry.GetValue(EcDefaultSettings.RegNetworkCardPath + n, "DriverDesc", Resources.NONE);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return Resources.NONE;
        }

        /// <summary>
        /// Reads the Name value under one fixed subkey of the adapter's Connection key. A missing
        /// key or a registry error gives the NONE resource.
        /// </summary>
        public string GetUsbTapName(string guid)
        {
            try
            {
                var path = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}" + @"\" + guid + @"\Connection";
                var names = EcWin32Registry.GetSubKeyNames(path);
                if (names == null)
                {
                    return Resources.NONE;
                }

                foreach (var n in names)
                {
                    try
                    {
                        if (!n.Equals("{B98C501D-C25C-4821-9C6A-94810A3AEA9E}"))
                        {
                            continue;
                        }

                        return (string)EcWin32Registry.GetValue(path + @"\" + n, "Name", Resources.NONE);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return Resources.NONE;
        }

        #endregion

        #endregion

        #region external access methods
        /**
         * @brief Checks the version of the MDP modules for the change slave method.
         */
        [Obsolete("Please use 'EcSlaveCfgMdp.CheckMdpModulesForChangeSlave' instead.")]
        public bool CheckMdpModulesForChangeSlave(EcSlave slave, uint revisionNo, out EcSlaveCfgMdp.ModuleEntry firstMissingModuleEntry)
        {
            // Forwards to the slave's MDP configuration.
            return slave.GetMdpConfig().CheckMdpModulesForChangeSlave(revisionNo, out firstMissingModuleEntry);
        }

        /// <summary>
        /// Builds a throwaway slave with the new revision and device id. Returns false when that
        /// fails or when its MDP support differs from the existing slave's.
        /// </summary>
        public bool CanChangeSlave(EcSlave slave, uint revisionNo, int deviceId)
        {
            var tmpSlaveForChange = EcSlave.CreateSlave(this, slave.VendorId, slave.ProductCode, revisionNo, deviceId);
            if (tmpSlaveForChange == null)
            {
                return false;
            }

            if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp) != tmpSlaveForChange.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Replaces a slave with another revision while keeping its configuration. An SCI slave is
        /// replaced outright by the new one, keeping only the name. For any other slave, the old
        /// serialized data is kept with the new revision and ESI cache.
        /// </summary>
        public bool ChangeSlave(EcSlave slave, uint revisionNo, int? deviceId, bool resetMdpCouplerData = false)
        {
            var tmpSlaveForChange = EcSlave.CreateSlave(this, slave.VendorId, slave.ProductCode, revisionNo, deviceId);
            if (tmpSlaveForChange == null)
            {
                return false;
            }
            tmpSlaveForChange.UpdateSlaveDependencies(false);
            var serializedDataOld = EcTypeSerializer.Instance.CopySerializedData(slave.Serialize()) as EcSlave.ConfigSlave;
            var serializedDataNew = EcTypeSerializer.Instance.CopySerializedData(tmpSlaveForChange.Serialize()) as EcSlave.ConfigSlave;

            if (serializedDataOld == null || serializedDataNew == null)
            {
                return false;
            }

            if (tmpSlaveForChange.IsSci)
            {
                tmpSlaveForChange.Name = slave.Name;
                this.ReplaceSlave(slave, tmpSlaveForChange, tmpSlaveForChange.UniqueId);
                return true;
            }

            serializedDataOld.RevisionNo = serializedDataNew.RevisionNo;
            serializedDataOld.EsiCache = serializedDataNew.EsiCache;
            
            // With resetMdpCouplerData, the defaults of the old revision (tmpSlave) mark which
            // PDOs, variables and CoE init commands came from the coupler. Those are removed, and
            // the new revision's entries are inserted at the front.
            if (resetMdpCouplerData)
            {
                if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
                {
                    var tmpSlave = EcSlave.CreateSlave(this, slave.VendorId, slave.ProductCode, slave.RevisionNo);
                    
                    var pdosToRemove = serializedDataOld.Pdos.Where(t => tmpSlave.PdosData.Pdos.Any(u => u.Index == t.Index)).ToList();
                    foreach (var p in pdosToRemove)
                    {
                        serializedDataOld.Pdos.Remove(p);
                    }

                    serializedDataOld.Pdos.InsertRange(0, serializedDataNew.Pdos);
                    

                    var variablesToRemove = serializedDataOld.Variables.Where(t => tmpSlave.PdosData.Pdos.Any(u => u.ToListItem() == t.Pdo)).ToList();
                    foreach (var p in variablesToRemove)
                    {
                        serializedDataOld.Variables.Remove(p);
                    }

                    serializedDataOld.Variables.InsertRange(0, serializedDataNew.Variables);
                    

                    var initCmdsToRemove = serializedDataOld.CoeInitCmds.Where(t => tmpSlave.CoeData.InitCmds.Any(u => u.Id == t.Id && u.Index == t.Index && u.SubIndex == t.SubIndex)).ToList();
                    foreach (var p in initCmdsToRemove)
                    {
                        serializedDataOld.CoeInitCmds.Remove(p);
                    }

                    serializedDataOld.CoeInitCmds.InsertRange(0, serializedDataNew.CoeInitCmds);
                }
            }

            // create a new slave as copy to preserve all slave connections
            var newSlaveRef = EcSlave.CreateSlave(this, null);
            newSlaveRef.Deserialize(serializedDataOld);
            this.ReplaceSlave(slave, newSlaveRef, newSlaveRef.UniqueId);
            return true;
        }

        /// <summary>
        /// Copies slave2 into a fresh slave and puts it in slave1's place: same index in Children,
        /// same tree connections, slave1's address. slave1 must be a child, because IndexOf returns
        /// -1 otherwise and the indexer throws.
        /// </summary>
        public EcSlave ReplaceSlave(EcSlave slave1, EcSlave slave2, uint? newUniqueId = null, bool skipUpdateDependencies = false)
        {
            var serializedData = EcTypeSerializer.Instance.CopySerializedData(slave2.Serialize());

            // create a new slave as copy to preserve all slave connections
            var newSlaveRef = EcSlave.CreateSlave(this, null);
            newSlaveRef.Deserialize(serializedData);
            newSlaveRef.Name = slave1.Name;
            newSlaveRef.Address = slave1.Address;

            if (newUniqueId.HasValue)
            {
                newSlaveRef.UniqueId = newUniqueId.Value;
            }
            else
            {
                // Without an id from the caller, a new one is taken, which also advances the
                // counter.
                newSlaveRef.UniqueId = this.NextUniqueId; // generate a new one
            }

            // The name copied from slave1 is then replaced by a unique name derived from slave2's
            // name, with " (n)" appended from 2 upward. If "Term" and "Term (2)" are both taken,
            // the result is "Term (3)".
            int n = 1;
            var newName = slave2.Name;
            while (slave1.Device.Slaves.FirstOrDefault(t =>
            {
                return t != slave1 && t.Name.Equals(newName);
            })
            != null)
            {
                newName = string.Format("{0} ({1})", slave2.Name, ++n);
            }

            newSlaveRef.Name = newName;

            int idx = this.Children.IndexOf(slave1);
            this.Children[idx] = newSlaveRef;

            // Redirects every tree entry that points to slave1, as source or destination, to the
            // new slave, so the connections survive the replacement.
            foreach (var t in this.Tree.Entries)
            {
                var entry = this.Tree.GetEntry(t);

                if (entry.Src == slave1)
                {
                    entry.Src = newSlaveRef;
                }

                if (entry.Dst == slave1)
                {
                    entry.Dst = newSlaveRef;
                }
            }

            Notifier.Add(NotificationCode.EOnUpdateTree, null);

            if (skipUpdateDependencies)
            {
                return newSlaveRef;
            }


            this.UpdateDependencies(false);
            return newSlaveRef;
        }

        public bool SelfTestScan()
        {
            if (this._master == null)
            {
                return false;
            }

            return this._master.RunSelfTest();
        }

        public bool BadConnectionsDetect()
        {
            if (this._master == null)
            {
                return false;
            }

            return this._master.EnableNetwork();
        }

        /**
         * @brief Scans the master topology and bus.
         */
        public bool Scan(bool scanBus, bool rasIsConfigured, bool ignoreRevision = false, ProjectTemplate projectTemplate = null, bool genEsiFromEeprom = false)
        {
            SetCaching(ECaching.ENoNotifications | ECaching.ENoProcessImageUpdate | ECaching.ENoEniEngineErrors);

            DiagDiagnostic.DisableNotifications = true;

            bool result = this.ScanInternal(scanBus, rasIsConfigured, ignoreRevision, projectTemplate, genEsiFromEeprom);

            DiagDiagnostic.DisableNotifications = false;

            SetCaching(ECaching.EOff);

            return result;
        }

        /// <summary>
        /// Runs the scan behind a four-step progress bar. When the bus is not scanned, masterInitOk
        /// is true without a master call. It then clears groups, traces, recorders, links and
        /// tasks, recreates task "0" and removes all slaves before reading the bus.
        /// </summary>
        private bool ScanInternal(bool scanBus, bool rasIsConfigured, bool ignoreRevision = false, ProjectTemplate projectTemplate = null, bool genEsiFromEeprom = false)
        {
            using (var pbar = EcEniEngine.EcProgressBar.Create(4))
            {
                this.ScanResultContainsInvalidSlaves = false;
                this.IsScanWithoutRevisionPossible = false;
                this.IsScanWithGenEsiFromEepromPossible = false;
                bool masterInitOk = !scanBus || this._master.ScanBus2();
                if (!pbar.Update())
                {
                    return false;
                }
                if (masterInitOk)
                {
                    this.GroupsData.ClearGroups();
                    this.TraceData.ClearVariables();
                    this.Daq.ClearRecorders();
                    this.SlaveToSlaveData.ClearLinks();
                    this.SettingsData.Settings.CyclicTasks.Clear();
                    this.SettingsData.Settings.CyclicTasks.Add(new EcDeviceCfgSettings.CyclicTask()
                    {
                        TaskId = "0",
                        Comment = Resources.DefaultTask,
                    });
                    this.SettingsData.Write(this.SettingsData.Settings, false);

                    this.ClearAllSlaves();

                    if (!this.IsMasterVersionSmaller(EcDefaultSettings.EcMasterMinVersionIdentForNewSlaves, true))
                    {
                        // Masters new enough for this step get a PreOp configuration for a bus
                        // scan without RAS; if that fails, configuring from the now-empty device
                        // is tried before giving up.
                        if (scanBus && !rasIsConfigured && !this.ConfigureMaster(true))
                        {
                            if (!this.ConfigureMaster(false))
                            {
                                return false;
                            }
                        }
                    }

                    // read data from bus
                    if (this.ReadBusConfig(scanBus, rasIsConfigured, ignoreRevision, genEsiFromEeprom))
                    {
                        if (!pbar.Update())
                        {
                            return false;
                        }

                        if (scanBus && !rasIsConfigured)
                        {
                            // Slaves with invalid ESI information end the scan early. The flags
                            // offer a rescan, and MDP, PDO, identification and LastScan handling
                            // are skipped.
                            var invalidSlaves = this.Slaves.Where(t => !t.EniSlave.IsEsiInfoValid).ToList();

                            if (invalidSlaves.Count > 0)
                            {
                                this.ScanResultContainsInvalidSlaves = true;
                                this.IsScanWithGenEsiFromEepromPossible = !genEsiFromEeprom;

                                foreach (var invalidSlave in invalidSlaves)
                                {
                                    if (this.EniFile.EsiManager.GetDevices(invalidSlave.VendorId, invalidSlave.ProductCode, null).Length > 0)
                                    {
                                        this.IsScanWithoutRevisionPossible = true;
                                        break;
                                    }
                                }

                                this.ReadMasterSlaveInfo();
                                return true;
                            }
                            else
                            {
                                // Without invalid slaves, the master is configured from the
                                // scanned slaves before further reads.
                                if (!this.ConfigureMaster(false))
                                {
                                    return false;
                                }
                            }
                        }

                        this.ReadMasterSlaveInfo();

                        var foundSlaves = this.Slaves.ToList();

                        // Slaves replaced from the project template are removed from foundSlaves,
                        // so the MDP and PDO steps below leave their template settings alone.
                        if (!this._master.GetIsBusMismatch() && projectTemplate != null)
                        {
                            foreach (var uniqueId in this.ProjectTemplateScan(projectTemplate, this.Slaves.Select(t => t.UniqueId).ToList()))
                            {
                                var s = foundSlaves.FirstOrDefault(t => t.UniqueId == uniqueId);
                                if (s != null)
                                {
                                    foundSlaves.Remove(s);
                                }
                            }
                        }

                        if (!this._master.GetIsBusMismatch() && !this.IsLineCrossed && !this.IsMailboxGatewayMaster())
                        {
                            this.InitSettingsOfNewEniSlaves(foundSlaves, scanBus);
                        }

                        if (!pbar.Update())
                        {
                            return false;
                        }

                        if (((scanBus || rasIsConfigured) && !this._master.GetIsBusMismatch()) && (!this.IsLineCrossed && !this.IsMailboxGatewayMaster()))
                        {
                            this.ScanForPdos(foundSlaves);
                        }
                        if (((scanBus || rasIsConfigured) && !this._master.GetIsBusMismatch()) && (!this.IsLineCrossed && !this.IsMailboxGatewayMaster()))
                        {
                            this.CheckLrwSettings(foundSlaves, false);
                        }

                        if (!pbar.Update())
                        {
                            return false;
                        }

                        // Identification values are read only when the master is not operational,
                        // and stored only when non-zero. Register 0x0134 needs a master of at
                        // least the HW07 version and uses a word read with the slave's
                        // back-to-init timeout plus 1000. Other registers are read as two bytes.
                        if (!this._master.IsInOperationalState())
                        {
                            foreach (var slave in this.Slaves)
                            {
                                UInt16 idVal = slave.IdentificationValueRegister;
                                if (idVal == 0x0134 && IsMasterVersionSmaller(Resources.EcMasterMinVersionHW07, true))
                                {
                                    continue;
                                }

                                if (idVal == 0x0134)
                                {
                                    UInt16 ccVal = 0;
                                    if (this._master.TryReadRegisterWord((ushort)slave.Address, idVal, out ccVal, slave.SettingsData.Settings.BackToInitTimeout + 1000))
                                    {
                                        slave.SettingsData.Settings.IdentificationValue = ccVal;
                                        if ((UInt16)slave.SettingsData.Settings.IdentificationValue != 0)
                                            slave.SettingsData.Write(slave.SettingsData.Settings, false);
                                    }
                                    else
                                    {
                                        LogManager.GlobalLogger.LogWarn("Could not read identification value 0x0134 from slave: " + slave.DisplayName + ". Please update the lias address manually!");
                                    }
                                }
                                else
                                {
                                    byte[] val;
                                    if (this._master.TryReadRegisters((ushort)slave.Address, idVal, 2, out val))
                                    {
                                        slave.SettingsData.Settings.IdentificationValue = (UInt16)Master.ReadTypedValue(val, 0, 0, 16, Resources.Dev_IdentificationValueDatatype, false);
                                        if ((UInt16)slave.SettingsData.Settings.IdentificationValue != 0)
                                            slave.SettingsData.Write(slave.SettingsData.Settings, false);
                                    }
                                }
                            }
                        }

                        // A successful scan ends with an update and a snapshot of the whole
                        // configuration in LastScan.
                        this.UpdateDependencies(false);

                        using (var memStream = new MemoryStream())
                        {
                            if (this.AppInstance.Configuration.Save(memStream, true))
                            {
                                this.LastScan = memStream.ToArray();
                            }
                        }

                        return true;
                    }
                    else
                    {
                        this.UpdateDependencies(false);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true whether or not the master reached Init.
        /// </summary>
        public bool ReadBusConfigOnly()
        {
            this.ReadMasterSlaveInfo();
            return true;
        }

        /// <summary>
        /// The master must reach at least Init; then every slave refreshes itself from the master's
        /// object dictionary.
        /// </summary>
        private void ReadMasterSlaveInfo()
        {
            if (this.VerifyMasterState(EcEtherCatState.EInit) == false)
            {
                return;
            }

            foreach (var slave in this.Slaves)
            {
                slave.UpdateFromMasterOd();
            }
        }

        /// <summary>
        /// Runs only when the emi enables MDP init settings and at least one found slave supports
        /// MDP. A master that cannot reach PreOp raises an MDP warning instead.
        /// </summary>
        private void InitSettingsOfNewEniSlaves(List<EcSlave> foundSlaves, bool scanBus)
        {
            if (this.Emi.MasterGrp[Resources.MDP_INIT_SETTINGS_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue) && CountSlavesWithMdpSupport(foundSlaves) > 0)
            {
                if (!this.VerifyMasterIsInPreop())
                {
                    this.AppInstance.RaiseCoreNotification(SeldaLorCode.EWrnMdpScanFailed, new object[0]);
                    return;
                }

                var mdpEntries = new Dictionary<EcSlave, Dictionary<uint, uint>>();
                if (this.ReadModulesFromMdpSlaves(foundSlaves, mdpEntries, scanBus))
                {
                    this.UpdateMdpModules(mdpEntries);
                }
            }
        }

        /// <summary>
        /// MDP slaves are excluded even when they support CoE PDO upload, because their PDOs come
        /// from module entries.
        /// </summary>
        private static bool HasPdoUploadSupport(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, Source.EcDevice_HasPdoUploadSupport))
            {
                return false;
            }

            if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
            {
                return false;
            }

            return slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoePdoUpload);
        }

        /// <summary>
        /// Runs only when the emi enables automatic PDO upload, at least one found slave qualifies,
        /// and the master reaches PreOp. Each result is reported as a debug notification. A cancel
        /// returns before the update and uniqueness checks.
        /// </summary>
        private void ScanForPdos(List<EcSlave> foundSlaves)
        {
            if (this.Emi.MasterGrp[Resources.AUTO_PDO_UPLOAD_IDX].GetAsBoolean(EcEmiProperty.EObject.EValue) == false)
            {
                return;
            }

            if (CountSlavesWithAutoPdoUploadSupport(foundSlaves) == 0)
            {
                return;
            }

            if (!this.VerifyMasterIsInPreop())
            {
                AppInstance.RaiseCoreNotification(SeldaLorCode.EWrnPdoUploadFailed, new object[0]);
                return;
            }

            using (var pbar = EcEniEngine.EcProgressBar.Create(foundSlaves.Count))
            {
                var accepted = new List<EcEniSlave>();
                foreach (var slave in foundSlaves)
                {
                    if (!pbar.Update())
                    {
                        return;
                    }
                    if (HasPdoUploadSupport(slave))
                    {
                        var bok = slave.Device.PdoScan(slave);
                        if (bok)
                        {
                            accepted.Add(slave.EniSlave);
                        }

                        if (EcProgressBar.WasCancelPressed())
                        {
                            return;
                        }

                        AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { string.Format(Resources.Dev_ScanForPdos_Success, slave.Device.GetSlaveId(slave), bok ? Resources.Remote_Success : Resources.Remote_Failed) });
                    }
                }

                // After at least one successful upload, PDO entries and variable names are made
                // unique among the accepted ENI slaves, and every found slave's dependencies are
                // refreshed.
                if (accepted.Count > 0)
                {
                    // Update ENI dependencies
                    this.UpdateDependencies(false);
                    this.EniDevice.VerifyUniquePdoEntries(accepted.ToArray(), false);
                    this.EniDevice.VerifyUniqueVariableNames(accepted.ToArray(), false);
                    foreach (var slave in foundSlaves)
                    {
                        slave.UpdateSlaveDependencies(false);
                    }
                }
            }
        }

        /// <summary>
        /// Without force, runs only when some found slave has a redundancy connection. It then
        /// enables LRD/LWR on every LRW-capable slave of the device, not only on the found ones.
        /// </summary>
        private void CheckLrwSettings(List<EcSlave> foundSlaves, bool force = false)
        {
            if (!force)
            {
                if (foundSlaves.All(t => t.RedConnection == null))
                {
                    return;
                }
            }

            bool updated = false;
            foreach (var slave in this.Slaves)
            {
                if (slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ELrwSupport) && !slave.SettingsData.Settings.UseLrdLwr)
                {
                    var cfg = slave.SettingsData;
                    cfg.Settings.UseLrdLwr = true;
                    slave.SettingsData.Write(cfg.Settings, true);
                    updated = true;
                }
            }

            if (updated)
            {
                this.UpdateDependencies(false);
                AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { Resources.MADE_CHANGES });
            }
        }

        /// <summary>
        /// Loads the template into a temporary application instance, disposed at the end. Each
        /// listed slave is replaced by the first template slave, searched device by device, with
        /// the same vendor and product, and the same revision unless IgnoreRevision is set.
        /// UniqueIds are kept, one forced update runs at the end, and the replaced ids are
        /// returned; a failed load returns an empty list.
        /// </summary>
        public List<uint> ProjectTemplateScan(ProjectTemplate projectTemplate, List<uint> slaves)
        {
            var updatedSlaves = new List<uint>();

            this.UpdateDependencies(false);
            using (var appInstance = new EcAppInstance(null, null))
            {
                if (appInstance.Configuration.Load(projectTemplate.Path, string.Empty))
                {
                    foreach (var uniqueId in slaves)
                    {
                        var slave1 = this.Slaves.FirstOrDefault(t => t.UniqueId == uniqueId);
                        if (slave1 != null)
                        {
                            var slaves2 = new List<EcSlave>();
                            foreach (var device in appInstance.Configuration.Devices)
                            {
                                foreach (var slave2 in device.Slaves)
                                {
                                    if (slave1.VendorId == slave2.VendorId && slave1.ProductCode == slave2.ProductCode)
                                    {
                                        if (projectTemplate.IgnoreRevision || slave2.RevisionNo == slave1.RevisionNo)
                                        {
                                            slaves2.Add(slave2);
                                        }
                                    }
                                }
                            }

                            if (slaves2.Count > 0)
                            {
                                this.ReplaceSlave(slave1, slaves2[0], slave1.UniqueId, true);
                                var templates = (slaves2.Count > 1 ? Resources.MULTIPLE_TEMPLATES : Resources.ONLY_ONE_TEMPLATE);
                                this.AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { string.Format(Resources.DevProjectTemplateScan, slave1.Device.GetSlaveId(slave1), templates) });

                                updatedSlaves.Add(slave1.UniqueId);
                            }
                        }
                    }

                    if (updatedSlaves.Count > 0)
                    {
                        this.UpdateDependencies(true);
                    }
                }
            }

            return updatedSlaves;
        }

        public bool VerifyMasterIsInPreop()
        {
            return this.VerifyMasterState(EcEtherCatState.EPreop);
        }

        /// <summary>
        /// States are compared with &lt;, so the enum order ranks them. A standalone simulator
        /// always passes. Capture-file mode checks once. Otherwise the state is polled up to 60
        /// times with 300 ms pauses, about 18 s in all, and startup checks run on success.
        /// </summary>
        public bool VerifyMasterState(EcEtherCatState state)
        {
            if (IsStandaloneSimulatorUnit)
            {
                return true;
            }

            if (this._master.GetCurrentState() < state && !this._master.RequestState(state))
            {
                AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { String.Format(Resources.McEcMasterStateIs, state, this._master.GetErrorMessage(), this._master.GetErrorCode()) });
                return false;
            }

            if (SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ECaptureFile)
            {
                return this._master.GetCurrentState() >= state;
            }

            for (int i = 0; i < 60; i++)
            {
                if (this._master.GetCurrentState() >= state)
                {
                    this._master.RunStartupChecks();
                    return true;
                }

                Thread.Sleep(300);
            }
            AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { String.Format(Resources.McGetStateNotFoundWithin, state) });

            return false;
        }

        /// <summary>
        /// For a PreOp ENI without crossed lines, the master's default configuration is applied.
        /// Otherwise the ENI is generated from the device, which includes crossed lines with
        /// genPreopEni set. Tolerant application is used only in remote mode with a master that is
        /// not older than the tolerant version.
        /// </summary>
        public bool ConfigureMaster(bool genPreopEni)
        {
            if (genPreopEni && !this.IsLineCrossed)
            {
                return this._master.ApplyDefaultConfiguration();
            }

            bool tolerant = this.SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ERemote;
            if (this.IsMasterVersionSmaller(EcDefaultSettings.EcSupportsTolerantValue, true))
            {
                tolerant = false;
            }

            if (!genPreopEni & tolerant)
            {
                AppInstance.RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { Resources.Info_AdjustEni });
            }

            using (var ms = new MemoryStream())
            {
                if (!this.GenerateEni(ms))
                {
                    return false;
                }

                ms.Position = 0;

                return this._master.ApplyConfiguration(ms, tolerant);
            }
        }

        /// <summary>
        /// Reports the master's slave count, and 0 without a master unit.
        /// </summary>
        public int GetConfigCheckSum()
        {
            if (this._master == null)
            {
                return 0;
            }

            return this._master.GetSlaveCount();
        }

        #endregion

        #region Topology

        /** @brief Creates a new slave but do not append it. */
        public EcSlave CreateSlave(uint vendorId, uint productCode, uint revisionNo)
        {
            return EcSlave.CreateSlave(this, vendorId, productCode, revisionNo);
        }

        /** @brief Appends a newly created slave to port B of the device. 
          * @param[in] newSlave The new slave to append.
          * @param[in] skipUpdateDependencies If skipUpdateDependencies is not true, then also a UpdateDependencies is executed.
          * @return Returns true if no error has occurred, otherwise false is returned.
          */
        public bool AppendSlave(EcSlave newSlave, bool skipUpdateDependencies = false)
        {
            return EcSlave.AppendSlavesToDevice(this, this, new List<EcSlave>() { newSlave }, EcSlave.SlavePort.PortName.EPortB, null, skipUpdateDependencies);
        }

        /// <summary>
        /// Builds a subtree from the slaves when none is given. A failed build sets EBuildSubTree
        /// and returns an empty list, and an empty result sets ENoCompatiblePortFound.
        /// </summary>
        public List<EcTree.PortConnection> GetPossiblePortConnections(EcTreeDevice parentSlave, List<EcSlave> slaves, EcTree subTree = null, bool free = true)
        {
            this.Tree.ClearLastErrCode();

            if (subTree == null)
            {
                subTree = this.Tree.BuildSubTree(slaves, false);
                if (subTree == null)
                {
                    this.Tree.SetLastErrCode(ETreeOpErrCode.EBuildSubTree);
                    return new List<EcTree.PortConnection>();
                }
            }

            var l = this.Tree.GetPossiblePortConnections(parentSlave, slaves, subTree, free);
            if (l.Count == 0)
            {
                this.Tree.SetLastErrCode(ETreeOpErrCode.ENoCompatiblePortFound);
                return l;
            }

            var parent = parentSlave as EcSlave;
            if (parent != null)
            {
                // Don't allow duplicated sub devices
                if (parent.IsMainSubDevice || parent.IsSubDevice)
                {
                    var l2 = new List<EcTree.PortConnection>();
                    foreach (var p in l)
                    {
                        var eniSlave = parent.Device.ProcessImage.GetSlave(parent);
                        if (eniSlave == null || !eniSlave.Ports.Any(x => (int)x.Name == (int)p.InputPort.PortName && x.ConnectedSlave != null && x.ConnectedSlave.IsSubDevice))
                        {
                            l2.Add(p);
                        }
                    }
                    return l2;
                }
            }
            return l;
        }

        /// <summary>
        /// A source that is not a slave has no compatible port and gives EPortUndef; the next
        /// method gives an empty list in the same case.
        /// </summary>
        public EcSlave.SlavePort.PortName FindCompatiblePort(EcTreeDevice src, EcTreeDevice dst, bool free)
        {
            return src is EcSlave ? this.Tree.FindCompatiblePort(src, dst, free) : EcSlave.SlavePort.PortName.EPortUndef;
        }

        public IEnumerable<EcSlave.SlavePort.PortName> GetCompatiblePorts(EcTreeDevice src, EcTreeDevice dst, bool free)
        {
            return src is EcSlave ? this.Tree.GetCompatiblePorts(src, dst, free) : new List<EcSlave.SlavePort.PortName>();
        }

        /// <summary>
        /// A root slave checks for any master entry; other slaves need an entry with them as
        /// destination on the given port. Without one the result is null; otherwise the query goes
        /// to the tree of the parent's own device.
        /// </summary>
        public EcTreeDevice GetConnectedSlave(EcSlave parentSlave, EcSlave.SlavePort.PortName parentPort)
        {
            var entries = this.Tree.Entries.Where(t => parentSlave.IsRootSlave ? t.Type == EcTree.EntryType.EMaster : t.Dst == parentSlave && t.TypeDataAsUint == EcTree.PortNameToPort(parentPort)).ToList();
            if (entries.Count == 0)
            {
                return null;
            }
            return parentSlave.Device.Tree.GetConnectedSlave(parentSlave, parentPort);
        }

        /** @brief Adds the slaves and their sub slaves to the device. 
         * @param[in] slaves The slaves that should be added.
         */
        public List<EcSlave> AddSlaves(List<EcSlave> slaves)
        {
            var addedSlaves = new List<EcSlave>();
            foreach (var slave in slaves)
            {
                this.AddSlave(slave);
                addedSlaves.Add(slave);

                List<EcEniSlave> subSlaves;
                List<int> masterIds, ports;
                if (this.EniDevice.GetSubSlaves(slave.EniSlave, true, out subSlaves, out masterIds, out ports))
                {
                    foreach (var newSlave in subSlaves)
                    {
                        EcSlave slaveNew = EcSlave.CreateSlave(this, newSlave.VendorId, newSlave.ProductCode, newSlave.RevisionNo);
                        this.AddSlave(slaveNew);
                        addedSlaves.Add(slaveNew);
                        this.ProcessImage.MarkSlaveDirty(slaveNew);
                    }
                }
                this.ProcessImage.MarkSlaveDirty(slave);
            }

            return addedSlaves;
        }

        /** @brief Appends the slave to the first compatible port found in the device. 
         * @param[in] newSlave The slave that should be added.
         */
        public bool AddSlaveToFirstCompatiblePort(EcSlave newSlave)
        {
            var enislaves = this.ProcessImage.ConvertSlaves(this.Slaves).ToList();
            enislaves.Insert(0, this.ProcessImage.GetDevice().RootSlave);

            EcEniSlave parentSlaveEni;
            EcEniSlave.SlavePort.PortName port;

            if (EcEniDevice.FindCompatibleParentSlave(enislaves, newSlave.EniSlave, false, out parentSlaveEni, out port)) // Find a free slave port
            {
                var parentSlave = this.ProcessImage.GetSlave(parentSlaveEni);
                if (parentSlave != null)
                {
                    if (parentSlave.CanAppendSlave(newSlave, (EcSlave.SlavePort.PortName)port))
                    {
                        parentSlave.AppendSlave(newSlave, (EcSlave.SlavePort.PortName)port, false);
                        this.UpdateDependencies(false);
                        return true;
                    }
                }
            }

            if (EcEniDevice.FindCompatibleParentSlave(enislaves, newSlave.EniSlave, true, out parentSlaveEni, out port))
            {
                var parentSlave = this.ProcessImage.GetSlave(parentSlaveEni);

                if (parentSlave != null)
                {
                    if (parentSlave.CanAppendSlave(newSlave, (EcSlave.SlavePort.PortName)port))
                    {
                        parentSlave.AppendSlave(newSlave, (EcSlave.SlavePort.PortName)port, false);
                        this.UpdateDependencies(false);
                        return true;
                    }
                }
            }

            return false;
        }

        /** @brief Checks if slave(s) list could be removed.
         * @param[in] slaves The slaves that should be removed.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool CanRemoveSlaves(List<EcSlave> slaves)
        {
            // Check if group is completely affected or full contained in slaves
            foreach (var group in this.GroupsData.Groups)
            {
                var removeCount = slaves.Count(x => group.Members.Any(y => y == x.UniqueId));
                if (removeCount != 0)
                {
                    if (removeCount > 0 && this.GroupsData.IsFloatingHcGroup(group))
                    {
                        return false;
                    }

                    if (removeCount != group.Members.Count)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /** @brief Removes a slave from the device. 
         * @param[in] slave The slave that should be removed.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool RemoveSlave(EcSlave slave, bool skipUpdateDependencies = false)
        {
            return this.RemoveSlaves(new List<EcSlave>() { slave }, EcSlave.SlavePort.PortName.EPortUndef, skipUpdateDependencies);
        }

        /** @brief Removes slaves from the device. 
         * @param[in] slaves The slaves that should be removed.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool RemoveSlaves(List<EcSlave> slaves, EcSlave.SlavePort.PortName parentPort = EcSlave.SlavePort.PortName.EPortUndef, bool skipUpdateDependencies = false)
        {
            var oldTree = this.Tree.Clone() as EcTree;
            if (oldTree == null)
            {
                return false;
            }

            // Check if something should be deleted
            this.Tree.ClearLastErrCode();
            if (slaves.Any(x => x.LinkedCopyLinkSlave))
            {
                this.Tree.SetLastErrCode(ETreeOpErrCode.ESlaveHasCopyLinks);
                return false;
            }

            // When a removed slave is the manual DC reference clock, the selection is reset and
            // the DC tab is notified.
            if (slaves.Any(t => this.IsDcReferenceClockSelected(t)))
            {
                this.SettingsData.Settings.ManualRefClock = null;
                this.SettingsData.Write(this.SettingsData.Settings, false);
                this.Notifier.Add(NotificationCode.EOnDcTabChanged, null);
            }

            // Check group consistency
            var groups = new List<EcDeviceCfgGroups.Group>();
            foreach (var slave in slaves)
            {
                var group = this.GroupsData.GetGroupByMemberSlave(slave);
                if (group != null && !groups.Any(t => t == group))
                {
                    foreach (var uid in group.Members)
                    {
                        if (slaves.All(t => t.UniqueId != uid))
                        {
                            this.Tree.SetLastErrCode(ETreeOpErrCode.EMissingGroupMembers);
                            return false;
                        }
                    }
                    groups.Add(group);
                }
            }

            var oldParents = new Dictionary<EcSlave, EcSlave>();
            foreach (var slave in slaves)
            {
                oldParents.Add(slave, slave.GetParentSlave());
            }

            // Returns the part cut out of the tree. On failure, the clone is restored with the
            // error code.
            var saveTree = this.Tree.DisconnectSlaves(slaves, true, parentPort, EcTree.EntryType.EUnknown);
            if (saveTree == null)
            {
                oldTree.SetLastErrCode(this.Tree.LastOpErrCode);
                this.Tree = oldTree;
                return false;
            }

            foreach (var fromTree in saveTree.Entries) // Remove tree entries and notify
            {
                this.Tree.Remove(fromTree);
            }

            foreach (var group in groups)
            {
                this.GroupsData.Remove(group, false, true);
            }

            // Finally remove slave and notify
            foreach (var slave in slaves)
            {
                // cleanup cyclic tasks
                foreach (var syncUnit in this.CyclicTasksData.SyncUnitPairs.Where(t => t.SlaveAddress == slave.Address).ToList())
                {
                    this.CyclicTasksData.SyncUnitPairs.Remove(syncUnit);
                }

                this.Children.Remove(slave);
                this.Notifier.Add(NotificationCode.EOnRemoveSlave, new List<EcSlave>() { slave, oldParents[slave] });
            }

            if (!skipUpdateDependencies)
            {
                this.UpdateDependencies(false);
            }

            // The command is recorded lazily; the removed addresses are turned into a list only
            // when the test script manager evaluates the delegate.
            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.ERemove,
                                        () => new object[]
                                                  {
                                                      EcTestScriptManager.ConvertList(
                                                          slaves.Select(t => t.Address))
                                                  });

            return true;
        }
        #endregion

        #region Device Management

        /// <summary>
        /// Clones the new emi, takes name and flag from it, and checks the current settings against
        /// its allowed values before a forced update. The result is always true.
        /// </summary>
        public bool ChangeMasterUnit(EcEmi emi)
        {
            this.Emi = emi.Clone();
            this.Emi.Hash = EcEmi.BuildHash(emi);
            this.InitFromEmi();
            this.InitSettingsFromEmi();

            this.Notifier.Add(NotificationCode.EOnUpdateTree, null);
            this.UpdateDependencies(true);
            return true;
        }

        /// <summary>
        /// masterInfo stays null without a master unit.
        /// </summary>
        public bool ReadMasterInfo(out MasterInfo masterInfo)
        {
            masterInfo = null;
            return this._master != null && this._master.GetMasterInfo(out masterInfo);
        }

        public bool ResetBusLoad()
        {
            return this._master != null && this._master.EnableSyncMode();
        }

        public bool GetMemoryUsage(out uint currentMemoryUsage, out uint maxMemoryUsage)
        {
            currentMemoryUsage = 0;
            maxMemoryUsage = 0;
            return this._master != null && this._master.ReadBusCounters(out currentMemoryUsage, out maxMemoryUsage);
        }

        /// <summary>
        /// These predicates return false without a master unit and otherwise pass on the result of
        /// the master call.
        /// </summary>
        public bool IsLocalMaster()
        {
            return this._master != null && this._master.IsBusScanNeeded();
        }

        public bool IsRemoteMaster()
        {
            return this._master != null && this._master.IsInInitState();
        }

        public bool IsMailboxGatewayMaster()
        {
            return this._master != null && this._master.IsInOperationalState();
        }

        public bool IsMonitorRas()
        {
            return this._master != null && this._master.IsBackupLocked();
        }

        public bool IsSimulatorRas()
        {
            return this._master != null && this._master.IsBackupUnlocked();
        }

        public bool IsCaptureFileMaster()
        {
            return this._master != null && this._master.IsUnavailable();
        }


        /** @brief Get the state of master. See @ref EcEtherCatState. */
        public EcEtherCatState GetMasterState()
        {
            if (this._master == null)
            {
                return EcEtherCatState.EUnknown;
            }
            return this._master.GetRequestedState();
        }

        /** @brief Get the state of master. See @ref EcEtherCatState. */
        public EcEtherCatState GetMasterStateNoCache()
        {
            if (this._master == null)
            {
                return EcEtherCatState.EUnknown;
            }
            return this._master.GetCurrentState();
        }

        /// <summary>
        /// False without a master unit, and also when the master info cannot be read.
        /// </summary>
        public bool AreAllSlavesInMasterState()
        {
            if (this._master == null)
            {
                return false;
            }

            MasterInfo info;
            if (!this._master.GetMasterInfo(out info))
            {
                return false;
            }

            return info.SlavesInMasterState;
        }

        /// <summary>
        /// defaultValue applies only without a master unit. The callers here pass true, so
        /// version-gated steps are skipped when no master unit exists.
        /// </summary>
        public bool IsMasterVersionSmaller(string version, bool defaultValue)
        {
            if (this._master == null)
            {
                return defaultValue;
            }
            return this._master.MatchMasterName(version, defaultValue);
        }

        public bool ClearAllSlaveErrorCounters()
        {
            return this._master != null && this._master.ClearAllSlaveRegisters();
        }

        /** @brief Clears counter of all slaves on the bus system.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool ClearBusDiagnosisCounters()
        {
            return this._master != null && this._master.SendBroadcastWrite();
        }

        /** @brief Activates or de-activates performance tracking.
         * @param[in] enable The new state.
         */
        public void PerformanceMonitoring(bool enable)
        {
            if (this._master != null)
            {
                this._master.SetMeasuring(enable);
            }
        }

        /** @brief Saves a snapshot of the device
         * @param[in] filename The filename where the data should be saved.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool SaveSnapshot(string filename, EcCaptureFile.CollectSettings settings, bool appendIfExists = false)
        {
            Stream ostream = null;

            try
            {
                using (var tmpStream = new MemoryStream())
                {
                    if (!this.SaveSnapshot(tmpStream, settings))
                    {
                        return false;
                    }

                    if (appendIfExists && File.Exists(filename))
                    {
                        var capture = new EcCaptureFile(this.AppInstance, null);
                        if (capture.Load(filename, 0))
                        {
                            tmpStream.Position = 0;
                            if (!capture.Append(tmpStream))
                            {
                                return false;
                            }

                            tmpStream.Position = 0;
                            if (!capture.Save(tmpStream))
                            {
                                return false;
                            }
                        }
                    }

                    tmpStream.Position = 0;

                    ostream = File.Open(filename, FileMode.Create, FileAccess.Write);
                    EcXmlUtility.CopyStream(tmpStream, ostream);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.GlobalLogger.LogException(Resources.SaveSnapshotFailed + filename + ".", ex);
                return false;
            }
            finally
            {
                if (ostream != null)
                {
                    ostream.Close();
                }
            }
        }

        /** @brief Saves pcap files of the device
         * @param[in] filename The filename where the pcap files have to be saved.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool SavePcap(string filename, bool createNewFiles, bool usePackets, uint number, uint numOfFiles)
        {
            return this._master != null && this._master.StartPacketCapture(filename, createNewFiles, usePackets, number, numOfFiles);
        }

        /** @brief Saves the backtrace into a file. */
        public bool SaveBacktrace(string filename)
        {
            return this._master != null && this._master.StopPacketCapture(filename);
        }

        /** @brief Stops pcap. */
        public bool StopPcap()
        {
            return this._master != null && this._master.StartMaster();
        }

        /** @brief Runs pcap cycles. */
        public void RunPcapCycles(uint pcapCounter)
        {
            if (this._master != null)
            {
                this._master.SetJobCycles(pcapCounter);
            }
        }

        /**
        * @brief Changes the speed factor of a capture file.
        * @param[in] speedFactor The new speed factor.
        */
        public void ChangeSpeedFactor(double speedFactor)
        {
            if (this._master != null)
            {
                this._master.SetCycleFactor(speedFactor);
            }
        }

        /** @brief Toggle Job Task between automatic/fix execution. */
        public void ToggleJobTask(bool manual, double speedFactor)
        {
            if (this._master != null)
            {
                this._master.SetJobStopped(manual, speedFactor);
            }
        }

        /** @brief Enables/Disables trigger on variables. */
        public void ToggleActivateTrigger(bool active)
        {
            if (this._master != null)
            {
                this._master.SetTriggerActive(active);
            }
        }
        
        /** @brief Verifies if the job task is stopped */
        public bool IsJobTaskStopped()
        {
            return this._master != null && this._master.IsJobFinished();
        }

        /** @brief Clears trigger text. */
        public void ClearTriggerText()
        {
            if (this._master != null)
            {
                this._master.ClearError();
            }
        }

        /** @brief Verifies if the process data buffer should be used. */
        public bool UseProcessDataBuffer()
        {
            return this._master != null && this._master.UsesProcessDataBuffer();
        }

        /** @brief Gets the process data size [byte]. 
         * @param[in] isInput Specifies whether the size of the input or output process data is to be determined.
         * @return Returns the size of the process data.
         */
        public uint GetProcessDataSize(bool isInput)
        {
            if (this._master == null) return 0;
            return this._master.GetWorkingCounter(!isInput);
        }

        /** @brief Gets the process data. 
         * @param[in] isInput Specifies whether the input or output process data is to be read.
         * @param[in] offset Absolute address offset in bytes in process data.
         * @param[in] data The data read. 
         * @param[in] size Size of process data in bytes.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool GetProcessData(bool isInput, uint offset, out byte[] data, uint size)
        {
            data = null;
            if (this._master == null) return false;
            return this._master.ReadMemory(!isInput, offset, out data, size);
        }

        /** @brief Gets the process data bits. 
         * @param[in] isInput Specifies whether the input or output process data is to be read.
         * @param[in] bitOffset Bit offset in the process data.
         * @param[in] data The data read. 
         * @param[in] bitSize The bit size.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool GetProcessDataBits(bool isInput, uint bitOffset, out byte[] data, uint bitSize)
        {
            data = null;
            if (this._master == null) return false;
            
            if(UseProcessDataBuffer() == true)
            {
                return this._master.ReadCachedData(!isInput, bitOffset, out data, bitSize);
            }
            
            return this._master.ReadRegisters(!isInput, bitOffset, out data, bitSize);
        }

        /** @brief Change the process data bits. 
         * @param[in] isInput Specifies whether the input or output process data is to be written.
         * @param[in] bitOffset Bit offset in the process data.
         * @param[in] bitSize The bit size.
         * @param[in] data The data to write. 
         * @return Returns true if successful otherwise false is returned.
         */
        public bool SetProcessDataBits(bool isInput, uint bitOffset, byte[] data, uint bitSize)
        {
            if (this._master == null) return false;
            return this._master.WriteProcessData(!isInput, bitOffset, data, bitSize);
        }

        public int GetPercentPcap()
        {
            if (this._master == null) return 0;
            return this._master.GetCaptureProgress();
        }
        public uint GetCyclesProcessed()
        {
            if (this._master == null) return 0;
            return this._master.GetCyclesProcessed();
        }

        public ulong GetFrameNumber()
        {
            if (this._master == null) return 0;
            return this._master.GetFrameNumber();
        }


        #endregion

        #region Priviledged access methods
        /// <summary>
        /// Writes the capture data through EcCaptureFile.WriteToStream without touching files.
        /// </summary>
        public bool SaveSnapshot(Stream outStream, EcCaptureFile.CollectSettings settings)
        {
            return EcCaptureFile.WriteToStream(this, settings, outStream);
        }

        /** @brief Initializes the cache. */
        public void InitCache()
        {
            if (this._master == null)
            {
                return;
            }

            this._master.ScanBus();
        }

        /** @brief Updates slave error data and slave error state. */
        public void UpdateSlaveErrDataAndState()
        {
            if (this._master == null)
            {
                return;
            }

            this._master.RunSlowerCycleTask();
        }

        /** @brief Configures master for generate preop eni. */
        public bool ConfigureMasterForGenPreopEni()
        {
            return this._master != null && this._master.ApplyDefaultConfiguration();
        }

        /** @brief Configures the master. */
        public bool ConfigureMaster(Stream eniStream, bool diagOnly)
        {
            return this._master != null && this._master.ApplyConfiguration(eniStream, diagOnly);
        }

        /** @brief Sets the state of the master. */
        public bool SetMasterState(EcEtherCatState state)
        {
            return this._master != null && this._master.RequestState(state);
        }

        /** @brief Reads the slave count. */
        public bool ReadSlaveCount(out int busSlaveCnt, out int cfgSlaveCnt)
        {
            busSlaveCnt = 0;
            cfgSlaveCnt = 0;
            return this._master != null && this._master.TryGetGeneralInfo(out busSlaveCnt, out cfgSlaveCnt);
        }

        #endregion

        #region EcDevice Enable / Disable feature

        /** @brief Checks if slaves could be enabled.
         * @param[in] slaves The slaves that should be enabled.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool CanEnableSlaves(List<EcSlave> slaves)
        {
            if (!slaves.All(this.IsDisabled))
            {
                return false;
            }

            // Check if group is completely affected or full contained in slaves
            foreach (var group in this.GroupsData.Groups)
            {
                var removeCount = slaves.Count(x => group.Members.Any(y => y == x.UniqueId));
                if (removeCount != 0)
                {
                    if (removeCount > 0 && this.GroupsData.IsFloatingHcGroup(group))
                    {
                        return false;
                    }

                    if (removeCount != group.Members.Count)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /** @brief Enables slave(s) within the device. 
          * @param[in] slaves The slaves that should be enabled.
          * @param[in] parentSlave The parent slave.
          * @param[in] parentPort The port of the parent slave.
          * @param[in] parentSlave2 The second parent slave.
          * @param[in] parentPort2 The port of the second parent slave.
          * @return Returns true if successful otherwise false is returned.
          */
        public bool EnableSlaves(List<EcSlave> slaves, EcTreeDevice parentSlave, EcSlave.SlavePort.PortName parentPort, EcTreeDevice parentSlave2, EcSlave.SlavePort.PortName parentPort2)
        {
            if (!this.CanEnableSlaves(slaves))
            {
                return false;
            }

            var slave = slaves[0];
            if (this.Tree.Entries.FirstOrDefault(t => t.Src == slave) == null)
            {
                return false;
            }

            var oldTree = this.Tree.Clone() as EcTree;
            if (oldTree == null)
            {
                return false;
            }

            var saveTree = this.Tree.DisconnectSlaves(slaves, false, EcSlave.SlavePort.PortName.EPortUndef, EcTree.EntryType.EDisabled);
            if (saveTree == null)
            {
                oldTree.SetLastErrCode(this.Tree.LastOpErrCode);
                this.Tree = oldTree;
                return false;
            }
            if (parentSlave != null && !this.Tree.ConnectSubTree(parentSlave, saveTree, parentPort, parentSlave2, parentPort2))
            {
                oldTree.SetLastErrCode(this.Tree.LastOpErrCode);
                this.Tree = oldTree;
                return false;
            }

            foreach (var s in slaves)
            {
                Notifier.Add(NotificationCode.EOnEnableSlave, s);
            }

            this.UpdateDependencies(false);

            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.EEnable,
                                        () => new object[]
                                                  {
                                                      EcTestScriptManager.ConvertList(
                                                          slaves.Select(t => t.Address)),
                                                      parentSlave == null ? EcTestScriptManager.NotSpecifiedToken : (parentSlave is EcSlave ? ((EcSlave)parentSlave).Address.ToString() : EcEniEngineDefaults.DefaultMasterNameCapital), EcSlave.SlavePort.GetPortShortName(parentPort),
                                                      parentSlave2 is EcSlave ? ((EcSlave)parentSlave2).Address.ToString() : EcTestScriptManager.NotSpecifiedToken, EcSlave.SlavePort.GetPortShortName(parentPort2)
                                                  });

            return true;
        }

        /** @brief Checks if slaves could be disabled.
         * @param[in] slaves The slaves that should be disabled.
         * @return Returns true if successful otherwise false is returned.
         */
        public bool CanDisableSlaves(List<EcSlave> slaves)
        {
            if (slaves.Any(t => t.IsDisabled))
            {
                return false;
            }

            if(slaves.Any(t => t.LinkedCopyLinkSlave))
            {
                return false;
            }

            // Check if group is completely affected or full contained in slaves

            foreach (var group in this.GroupsData.Groups)
            {
                var removeCount = slaves.Count(x => group.Members.Any(y => y == x.UniqueId));
                if (removeCount != 0)
                {
                    if (removeCount > 0 && this.GroupsData.IsFloatingHcGroup(group))
                    {
                        return false;
                    }
                    
                    if (removeCount != group.Members.Count)
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }

        /** @brief Disables slave(s) within the device. 
          * @param[in] slaves The slave that should be disabled. 
          * @param[in] skipUpdateDependencies If skipUpdateDependencies is not true, then also a UpdateDependencies is executed.
          * @return Returns true if successful otherwise false is returned.
          */
        public bool DisableSlaves(List<EcSlave> slaves, bool skipUpdateDependencies = false)
        {
            if (!this.CanDisableSlaves(slaves))
            {
                return false;
            }

            var oldTree = this.Tree.Clone() as EcTree;
            if (oldTree == null)
            {
                return false;
            }

            if (slaves.Any(t => this.IsDcReferenceClockDisabled(t)))
            {
                this.SettingsData.Settings.ManualRefClock = null;
                this.SettingsData.Write(this.SettingsData.Settings, false);
                this.Notifier.Add(NotificationCode.EOnDcTabChanged, null);
            }
            
            var saveTree = this.Tree.DisconnectSlaves(slaves, false, EcSlave.SlavePort.PortName.EPortUndef, EcTree.EntryType.EUnknown);
            if (saveTree == null)
            {
                oldTree.SetLastErrCode(this.Tree.LastOpErrCode);
                this.Tree = oldTree;
                return false;
            }
            var orderedlist = saveTree.SortedEntries;
            if (orderedlist.Count == 0)
            {
                oldTree.SetLastErrCode(this.Tree.LastOpErrCode);
                this.Tree = oldTree;
                return false;
            }
            var entry = this.Tree.GetEntry(orderedlist[0]);
            var custom = entry.TypeDataAsUintArray;
            entry.TypeDataAsUintArray = new uint[] { this.Tree.GenNextGroupId(EcTree.EntryType.EDisabled), custom[1], custom[2] };
            entry.Type = EcTree.EntryType.EDisabled;
            entry.Dst = this;

            foreach (var slave in slaves)
            {
                Notifier.Add(NotificationCode.EOnDisableSlave, slave);
            }

            if (!skipUpdateDependencies)
            {
                this.UpdateDependencies(false);
            }

            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.EDisable, () => new object[] { EcTestScriptManager.ConvertList(slaves.Select(t => t.Address)) });

            return true;
        }

        #endregion
        
        /**
         * @brief Invoker to enable/disable data caching/checking/handling and notifications.
         *
         * Each call with flags pushes a caching level, a call with EcDevice::ECaching.EOff
         * removes the last level again.
         */
        public void SetCaching(EcDevice.ECaching caching)
        {
            if (caching == EcDevice.ECaching.EOff)
            {
                this.cachings.Pop();
                caching = this.GetCaching();
            }
            else
            {
                caching |= this.GetCaching();
                this.cachings.Push(caching);
            }

            var bProcImgUpdate = (caching & ECaching.ENoProcessImageUpdate) != 0;
            var bNotifications = (caching & ECaching.ENoNotifications) != 0;
            var bEngErrors = (caching & ECaching.ENoEniEngineErrors) != 0;

            this.ProcessImage.SetAutoRebuildEnabled(!bProcImgUpdate);
            this.Notifier.DisableNotifications(bNotifications);
            this.EniFile.HideErrors = bEngErrors;
        }

        /// <summary>
        /// EOff when the stack is empty, otherwise the combined flags on top.
        /// </summary>
        public EcDevice.ECaching GetCaching()
        {
            if (this.cachings.Count == 0)
            {
                return EcDevice.ECaching.EOff;
            }

            return this.cachings.Peek();
        }

        #region Thread access handling
        /// <summary>
        /// True while no thread holds the key, or when the caller's thread holds it. Lock and
        /// unlock are not counted: a later lock overwrites the holder, and any thread's unlock
        /// clears it.
        /// </summary>
        public static bool CheckThreadAccess()
        {
            if (threadAccessKey.HasValue)
            {
                return (threadAccessKey.Value == Thread.CurrentThread.ManagedThreadId);
            }
            // no thread specific thread action running
            // all enabled.
            return true;
        }

        public static void LockThreadAccess()
        {
            threadAccessKey = Thread.CurrentThread.ManagedThreadId;
        }

        public static void UnlockThreadAccess()
        {
            threadAccessKey = null;
        }
        #endregion

        #region private methods of Master class
        /// <summary>
        /// An empty emi entry means no feature is set. Otherwise the feature bits are tested
        /// against the value; with value 5, feature 4 is set and feature 2 is not.
        /// </summary>
        public bool IsProcessImageLayoutFeatureSet(EcEniEngine.EcEniDevice.SettingsProcessImageLayout feature)
        {
            if (String.IsNullOrEmpty(this.Emi.MasterGrp[Resources.MASTER_FEATURE_PROCESS_IMAGE_LAYOUT_IDX].Value))
            {
                return false;
            }
            return (this.Emi.MasterGrp[Resources.MASTER_FEATURE_PROCESS_IMAGE_LAYOUT_IDX].GetAsUint32(EcEmiProperty.EObject.EValue) & (uint)feature) != 0;
        }

        public bool IsCyclicFrameLayoutFeatureSet(EcEniEngine.EcEniDevice.SettingsCyclicFrameLayoutMode feature)
        {
            if (String.IsNullOrEmpty(this.Emi.MasterGrp[Resources.MASTER_FEATURE_CYCLIC_FRAME_LAYOUT_IDX].Value))
            {
                return false;
            }
            return (this.Emi.MasterGrp[Resources.MASTER_FEATURE_CYCLIC_FRAME_LAYOUT_IDX].GetAsUint32(EcEmiProperty.EObject.EValue) & (uint)feature) != 0;
        }

        /// <summary>
        /// Prefers an ESI file located by the application's ESI finder, and falls back to the ENI
        /// file's own lookup when there is no finder, no file or no result.
        /// </summary>
        public EcEniSlave CreateEsiSlave(uint vendorId, uint productCode, uint revisionNo)
        {
            EcEniSlave enislave = null;
            if (this.AppInstance.EsiFinder != null)
            {
                var esiFilename = this.AppInstance.EsiFinder.GetEsiFileName(this, vendorId, productCode, revisionNo);
                if (esiFilename != null)
                {
                    enislave = this.EniFile.CreateEsiSlaveFromEsiFile(esiFilename, vendorId, productCode, revisionNo);
                }
            }

            if (enislave == null)
            {
                enislave = this.EniFile.CreateEsiSlave(vendorId, productCode, revisionNo, null, false);
            }

            return enislave;
        }

        /// <summary>
        /// The base sleep depends on remote or local mode and is multiplied by a count per cyclic
        /// notification code. With a base of 10 ms and a count of 5, the result is 50 ms. Other
        /// codes get the base alone.
        /// </summary>
        public int GetSleepTimeInMs(NotificationCode code)
        {
            int ret = this.SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ERemote ? EcDefaultSettings.MasterUnitRemoteWorkerSleepTimeMs : EcDefaultSettings.MasterUnitLocalWorkerSleepTimeMs;
            if (code == NotificationCode.ECyclic)
            {
                return EcDefaultSettings.MasterUnitTimerNormalCount * ret;
            }
            else if (code == NotificationCode.ECyclicSlower)
            {
                return EcDefaultSettings.MasterUnitTimerSlowerCount * ret;
            }
            else if (code == NotificationCode.ECyclicSlowest)
            {
                return EcDefaultSettings.MasterUnitTimerSlowestCount * ret;
            }

            return ret;
        }

        /// <summary>
        /// Returns the first device in the configuration whose LinkedSimulatorUnit equals this
        /// device's UniqueDeviceId, or null when none does.
        /// </summary>
        public EcDevice GetParentDevice()
        {
            return this.Configuration.Devices.FirstOrDefault(this.IsLinkedToThisDevice);
        }

        /// <summary>
        /// Outputs stay null and 0 without a master unit.
        /// </summary>
        public bool NotifyApp(uint code, byte[] inData, ushort inDataLen, out byte[] outData, ushort outDataLen, out uint outDataLenWritten)
        {
            outData = null;
            outDataLenWritten = 0;
            return this._master != null && this._master.SendRawCommand(code, inData, inDataLen, out outData, outDataLen, out outDataLenWritten);
        }
        #endregion

        #region external script methods

        /// <summary>
        /// Runs cscript.exe with the quoted script path and the cycle time as arguments, from the
        /// script's own folder. For run.vbs and 1000 µs, the arguments are "run.vbs" 1000, with the
        /// path in quotes. The call blocks the calling thread until the script exits.
        /// </summary>
        public bool ExecuteScript(string path)
        {
            if (!File.Exists(path))
            {
                LogManager.GlobalLogger.LogError("File does not exist!");
                return false;
            }

            var arg1 = "\"" + path + "\" " + this.SettingsData.Settings.CycleTimeUs;

            var startInfo = new ProcessStartInfo("cscript.exe", arg1)
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(path)
            };

            try
            {
                var exeProcess = Process.Start(startInfo);
                exeProcess.WaitForExit();
                exeProcess.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogManager.GlobalLogger.LogError("Error running script: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens the script in notepad.exe and blocks until the editor closes.
        /// </summary>
        public bool EditScript(string path)
        {
            if (!File.Exists(path))
            {
                LogManager.GlobalLogger.LogError("File does not exist!");
                return false;
            }

            var startInfo = new ProcessStartInfo("notepad.exe", path)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
            };

            try
            {
                var exeProcess = Process.Start(startInfo);
                exeProcess.WaitForExit();
                exeProcess.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogManager.GlobalLogger.LogError("Error editing script: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the file to the path configured in the emi features, overwriting any existing
        /// file. Errors are logged and give false.
        /// </summary>
        public bool CopyEni(string filename)
        {
            try
            {
                File.Copy(filename, this.Emi.FeaturesGrp[Resources.MASTER_COPY_ENI_PATH_IDX].Value, true);
                LogManager.GlobalLogger.LogInfo(Resources.INF_COPY_FILE_TO + this.Emi.FeaturesGrp[Resources.MASTER_COPY_ENI_PATH_IDX].Value);
                return true;
            }
            catch(Exception ex)
            {
                LogManager.GlobalLogger.LogError(Resources.ERR_COPY_FILE + ex.Message);
                return false;
            }
        }

        #endregion

        #region IDevice Members

        /// <summary>
        /// Maps four generic master error codes to log messages; any other code becomes EUnknown.
        /// </summary>
        public static EcResources.Logger.LogMsg ConvertGenericMasterErrorToLogMsg(uint errCode)
        {
            switch (errCode)
            {
                case (2551250954): { return EcResources.Logger.LogMsg.EErrMasterNoMemory; }
                case (2551250960): { return EcResources.Logger.LogMsg.EErrMasterTimeout; }
                case (2551250963): { return EcResources.Logger.LogMsg.EErrMasterSlaveError; }
                case (2551250990): { return EcResources.Logger.LogMsg.EErrEthernetCableNotConnected; }
                default: { return EcResources.Logger.LogMsg.EUnknown; }
            }
        }

        /// <summary>
        /// Reading LinkLayer can store the default link layer on first use.
        /// </summary>
        private bool IsSelectedLinkLayer(string v)
        {
            return v == this.LinkLayer;
        }

        private bool IsDcReferenceClockSelected(EcSlave v)
        {
            return v.Address == this.SettingsData.Settings.ManualRefClock;
        }

        /// <summary>
        /// Membership by reference in DisabledSlaves.
        /// </summary>
        private bool IsDisabled(EcSlave v)
        {
            return this.DisabledSlaves.Any(a => a == v);
        }

        private bool IsDcReferenceClockDisabled(EcSlave v)
        {
            return v.Address == this.SettingsData.Settings.ManualRefClock;
        }

        /// <summary>
        /// A device without a linked simulator unit is never linked.
        /// </summary>
        private bool IsLinkedToThisDevice(EcDevice v)
        {
            if (v.LinkedSimulatorUnit.HasValue)
            {
                return v.LinkedSimulatorUnit.Value == this.UniqueDeviceId;
            }

            return false;
        }

        #endregion
        #region subClasses

        /// <summary>
        /// Adapters from NetworkInterface carry the interface. Entries built with the empty
        /// constructor for USB TAP devices leave NetworkAdapter null, so callers must check it
        /// before reading IP properties.
        /// </summary>
        public class NetworkAdapterInterface
        {
            public System.Net.NetworkInformation.NetworkInterface NetworkAdapter { get; set; }
            public string UsedName { get; set; }
            public string Description { get; set; }
            public string Guid { get; set; }

            public NetworkAdapterInterface(NetworkInterface iface)
            {
                this.NetworkAdapter = iface;
                this.UsedName = iface.Name;
                this.Guid = iface.Id;
                this.Description = iface.Description;
            }

            public NetworkAdapterInterface()
            {

            }
        }

        /// <summary>
        /// Both lists start empty, so a fresh instance can be filled without null checks.
        /// </summary>
        public class ConfigDisabledSlave
        {
            public List<uint> Members { get; set; }
            public List<EcTree.ConfigEntry> Tree { get; set; }
            public EcDeviceCfgGroups.Group Group { get; set; }

            public ConfigDisabledSlave()
            {
                this.Members = new List<uint>();
                this.Tree = new List<EcTree.ConfigEntry>();
            }
        }

        /// <summary>
        /// One ESI blob shared by the slaves at the listed positions in ConfigDevice.Slaves.
        /// </summary>
        public class ConfigEsiCache
        {
            public byte[] Data { get; set; }
            public List<int> Slaves { get; set; }
        }

        /// <summary>
        /// Serialized form produced by Serialize and read back by Deserialize. Emi holds the bytes
        /// written by EcEmi.WriteToStream.
        /// </summary>
        public class ConfigDevice
        {
            public uint UniqueDeviceId { get; set; }
            public string Name { get; set; }
            public byte[] Emi { get; set; }
            public List<EcSlave.ConfigSlave> Slaves { get; set; }
            public List<EcTree.ConfigEntry> Tree { get; set; }
            public List<EcDeviceCfgGroups.Group> Groups { get; set; }
            public List<EcDeviceCfgTraceData.Variable> TraceVariables { get; set; }
            public List<EcDeviceCfgDaq.Recorder> Recorders { get; set; }
            public List<EcDeviceCfgTrigger.VariableTrigger> VariableTriggers { get; set; }
            public List<EcDeviceCfgTrigger.NotificationTrigger> NotificationTriggers { get; set; }
            public List<EcDeviceCfgSlaveToSlave.CopyLink> CopyLinks { get; set; }
            public List<EcDevice.ConfigDisabledSlave> DisabledSlaves { get; set; }

            public EcDeviceCfgSettings.DeviceSettings Settings { get; set; }
            public EcDeviceCfgMotion.DeviceMotionSettings DeviceMotionSettings { get; set; }
            public EcDeviceCfgScripts.DeviceScriptSettings DeviceScriptSettings { get; set; }
            public List<EcDeviceCfgCyclicTasks.MasterSyncUnit> MasterSyncUnits { get; set; }
            public List<EcDeviceCfgCyclicTasks.SyncUnitPair> SyncUnitPairs { get; set; }
            public List<EcConfiguration.KeyValue<string, string>> CustomProperties { get; set; }

            public List<EcDevice.ConfigEsiCache> EsiCache { get; set; }
        }

        /// <summary>
        /// Path of a saved configuration used by ProjectTemplateScan; IgnoreRevision lets template
        /// slaves match by vendor and product alone.
        /// </summary>
        public class ProjectTemplate
        {
            public string Path { get; set; }
            public bool IgnoreRevision { get; set; }
        }

        #endregion
    }
}
