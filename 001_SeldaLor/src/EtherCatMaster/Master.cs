/*
 * Wraps a native master service (BusService) for one EcDevice. It keeps error, connection, capture
 * and bus flags behind get/set pairs, and turns native error codes into messages. Master objects
 * and slave object-dictionary lists are read through mailbox reads, with a per-index cache and a
 * per-subindex fallback when a complete-access read fails. BuildTopology takes a list of SlaveInfo
 * and fills in port-enabled flags, neighbour ids per port, port physics text and redundancy
 * connections. The data comes either from device objects and ESI data or from live configured and
 * bus slave info, and unlinked present slaves are then attached to earlier ones. Only the
 * connection state and the initialized flag are guarded by locks; the other state fields are read
 * and written directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using SeldaLor;
using EcResources;
using EcWrapperDotNet;
using EcEniEngine;
using PortName = EcEniEngine.EcEniSlave.SlavePort.PortName;

namespace EtherCatMaster
{
    internal partial class Master : IDisposable, EniImport.IDeviceMonitor
    {

        #region Properties

        /// <summary>
        /// The error code, message and detail accessors read and write their fields with no
        /// locking, unlike the unit state and initialized flag below.
        /// </summary>
        public uint GetErrorCode() { return m_apiErrorCode; }

        public void SetErrorCode(uint value) { m_apiErrorCode = value; }

        public string GetErrorMessage() { return m_apiErrorMessage; }

        public void SetErrorMessage(string value) { m_apiErrorMessage = value; }

        public string GetErrorDetail() { return m_apiErrorSource; }

        public void SetErrorDetail(string value) { m_apiErrorSource = value; }

        /// <summary>
        /// Reads under m_connectLock, the same lock SetMasterUnitState writes under, so
        /// cross-thread reads and writes of the state are ordered by that lock.
        /// </summary>
        public EcMasterUnitState GetMasterUnitState()
        {
            lock (m_connectLock)
            {
                return m_connectState;
            }
        }

        public void SetMasterUnitState(EcMasterUnitState value)
        {
            lock (m_connectLock)
            {
                m_connectState = value;
            }

            // The notification is raised outside the lock, and on every set to
            // EConnectedAndBusScanned, even when the state already had that value.
            if (value == EcMasterUnitState.EConnectedAndBusScanned)
            {
                RaiseNotification(NotificationCode.EBusScanFinished, true, null);
            }
        }

        /// <summary>
        /// The initialized flag is guarded by m_runLock in both directions, separately from the
        /// connection-state lock.
        /// </summary>
        protected bool GetIsInitialized()
        {
            lock (m_runLock)
            {
                return m_runEnabled;
            }
        }

        protected void SetIsInitialized(bool value)
        {
            lock (m_runLock)
            {
                m_runEnabled = value;
            }
        }

        public bool GetIsBusMismatch() { return m_busMismatch; }

        public void SetIsBusMismatch(bool value) { m_busMismatch = value; }

        public bool GetIsLineCrossed() { return m_lineCrossed; }

        public void SetIsLineCrossed(bool value) { m_lineCrossed = value; }

        public bool GetIsLinkConnected() { return m_linkConnected; }

        public void SetIsLinkConnected(bool value) { m_linkConnected = value; }

        /// <summary>
        /// Returns m_tainted; this pair and the other boolean pairs here touch their backing fields
        /// directly with no lock.
        /// </summary>
        public bool GetIsOnline() { return m_tainted; }

        public void SetIsOnline(bool value) { m_tainted = value; }

        public bool GetIsRecording() { return m_licenseValid; }

        public void SetIsRecording(bool value) { m_licenseValid = value; }

        public bool GetIsSynced() { return m_isSynced; }

        public void SetIsSynced(bool value) { m_isSynced = value; }

        public bool GetIsCaptureRunning() { return m_slavesLicensed; }

        public void SetIsCaptureRunning(bool value) { m_slavesLicensed = value; }

        /// <summary>
        /// Null whenever Device is null, for example after ReleaseResources has cleared it.
        /// </summary>
        public EcAppInstance GetAppInstance() { return Device != null ? Device.AppInstance : null; }

        public EcWrapperDotNet.DN_EC_T_REGISTERRESULTS GetRegisterResults() { return m_registerRes; }

        public void SetRegisterResults(DN_EC_T_REGISTERRESULTS value) { m_registerRes = value; }

        public EcCaptureFile GetCaptureFile() { return m_captureFile; }

        public void SetCaptureFile(EcCaptureFile value) { m_captureFile = value; }

        public bool GetCaptureFileAutomatic() { return m_captureFileAutomatic; }

        public void SetCaptureFileAutomatic(bool value) { m_captureFileAutomatic = value; }

        public bool GetCaptureEnabled() { return m_captureFileEnabled; }

        public void SetCaptureEnabled(bool value)
        {
            // Nothing happens when the value is unchanged, so repeated calls with false don't push
            // the deadlines forward again.
            if (m_captureFileEnabled != value)
            {
                if (!value)
                {
                    // Turning capture off sets a stop deadline 30 seconds ahead. If an automatic
                    // close time is already set and the configured interval is positive, that
                    // close time moves to now plus the interval: with 10 minutes it becomes ten
                    // minutes after this call.
                    captureStopDeadline = DateTime.Now.AddSeconds(30);
                    // 30S
                    if (GetAutomaticCaptureTime() != null
                        && EcDefaultSettings.CaptureFileAutomaticInternalInMin > 0)
                    {
                        SetAutomaticCaptureTime(DateTime.Now.AddMinutes(EcDefaultSettings.CaptureFileAutomaticInternalInMin));
                    }
                }
                m_captureFileEnabled = value;
            }
        }

        public DateTime? GetAutomaticCaptureTime() { return m_captureFileAutomaticCloseAt; }

        public void SetAutomaticCaptureTime(DateTime? value) { m_captureFileAutomaticCloseAt = value; }

        public String GetStatusText() { return m_captureFileAutomaticPathBase; }

        public void SetStatusText(String value) { m_captureFileAutomaticPathBase = value; }

        public DateTime GetCaptureTimestamp()
        {
            // Uses the capture file's current snapshot time only when both the file and a snapshot
            // exist; every other case falls back to the current local time.
            return (GetCaptureFile() != null)
                    ? (GetCaptureFile().CurrentSnapshot != null) ? GetCaptureFile().CurrentSnapshot.DateTime : DateTime.Now
                    : DateTime.Now;
        }

        internal ScanContext GetCurrentScan() { return m_currentScan; }

        private void SetCurrentScan(ScanContext value) { m_currentScan = value; }

        #endregion

        #region Fields

        internal event GenericNotificationEventHandler NotificationReceived;
        internal event GenericNotificationEventHandler CaptureNotificationReceived;

        /// <summary>
        /// Single-bit masks: 0x0010 to 0x0080 for bits 4 to 7, then 0x0200, 0x0800, 0x2000 and
        /// 0x8000 for bits 9, 11, 13 and 15, the same bits ParsePortFlags tests.
        /// </summary>
        private const UInt16 BIT_0_PORT0_LOOP = 1 << 4;
        private const UInt16 BIT_1_PORT0_COMM = 1 << 5;
        private const UInt16 BIT_2_PORT0_SIGNAL = 1 << 6;
        private const UInt16 BIT_3_PORT0_LINK = 1 << 7;
        private const UInt16 BIT_4_PORT1_LOOP = 1 << 9;
        private const UInt16 BIT_5_PORT1_COMM = 1 << 11;
        private const UInt16 BIT_6_PORT1_SIGNAL = 1 << 13;
        private const UInt16 BIT_7_PORT1_LINK = 1 << 15;

        private const int MBX_RESERVED_FOR_EIA_COMMANDS_COUNT = 2;
        private const int m_bhamBackGroundTimeout = 256;

        private System.Threading.Timer cyclicTimer;
        private readonly ObjectDictionary objectDictionary = new ObjectDictionary();
        /// <summary>
        /// m_connectLock guards m_connectState and m_runLock guards m_runEnabled; no other field in
        /// this file is accessed under these two locks.
        /// </summary>
        private readonly object m_connectLock = new object();
        private readonly object m_runLock = new object();
        private readonly Dictionary<string, List<UInt32>> measurements = new Dictionary<string, List<UInt32>>();
        private readonly object measureLock = new object();
        private DateTime lastNotifyTime = DateTime.Now;
        private readonly object notifyLock = new object();
        private readonly List<NotificationArgs> pendingNotifications = new List<NotificationArgs>();

        public int PollIntervalMs = 250;
        protected List<EniImport.NativeMaster> Channels = new List<EniImport.NativeMaster>();
        public ProcessDataRing Statistics = new ProcessDataRing();

        protected EcDevice Device;
        private int openState;
        private int captureMode;
        private int normalCycleCount;
        private DateTime? captureStopDeadline;
        private Boolean m_captureFileEnabled;
        private long activeNotifiers;
        private bool isConnectionLive;
        private bool isPaused;
        private EcProgressBar progressBar;
        private List<PendingRequest> pendingRequests;
        /// <summary>
        /// Starts as EDisconnected until SetMasterUnitState replaces it.
        /// </summary>
        private EcMasterUnitState m_connectState = EcMasterUnitState.EDisconnected;
        private Boolean isStopping;
        private Boolean m_runEnabled;
        private List<SlaveInfo> m_apiSlaveList;
        protected EniImport.NativeMaster BusService;
        private uint m_apiErrorCode;
        private string m_apiErrorMessage;
        private string m_apiErrorSource;
        private bool m_busMismatch;
        private bool m_lineCrossed;
        private bool m_linkConnected;
        private bool m_tainted;
        private bool m_licenseValid;
        private bool m_isSynced;
        private bool m_slavesLicensed;
        private DN_EC_T_REGISTERRESULTS m_registerRes;
        private EcCaptureFile m_captureFile;
        private Boolean m_captureFileAutomatic;

        private DateTime? m_captureFileAutomaticCloseAt;
        private String m_captureFileAutomaticPathBase;

        private Thread cyclicThread;
        private Boolean cyclicRunning;
        private Boolean cyclicStopRequested;
        private Boolean jobStopped;
        private Int32 doc;
        private Boolean autoScanEnabled = true;
        private Double cycleFactor = 1d;
        private AutoResetEvent cycleEvent;

        private Thread acyclicThread;
        private Boolean acyclicRunning;
        private Boolean acyclicStopRequested;
        private UInt32 lastStatus;
        private Int32 pendingCount;
        private Int32 pollCounter;
        private Int32 captureProgressPercent;
        private UInt32 cyclesProcessed;
        private UInt64 frameNumber;

        private ScanContext m_currentScan = null;

        #endregion

        #region Methods

        public Master(EcDevice device)
        {
            // When AssertArgument returns true the constructor returns before Device and the
            // current scan are assigned, leaving both null; later calls that use Device or the
            // scan context would then find nothing set.
            if (EcResources.Logger.InternalError.AssertArgument(device != null, Localization.Messages.zi()))
            {
                return;
            }
            Device = device;
            // Each Master starts with its own empty ScanContext, returned by GetCurrentScan.
            SetCurrentScan(new ScanContext());
        }

        public void Dispose()
        {
            // Finalization is suppressed after the release, so the cleanup path runs only through
            // this explicit call.
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing when disposing is false. Otherwise ReleaseMaster runs while Device is still
        /// set, then Device is cleared and the cyclic timer, if any, is disposed and nulled so a
        /// second call skips it.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            ReleaseMaster();
            Device = null;
            if (cyclicTimer != null)
            {
                cyclicTimer.Dispose();
                cyclicTimer = null;
            }
        }

        /// <summary>
        /// Clears the code to 0 and resets the message, leaving the detail untouched;
        /// ReadMasterObject calls this first so an earlier error isn't left in place after a
        /// successful read.
        /// </summary>
        protected void ResetErrorState()
        {
            SetErrorCode(0u);
            SetErrorMessage(Localization.Messages.N());
        }

        /// <summary>
        /// The code is always stored. An explicit message wins. Otherwise the native service's
        /// description is used, and the enum name when that description is empty.
        /// </summary>
        public void ReportError(ECError error, string message = null)
        {
            SetErrorCode((uint)error);
            if (message != null)
            {
                SetErrorMessage(message);
                return;
            }
            // With no message and no BusService, only the code changes and whatever message was
            // stored before stays.
            if (BusService != null)
            {
                SetErrorMessage(BusService.DescribeError(error));
                if (string.IsNullOrEmpty(GetErrorMessage()))
                {
                    SetErrorMessage(error.ToString());
                }
            }
        }

        /// <summary>
        /// Same native description as ReportError but without touching the stored error; falls back
        /// to the localized text when there is no BusService.
        /// </summary>
        protected string TranslateError(ECError error)
        {
            if (BusService != null)
            {
                return BusService.DescribeError(error);
            }
            return Localization.Messages.N();
        }

        public string DescribeError(uint errorCode)
        {
            // Casts the raw code to ECError, so codes without a named member still reach the
            // native description unchanged.
            return TranslateError((ECError)errorCode);
        }

        public void ClearError()
        {
            // Clears only the detail text; the stored code and message stay as they are.
            SetErrorDetail(null);
        }

        public EniImport.NativeMaster GetBusService()
        {
            return BusService;
        }

        public bool TryGetGeneralInfo(out int generalInfo, out int generalCfg)
        {
            // Reads master object 0xF000. The `as` cast yields null both when the read fails
            // (ReadMasterObject returns null) and when the object has a different type, and both
            // cases give false with zeroed outputs.
            DN_EC_T_OBJF000 obj = ReadMasterObject(0xF000) as DN_EC_T_OBJF000;
            if (obj == null)
            {
                generalInfo = 0;
                generalCfg = 0;
                return false;
            }
            generalInfo = (int)obj.dwGeneralInfo;
            generalCfg = (int)obj.dwGeneralCfg;
            return true;
        }

        public uint ReadObjectValue(uint key)
        {
            return objectDictionary.GetValue(key);
        }

        public bool IsEntryPresent(uint key)
        {
            // HandleRequest's result is unboxed to bool, so the cast throws if it returns anything
            // other than a boxed bool.
            return (bool)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadCounter, new object[] { key });
        }

        public bool IsEntryWritable(uint key)
        {
            return (bool)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadVersion, new object[] { key });
        }

        /// <summary>
        /// Maps a 16-bit link status word to four per-port flags. A flag is true whenever bit 9,
        /// 11, 13 or 15 is set, so 0x0A00 (2560) gives [true, true, false, false].
        /// </summary>
        private bool[] ParsePortFlags(ushort dlStatus)
        {
            return new bool[]
            {
                (dlStatus & 512) == 512 || (dlStatus & 528) == 528,
                (dlStatus & 2048) == 2048 || (dlStatus & 2080) == 2080,
                (dlStatus & 8192) == 8192 || (dlStatus & 8256) == 8256,
                (dlStatus & 32768) == 32768 || (dlStatus & 32896) == 32896
            };
        }

        /// <summary>
        /// Fills each slave's EnabledFlags, SyncTimes (neighbour id per port, uint.MaxValue for
        /// none), Description and IsRedundant. It returns false only when a live bus-info query
        /// fails with an error other than not-found or not-present.
        /// </summary>
        private bool BuildTopology(List<SlaveInfo> slaves, bool skipLinking)
        {
            // This path builds the topology from configured data alone and never queries the bus;
            // it always returns true and does not touch m_apiSlaveList.
            if (MatchMasterName(Localization.Messages.ZE(), true))
            {
                foreach (SlaveInfo slave in slaves)
                {
                    bool isFirst = slaves.IndexOf(slave) == 0;
                    slave.EnabledFlags = ParsePortFlags(slave.ConfiguredStation);
                    // Only the first slave in the list gets the master id on port A; every other
                    // port of every slave starts unconnected.
                    slave.SyncTimes = new uint[] { isFirst ? CEcWrapperDotNet.s_MASTER_SLAVE_ID : uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue };
                    slave.Description = Localization.Messages.Fu();
                    // A positive port descriptor from the device object takes precedence;
                    // otherwise the first matching ESI device's physics is used, and the localized
                    // default stays when neither exists.
                    Od0X3000 od = GetDeviceObject(slave.PhysicalAddress);
                    if (od != null && od.PortDescriptor > 0)
                    {
                        slave.Description = EcEniSlave.BuildPortPhysicsString(od.PortDescriptor);
                    }
                    else
                    {
                        EcEsiManager.Device esiDevice = Device.EniFile.EsiManager.GetDevices(slave.ReceiveOffset, slave.SendOffset, slave.MailboxSize).FirstOrDefault();
                        if (esiDevice != null)
                        {
                            slave.Description = esiDevice.Physics;
                        }
                    }
                    slave.IsRedundant = od == null || od.SlaveIsPresent;
                }

                // Each later slave is attached to the first parent in `linked` with a free enabled
                // port, trying D, then B, then C, and filling both ends. Because attached slaves
                // are inserted at the front, the most recently attached slave is tried first. A
                // slave no parent accepts stays unlinked and is never offered as a parent.
                List<SlaveInfo> linked = new List<SlaveInfo> { slaves[0] };
                for (int i = 1; i < slaves.Count; i++)
                {
                    SlaveInfo slave = slaves[i];
                    // Inserting into `linked` during this foreach is followed at once by break, so
                    // the enumerator is never advanced after the list changes.
                    foreach (SlaveInfo parent in linked)
                    {
                        // When port D is free but its physics differ from the slave's port A,
                        // continue moves to the next parent without trying this parent's ports B
                        // or C; the same holds for port B.
                        if (parent.EnabledFlags[3] && parent.SyncTimes[3] == uint.MaxValue)
                        {
                            if (parent.Description != null && slave.Description != null
                                && EcEniSlave.GetPortPhysics(parent.Description, PortName.EPortD) != EcEniSlave.GetPortPhysics(slave.Description, PortName.EPortA))
                            {
                                continue;
                            }
                            parent.SyncTimes[3] = slave.AddressIndex;
                            slave.SyncTimes[0] = parent.AddressIndex;
                            linked.Insert(0, slave);
                            break;
                        }
                        if (parent.EnabledFlags[1] && parent.SyncTimes[1] == uint.MaxValue)
                        {
                            if (parent.Description != null && slave.Description != null
                                && EcEniSlave.GetPortPhysics(parent.Description, PortName.EPortB) != EcEniSlave.GetPortPhysics(slave.Description, PortName.EPortA))
                            {
                                continue;
                            }
                            parent.SyncTimes[1] = slave.AddressIndex;
                            slave.SyncTimes[0] = parent.AddressIndex;
                            linked.Insert(0, slave);
                            break;
                        }
                        // Port C is linked when either description is missing or the physics
                        // match; on a mismatch the loop simply falls through to the next parent.
                        if (parent.EnabledFlags[2] && parent.SyncTimes[2] == uint.MaxValue)
                        {
                            if (parent.Description == null || slave.Description == null
                                || EcEniSlave.GetPortPhysics(parent.Description, PortName.EPortC) == EcEniSlave.GetPortPhysics(slave.Description, PortName.EPortA))
                            {
                                parent.SyncTimes[2] = slave.AddressIndex;
                                slave.SyncTimes[0] = parent.AddressIndex;
                                linked.Insert(0, slave);
                                break;
                            }
                        }
                    }
                }
                return true;
            }

            // Live path: m_apiSlaveList is rebuilt from scratch and gets each slave whose bus info
            // was read successfully, in list order.
            m_apiSlaveList = new List<SlaveInfo>();
            foreach (SlaveInfo slave in slaves)
            {
                PreviousSlaveFilter filter = new PreviousSlaveFilter();
                DN_EC_T_BUS_SLAVE_INFO busInfo;
                // Configured info is looked up by alias address. A nonzero previous station
                // address selects the slave with that physical address as the one before it,
                // recording its address and the port it arrived on.
                if (BusService.GetConfiguredSlaveInfo(true, (ushort)slave.AliasAddress, out filter.SlaveInfo) == ECError.EC_E_NOERROR
                    && filter.SlaveInfo.wPrevStationAddress != 0)
                {
                    SlaveInfo previous = slaves.FirstOrDefault(filter.Matches);
                    if (previous != null)
                    {
                        slave.Priority = previous.PhysicalAddress;
                        slave.PrimaryPort = SlaveInfo.PortLink.PortFromEscPort((EEscPort)filter.SlaveInfo.wPrevPort);
                    }
                }
                // Bus info is looked up by physical address. Not-found and not-present mark the
                // slave absent and keep it out of m_apiSlaveList; any other error aborts the whole
                // build with m_apiSlaveList only partly filled.
                ECError result = BusService.GetBusSlaveInfo(true, (ushort)slave.PhysicalAddress, out busInfo);
                if (result == ECError.EC_E_NOTFOUND || result == ECError.EC_E_SLAVE_NOT_PRESENT)
                {
                    slave.IsRedundant = false;
                }
                else
                {
                    if (result != ECError.EC_E_NOERROR)
                    {
                        return false;
                    }
                    slave.IsRedundant = true;
                    if (!MatchMasterName(Localization.Messages.zJ(), true))
                    {
                        slave.AddressIndex = (ushort)busInfo.dwSlaveId;
                    }
                    slave.EnabledFlags = ParsePortFlags(busInfo.wDlStatus);
                    // The neighbour ids come straight from the native port slave id array,
                    // replacing any SyncTimes the slave had.
                    slave.SyncTimes = busInfo.adwPortSlaveIds;
                    if (busInfo.byPortDescriptor > 0)
                    {
                        slave.Description = EcEniSlave.BuildPortPhysicsString(busInfo.byPortDescriptor);
                    }
                    slave.IsEnabled = busInfo.bLineCrossed;
                    slave.GroupName = busInfo.wAutoIncAddress.ToString();
                    m_apiSlaveList.Add(slave);
                }
            }

            // Redundancy pass: the first port whose neighbour id carries the master-redundancy bit
            // ties the slave to the master (parent address 0, port B) and ends the scan for that
            // slave.
            foreach (SlaveInfo slave in slaves)
            {
                PortName[] ports = new PortName[] { PortName.EPortA, PortName.EPortB, PortName.EPortC, PortName.EPortD };
                for (int port = 0; port < slave.SyncTimes.Length; port++)
                {
                    uint neighborId = slave.SyncTimes[port];
                    if (neighborId == uint.MaxValue)
                    {
                        continue;
                    }
                    if ((neighborId & CEcWrapperDotNet.s_MASTER_RED_SLAVE_ID) > 0u)
                    {
                        slave.RedundancyConnection = new EcSlave.RedConnectionInfo { Port = ports[port], ParentAddress = 0u, ParentPort = PortName.EPortB };
                        break;
                    }
                    // For a junction-redundancy neighbour, the parent is found by the low 16 bits
                    // of the id. Its first port other than A that also has the flag and points
                    // back (low 16 bits) at this slave becomes the parent port; without both a
                    // parent address and port, the scan moves on to the next port.
                    if ((neighborId & CEcWrapperDotNet.s_JUNCTION_RED_FLAG) > 0u)
                    {
                        RedundancyLookup lookup = new RedundancyLookup();
                        uint? parentAddress = null;
                        PortName? parentPort = null;
                        lookup.StationAddress = (ushort)neighborId;
                        SlaveInfo parent = slaves.FirstOrDefault(lookup.Matches);
                        if (parent != null)
                        {
                            for (int parentIndex = 0; parentIndex < parent.SyncTimes.Length; parentIndex++)
                            {
                                if ((parent.SyncTimes[parentIndex] & CEcWrapperDotNet.s_JUNCTION_RED_FLAG) != 0u
                                    && ports[parentIndex] != PortName.EPortA
                                    && (ushort)parent.SyncTimes[parentIndex] == slave.AddressIndex)
                                {
                                    parentAddress = parent.PhysicalAddress;
                                    parentPort = ports[parentIndex];
                                    break;
                                }
                            }
                        }
                        if (parentAddress.HasValue && parentPort.HasValue)
                        {
                            slave.RedundancyConnection = new EcSlave.RedConnectionInfo { Port = ports[port], ParentAddress = parentAddress.Value, ParentPort = parentPort.Value };
                            break;
                        }
                    }
                }
            }

            // Description pass for present slaves that still have none. The text is built from
            // each enabled, connected port's neighbour description, then falls back to ESI
            // physics, then to the localized default.
            foreach (SlaveInfo current in slaves)
            {
                SlaveHolder holder = new SlaveHolder();
                holder.Slave = current;
                if (holder.Slave.IsRedundant && holder.Slave.Description == null)
                {
                    StringBuilder physics = new StringBuilder();
                    // PortLookup reads Holder and Index at match time, so advancing lookup.Index
                    // changes which neighbour id the FirstOrDefault predicate compares against.
                    PortLookup lookup = new PortLookup();
                    lookup.Holder = holder;
                    lookup.Index = 0;
                    while (lookup.Index < lookup.Holder.Slave.EnabledFlags.Length)
                    {
                        if (lookup.Holder.Slave.EnabledFlags[lookup.Index] && lookup.Holder.Slave.SyncTimes[lookup.Index] != uint.MaxValue)
                        {
                            SlaveInfo neighbor = slaves.FirstOrDefault(lookup.Matches);
                            if (neighbor != null)
                            {
                                physics.Append(EcEniSlave.BuildPortPhysicsString(neighbor.Description, lookup.Index));
                            }
                        }
                        lookup.Index++;
                    }
                    holder.Slave.Description = physics.ToString().TrimEnd();
                    if (string.IsNullOrEmpty(holder.Slave.Description))
                    {
                        EcEsiManager.Device esiDevice = Device.EniFile.EsiManager.GetDevices(holder.Slave.ReceiveOffset, holder.Slave.SendOffset, holder.Slave.MailboxSize).FirstOrDefault();
                        if (esiDevice != null)
                        {
                            holder.Slave.Description = esiDevice.Physics;
                        }
                        else
                        {
                            holder.Slave.Description = Localization.Messages.Fu();
                        }
                    }
                }
            }

            // Orphan linking runs last, after every slave has its flags and neighbour ids from the
            // passes above.
            if (!skipLinking)
            {
                LinkOrphanSlaves(slaves);
            }
            return true;
        }

        /// <summary>
        /// Configured: the identify data from configured info, found by the id mapped through
        /// objectDictionary.SetValue. Otherwise the live alias, or on the other path the identify
        /// data when nonzero, else the alias. A failed query returns 0.
        /// </summary>
        public uint GetSlaveAliasAddress(uint slaveId, bool configured)
        {
            DN_EC_T_BUS_SLAVE_INFO busInfo;
            if (configured)
            {
                DN_EC_T_CFG_SLAVE_INFO cfgInfo;
                if (BusService.GetConfiguredSlaveInfo(true, (ushort)objectDictionary.SetValue(slaveId), out cfgInfo) == ECError.EC_E_NOERROR)
                {
                    return cfgInfo.wIdentifyData;
                }
                return 0u;
            }
            if (MatchMasterName(Localization.Messages.zJ(), true))
            {
                if (BusService.GetBusSlaveInfo(true, (ushort)slaveId, out busInfo) == ECError.EC_E_NOERROR)
                {
                    return busInfo.wAliasAddress;
                }
            }
            else if (BusService.GetBusSlaveInfo(true, (ushort)slaveId, out busInfo) == ECError.EC_E_NOERROR)
            {
                if (busInfo.wIdentifyData == 0)
                {
                    return busInfo.wAliasAddress;
                }
                return busInfo.wIdentifyData;
            }
            return 0u;
        }

        public bool IsSlavePresent(uint slaveId)
        {
            DN_EC_T_CFG_SLAVE_INFO cfgInfo;
            // True only when the configured-info query succeeds and the slave is flagged present;
            // a failed query counts as absent.
            return BusService.GetConfiguredSlaveInfo(true, (ushort)objectDictionary.SetValue(slaveId), out cfgInfo) == ECError.EC_E_NOERROR && cfgInfo.bIsPresent;
        }

        /// <summary>
        /// Attaches each present slave, other than the first, that no other present slave lists as
        /// a neighbour. It walks backwards from its predecessor to the nearest slave with an
        /// enabled, free port other than port 0, and fills both ends. If no earlier slave has such
        /// a port, the slave stays unlinked.
        /// </summary>
        private static void LinkOrphanSlaves(List<SlaveInfo> slaves)
        {
            foreach (SlaveInfo slave in slaves)
            {
                if (!slave.IsRedundant || ReferenceEquals(slave, slaves[0]))
                {
                    continue;
                }
                bool referenced = false;
                foreach (SlaveInfo other in slaves)
                {
                    if (other.IsRedundant && !ReferenceEquals(slave, other))
                    {
                        foreach (uint neighborId in other.SyncTimes)
                        {
                            if (neighborId == slave.AddressIndex)
                            {
                                referenced = true;
                                break;
                            }
                        }
                        if (referenced)
                        {
                            break;
                        }
                    }
                }
                if (referenced)
                {
                    continue;
                }
                for (int i = slaves.IndexOf(slave) - 1; i >= 0; i--)
                {
                    SlaveInfo candidate = slaves[i];
                    bool linked = false;
                    // Port 0 is skipped on the candidate because it is the upstream side that this
                    // method writes on the orphan itself.
                    for (int port = 1; port < candidate.EnabledFlags.Length; port++)
                    {
                        if (candidate.SyncTimes[port] == uint.MaxValue && candidate.EnabledFlags[port])
                        {
                            candidate.SyncTimes[port] = slave.AddressIndex;
                            slave.SyncTimes[0] = candidate.AddressIndex;
                            linked = true;
                            break;
                        }
                    }
                    if (linked)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only the system time difference is copied out; info stays null when the bus query fails.
        /// </summary>
        public bool TryGetSlaveBusInfo(uint slaveId, out SlaveBusInfo info)
        {
            info = null;
            DN_EC_T_BUS_SLAVE_INFO busInfo;
            if (BusService.GetBusSlaveInfo(true, (ushort)slaveId, out busInfo) != ECError.EC_E_NOERROR)
            {
                return false;
            }
            info = new SlaveBusInfo { SystemTimeDifference = busInfo.dwSystemTimeDifference };
            return true;
        }

        public List<RecordingGroup> BuildSlaveList(uint slaveId, bool useCompleteAccess)
        {
            // A new reader is created per call with this master, so nothing read here is kept
            // between calls.
            ObjectDictionaryReader reader = new ObjectDictionaryReader(this);
            return reader.ReadObjectDictionary(slaveId, useCompleteAccess);
        }

        /// <summary>
        /// Returns the list of values stored under one object index. The cache is keyed by index
        /// alone, so results for different slaves or kinds share an entry. A null result (nothing
        /// readable) is cached too, so later calls return null without asking the slave again.
        /// </summary>
        private List<uint> ReadIndexList(Dictionary<ushort, List<uint>> cache, uint slaveId, bool useCompleteAccess, ushort index, ObjectListKind kind = ObjectListKind.Entry)
        {
            if (cache != null && cache.ContainsKey(index))
            {
                return cache[index];
            }
            List<uint> values = null;
            if (useCompleteAccess)
            {
                // Complete access reads all subindices in one mailbox transfer of up to 1026
                // bytes. A null reply retries once with complete access off, and that retry can't
                // recurse further because the flag is then false.
                byte[] data = ReadMailbox(slaveId, index, 0, 1026u, true);
                if (data == null)
                {
                    return ReadIndexList(cache, slaveId, false, index, kind);
                }
                if (data.Length >= 1)
                {
                    values = new List<uint>();
                    // data[0] is the entry count and entries start at offset 2, with byte 1
                    // skipped; entries whose bytes lie past the end of the reply are left out.
                    for (int i = 0; i < data[0]; i++)
                    {
                        if (kind == ObjectListKind.Index)
                        {
                            // Example for 4-byte entries with a 10-byte reply and count 3: entry 0
                            // needs 6 bytes and entry 1 needs 10, so both are read, while entry 2
                            // needs 14 and is dropped, giving two values.
                            if (data.Length >= 2 + i + Math.Min(data.Length, 1))
                            {
                                values.Add(data[2 + i]);
                            }
                        }
                        else if (kind == ObjectListKind.SubIndex)
                        {
                            if (data.Length >= 2 + i * 2 + Math.Min(data.Length, 2))
                            {
                                byte[] buffer = new byte[2];
                                Buffer.BlockCopy(data, 2 + i * 2, buffer, 0, Math.Min(data.Length, 2));
                                // Values are decoded in the host's byte order, as BitConverter
                                // does.
                                values.Add(BitConverter.ToUInt16(buffer, 0));
                            }
                        }
                        else if (data.Length >= 2 + i * 4 + Math.Min(data.Length, 4))
                        {
                            byte[] buffer = new byte[4];
                            Buffer.BlockCopy(data, 2 + i * 4, buffer, 0, Math.Min(data.Length, 4));
                            values.Add(BitConverter.ToUInt32(buffer, 0));
                        }
                    }
                }
            }
            else
            {
                // Without complete access, subindex 0 is read as a 2-byte count, then subindices 1
                // to count one by one; failed reads are skipped, so the list can be shorter than
                // the count.
                uint? count = ReadEntryValue(slaveId, index, 0, ObjectListKind.SubIndex);
                if (count.HasValue)
                {
                    values = new List<uint>();
                    for (int i = 0; i < count.Value; i++)
                    {
                        uint? value = ReadEntryValue(slaveId, index, (byte)(i + 1), kind);
                        if (value.HasValue)
                        {
                            values.Add(value.Value);
                        }
                    }
                }
            }
            if (cache != null)
            {
                cache[index] = values;
            }
            return values;
        }

        /// <summary>
        /// Reads 1, 2 or 4 bytes at one index/subindex according to kind; returns null when the
        /// mailbox read fails or the kind matches none of the three.
        /// </summary>
        private uint? ReadEntryValue(uint slaveId, ushort index, byte subIndex, ObjectListKind kind)
        {
            if (kind == ObjectListKind.Index)
            {
                byte[] data = ReadMailbox(slaveId, index, subIndex, 1u, false);
                if (data != null)
                {
                    return data[0];
                }
            }
            else if (kind == ObjectListKind.SubIndex)
            {
                byte[] data = ReadMailbox(slaveId, index, subIndex, 2u, false);
                if (data != null)
                {
                    byte[] buffer = new byte[2];
                    // A short reply is zero-padded: a 1-byte reply of 5 for a 2-byte read becomes
                    // the buffer [5, 0], which decodes to 5 on a little-endian host.
                    Buffer.BlockCopy(data, 0, buffer, 0, Math.Min(data.Length, 2));
                    return BitConverter.ToUInt16(buffer, 0);
                }
            }
            else if (kind == ObjectListKind.Entry)
            {
                byte[] data = ReadMailbox(slaveId, index, subIndex, 4u, false);
                if (data != null)
                {
                    byte[] buffer = new byte[4];
                    Buffer.BlockCopy(data, 0, buffer, 0, Math.Min(data.Length, 4));
                    return BitConverter.ToUInt32(buffer, 0);
                }
            }
            return null;
        }

        public object ReadMasterObject(ushort index)
        {
            // The error state is reset first, so after this call the stored code reflects only
            // this read: 0 on success, the native error otherwise.
            ResetErrorState();
            object value;
            // The mailbox timeout is derived from the configured master-unit timeout through
            // GetMailboxTimeout.
            ECError result = BusService.ReadObject(index, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout), out value);
            if (result != ECError.EC_E_NOERROR)
            {
                ReportError(result);
                return null;
            }
            return value;
        }

        #endregion

        /// <summary>
        /// Holds the configured info filled by the query so Matches can pick the slave whose
        /// physical address equals its previous station address.
        /// </summary>
        private sealed class PreviousSlaveFilter
        {
            public DN_EC_T_CFG_SLAVE_INFO SlaveInfo;

            internal bool Matches(SlaveInfo slave)
            {
                return slave.PhysicalAddress == SlaveInfo.wPrevStationAddress;
            }
        }

        /// <summary>
        /// Predicate state for finding a slave by AddressIndex, used to locate the
        /// junction-redundancy parent.
        /// </summary>
        private sealed class RedundancyLookup
        {
            public ushort StationAddress;

            internal bool Matches(SlaveInfo slave)
            {
                return slave.AddressIndex == StationAddress;
            }
        }

        /// <summary>
        /// Wraps the slave being described so PortLookup can reach its neighbour ids through a
        /// shared reference.
        /// </summary>
        private sealed class SlaveHolder
        {
            public SlaveInfo Slave;
        }

        /// <summary>
        /// Matches the slave whose AddressIndex equals the held slave's neighbour id at the current
        /// Index.
        /// </summary>
        private sealed class PortLookup
        {
            public SlaveHolder Holder;
            public int Index;

            internal bool Matches(SlaveInfo slave)
            {
                return slave.AddressIndex == Holder.Slave.SyncTimes[Index];
            }
        }

    }
}
