using System;
using System.Collections.Generic;
using EcResources;

namespace SeldaLor
{
    /// <summary>
    /// contains some project-level default settings (most of them can be overridden by derived classes)
    /// </summary>
    public class EcDefaultSettings : EcEniEngine.EcEniEngineDefaults
    {
        /// <summary>
        /// RAS default IP port (TCP and UDP)
        /// </summary>
        public const UInt32 RasDefaultPort = 6000;

        /// <summary>
        /// Default port for the mailbox gateway (TCP and UDP)
        /// </summary>
        public const UInt32 MbxGatewayDefaultPort = 34980;

        /// <summary>
        /// Registry key (below HKEY_LOCAL_MACHINE) of the network adapter class; the adapters are its sub keys.
        /// </summary>
        public const string RegNetworkCardPath = @"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002BE10318}\";

        /// <summary>
        /// Names of the link layers (as their GetName returns them).
        /// </summary>
        public const string EcLinkLayerWinPcapName = EcLinkLayerWinPcap.Name;
        public const string EcLinkLayerSockRawName = EcLinkLayerSockRaw.Name;
        public const string EcLinkLayerNdisName = EcLinkLayerNdis.Name;
        public const string EcLinkLayerIntelGbeName = EcLinkLayerIntelGbe.Name;
        public const string EcLinkLayerI8255XName = EcLinkLayerI8255X.Name;
        public const string EcLinkLayerSimulatorName = EcLinkLayerSimulator.Name;

        /// <summary>
        /// Master versions (as the master matches them) from which identification of new slaves and
        /// tolerant values are supported.
        /// </summary>
        public static string EcMasterMinVersionIdentForNewSlaves = nameof(EcMasterMinVersionIdentForNewSlaves);
        public static string EcSupportsTolerantValue = nameof(EcSupportsTolerantValue);

        /// <summary>
        /// Returns the full cfg file name including the extension
        /// </summary>
        public static string CfgFileFullName
        {
            // Built on every read, so it reflects any later change to CfgFileExtension.
            get
            {
                return AppStrings.ResourceStrings.HP() + CfgFileExtension;
            }
        }
        /// <summary>
        /// Rule that allows to block a set of slaves from being added to the network
        /// </summary>
        public class BlockedSlaveRule
        {
            /// <summary>
            /// Rule type
            /// </summary>
            public enum EType
            {
                /// <summary>
                /// An slave whose cateloge data contains the specified vendor id AND product code shall be blocked
                /// </summary>
                EVendorIdAndProductCode
            }
            /// <summary>
            /// type of rule
            /// </summary>
            public EType Type { get; set; }
            /// <summary>
            /// data that belongs to the rule
            /// </summary>
            public object[] Data { get; set; }
        }

        public const string CfgFileFirstName = "project";
        /// <summary>
        /// Static initializers run in textual order and are read once from the OEM data manager on
        /// first use of the class. Reassigning the field later changes CfgFileFullName but not any
        /// value that was already read.
        /// </summary>
        public static string CfgFileExtension = EcOemDataManager.Instance.Get(AppStrings.ResourceStrings.Hp());    // extension of the cinfig (project) file

        public static String CaptureFileExtension = EcOemDataManager.Instance.Get(AppStrings.ResourceStrings.HQ());     // extension of the capture file

        public static string ProductName = EcOemDataManager.Instance.Get(AppStrings.ResourceStrings.Hq());

        /// <summary>
        /// Defaults to false, so process data is still updated through the usual path while
        /// offline.
        /// </summary>
        public static bool SkipUpdateProcessData = false;       // Skip updating the process data (in IEcProcessDataProvider.HandleUpdateProcessData) when not connected to the network -> this should be set to true if input (master) data shall be update/retrieved in a different way when not connected to the network

        public static Int32 MasterUnitLocalCycleTime = 1;                   // unit: [ms] should be 1 (even though not critical at all...)
        public static Int32 MasterUnitLocalWorkerSleepTimeMs = 100;          // unit: [ms] sleep time of worker threads in local mode in ms
        public static Int32 MasterUnitRemoteWorkerSleepTimeMs = 300;            // unit: [ms] sleep time of worker threads in remote mode in ms
		/// <summary>
		/// Every fourth cycle fires the frequent timer event. With a 1 ms local cycle that is
		/// roughly every 4 ms.
		/// </summary>
		public static Int32 MasterUnitTimerNormalCount = 4;                 // in cycle count; normal frequency means: every MasterUnitTimerNormalCount'th cycle the frequent timer event is called
        /// <summary>
        /// Derived once during static initialization. 4 * 5 = 20 cycles. Changing
        /// MasterUnitTimerNormalCount at run time does not update this value, so set both together.
        /// </summary>
        public static Int32 MasterUnitTimerSlowerCount = MasterUnitTimerNormalCount * 5;           // in cycle count; should be greater than MasterUnitTimerNormalCount
        /// <summary>
        /// Also derived once. 4 * 30 = 120 cycles. This keeps the ordering normal &lt; slower &lt;
        /// slowest only as long as both factors stay above 1.
        /// </summary>
        public static Int32 MasterUnitTimerSlowestCount = MasterUnitTimerNormalCount * 30;          // in cycle count; should be greater than MasterUnitTimerSlowerCount

        public static UInt32 MasterUnitScanBusTimeout = 5000;              // unit: [ms] timeout for scaning the network to verify that the slaves are connected as expected -> timeout is reached => connecting fails
        public static UInt32 MasterUnitMailboxTimeout = 5000;              // unit: [ms] timeout for mailbox tasks -> timeout is reached => task returns with error
        public static UInt32 MasterUnitStateChangeTimeout = 5000;          // unit: [ms] tiemout for state change requests -> timeout is reached => set_state returns with EStateNotReached
        public static UInt32 MasterUnitRegisterTimeout = 3000;             // unit: [ms] timeout for important mailbox tasks like "set station alias", "set dc mode",... -> timeout is reached => error ScanBusFailed is reported
        public static UInt32 MasterUnitProcessDataTimeout = 1000;          // unit: [ms] timeout when exchanging process data via acycPdoRead, acycPdoWrite,...
        public static UInt32 MasterUnitEepromTimeout = 3000;              // unit: [ms] EEPROM timeout for reading the EEPROM of a slave in MDP (depends on implementation in firmware, so the value can be specified here)

        /// <summary>
        /// No initializer, so this stays 0 until it is assigned.
        /// </summary>
        public static UInt32 MasterUnitRasCycleTime;                       // unit: [ms] this parameter is defined in the CONFIGNETWORK structure
        /// <summary>
        /// No initializer, so this stays 0 until it is assigned.
        /// </summary>
        public static UInt32 MasterUnitRasWatchDog;                        // unit: [ms] this parameter is defined in the CONFIGNETWORK structure
        public static UInt32 MasterUnitRasWdToLimit = 0;                   // unit: [ms] this parameter is defined in the CONFIGNETWORK structure

        /// <summary>
        /// Lost-link thresholds are integer counts. The Rx error and invalid frame thresholds below
        /// are Double, which allows fractional warning levels such as 0.001.
        /// </summary>
        public static UInt32 DiagGeneralErrorLvlLostLink = 10;             // Error level for raising lost link alerts
        public static UInt32 DiagGeneralWarningLvlLostLink = 1;            // Warning level for raising lost link alerts

        /// <summary>
        /// The warning level (0.001) sits far below the error level (10), so a warning is reached
        /// long before an error.
        /// </summary>
        public static Double DiagGeneralErrLvlRxError = 10;                // Error level of the Rx Error diag for raising alerts.
        public static Double DiagGeneralWarnLvlRxError = 0.001;            // Warning level of the Rx Error diag.

        public static Double DiagGeneralErrLvlInvalidFrame = 10;           // Error level of the Invalid Frame diag for raising alerts.
        public static Double DiagGeneralWarnLvlInvalidFrame = 0.001;       // Warning level of the Invalid Frame diag.

        /// <summary>
        /// Unlike the two pairs above, this warning level is 100, so only a substantial count
        /// produces a warning here.
        /// </summary>
        public static Double DiagGeneralErrLvlProcUnitErr = 1000;          // Error level of the Proc Unit Error diag for raising alerts.
        public static Double DiagGeneralWarnLvlProcUnitErr = 100;       // Warning level of the Proc Unit Error diag.

        public static Boolean EnableDeviceDiagDiagnostic = false;			// Enable Device Diag output

        public static EMasterLogLevel MasterDebugMessageLevel = EMasterLogLevel.ESilent;	// LogLevel of the Master Kernel. Pay attention that outputs of Level ElTrace and higher can negatively affect the performance.
        public static ELogLevel GuiDebugMessageLevel = ELogLevel.EOff;	        // LogLevel of the Master UI. Pay attention that outputs regarding the NotificationMgr, the TimingTask and WorkerThread can negatively affect the performance.
        
        public static Boolean CompareEniOnProjectUpgrade = true;            // Defines if the eni from the project file should be compared to the eni freshly created in rasnet during project upgrade.
		
		/// <summary>
		/// Minutes between automatically generated capture files. 0 would remove the spacing this
		/// interval is meant to provide.
		/// </summary>
		public static UInt16 CaptureFileAutomaticInternalInMin = 5;				// Internal for the automatic generation of capture file to not flood the capture file with irrelevant information
        /// <summary>
        /// Comma-separated list of notification names, so individual entries must not contain
        /// commas.
        /// </summary>
        public static string CaptureFileAutomaticNotifications = AppStrings.ResourceStrings.N(); // Description of the notifications that trigger the automatic generation of capture file to not flood the capture file with irrelevant information different notifications split by comma
        /// <summary>
        /// Lower values are discouraged because of performance, as the existing note says.
        /// </summary>
        public static Int32 TimingTaskRas = 30;			                 // Cycle time of ras. Should not be choosen lower than this value, because of performance issues.
        public static UInt32 AmountOfBufferEntries = 500;                   // Amount of buffer entries in the ecax BufferMgr instance InputAndOutput

        public static bool DisableCheckIfRemoteServerIsUp = false;          // If set to true the master will not check if the remote server is up or not before connecting
        public static bool SelfTestDetectBadConnection = true;              // If enabled a self test will be started when Frame Loss is found after a failed connect.

        /// <summary>
        /// 60 to 1514 bytes covers the usual Ethernet frame range without FCS. SelfTestFrameSizeMax
        /// must stay at or above this minimum.
        /// </summary>
        public static UInt32 SelfTestFrameSizeMin = 60;                     // Minimum size [bytes] of the ethernet frame which is sent during the test. Default is 60.
        public static UInt32 SelfTestFrameSizeMax = 1514;                   // Maximum size [bytes] of the ethernet frame which is sent during the test. Default is 1514.
        /// <summary>
        /// The span 1514 - 60 = 1454 is not a multiple of 4, so stepping up from 60 passes 1512 and
        /// does not land exactly on 1514.
        /// </summary>
        public static UInt32 SelfTestFrameSizeStep = 4;                     // Step [bytes] by which the frame size is incrementing from minimum size to maximum size. Default is 4.
        /// <summary>
        /// 40000 / 4 = 10000, and the default AmountOfBufferEntries of 500 / 4 = 125. Keep both
        /// divisible by 4 when changing either.
        /// </summary>
        public static UInt32 SelfTestFrameCount = 40000;                    // Amount of frames which are sent per frame size. Choose number which is dividable by 4. If you change this you should also adapt AmountOfBufferEntries so that it's dividable by 4.
        public static bool StartWrapperTimingTask = true;                   // If disabled the timing task which runs the call of ras::tick() is not started.

        public static string FoeFolderPath;                                 // not relevant for MasterUnit

        public static bool AllowUnsecureRasServers = false;
        /// <summary>
        /// Read-only and internal, so these values cannot be changed through the public settings.
        /// </summary>
        internal static readonly  int InternalCountLimit = 35;
        internal static readonly int InternalCountStep = 3;

        /// <summary>
        /// When disabled RasNet will not store user name, machine name and date-time of the target system using DC UTC.
        /// This should improve boot-up time of the slave.
        /// Please note that currently multiple master instances are not supported.
        /// </summary>

        public static bool DisableStoringUserInformation = false;

        /// <summary>
        /// The list itself can only be replaced inside this class, but callers may add or remove
        /// rules in the shared instance.
        /// </summary>
        public static List<BlockedSlaveRule> BlockedSlaveRules { get; private set; }

        static EcDefaultSettings()
        {
            // Created in the static constructor so the list is never null when first accessed. It
            // starts empty, which means no slave is blocked.
            BlockedSlaveRules = new List<BlockedSlaveRule>();
        }
    }
}
