using System;
using System.Collections.Generic;

using System.IO;

using EcResources;
using EcResources.Logger;

using EcWrapperDotNet;
using EcEniEngine;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    /// <summary>
    /// Default settings for the library
    /// </summary>
	public class EcDefaultSettings 
		: global::EcEniEngine.EcEniEngineDefaults
	{
        /// <summary>
        /// The name of the "parent" XML file
        /// </summary>
        public const string CfgFileFirstName = "project";

        /// <summary>
        /// The suffix of the "parent" XML file (what comes after the file name), with "." (if any)
        /// </summary>
        public static string CfgFileExtension;

        /// <summary>
        /// The full file name of the "parent" XML file
        /// </summary>
		public static string CfgFileFullName
        {
            // For example, an extension of ".xml" gives "project.xml"; if the OEM value is null
            // the name is just "project".
            get { return EcDefaultSettings.CfgFileFirstName + CfgFileExtension; }
        }

		/// <summary>
		/// The product name
		/// </summary>
        public static string ProductName;

		// ---------------------internal development setting
        /// <summary>
        /// Internal setting used by developers
        /// </summary>
        public static bool SkipUpdateProcessData;
		/// <summary>
		/// (ms) How long does it take for the master to issuing a proecss data frame.
		/// </summary>
		public static int MasterUnitLocalCycleTime;
		/// <summary>
		/// (ms) Worker thread sleep time in local mode. This parameter should not change.
		/// </summary>
		public static int MasterUnitLocalWorkerSleepTimeMs;

		/// <summary>
		/// How long time the worker thread will sleep before continue the work. The worker thread will sleep to give the CPU a rest.
		/// If the device driver is extremely busy consider setting this to a higher value 
		/// if smooth CPU usage is important. Typical value is 300.
		/// </summary>
		public static int MasterUnitRemoteWorkerSleepTimeMs;

		/// <summary>
		/// Decide normal timing, when connection are runing normally exchange data between master and slave 
		/// each MasterUnitCycleTime*MasterUnitTimerNormalCount
		/// </summary>
		public static int MasterUnitTimerNormalCount;

		/// <summary>
		/// Decide lower timing, when connection is lost, will change to this timing
		/// </summary>
		public static int MasterUnitTimerSlowerCount;

		/// <summary>
		/// Decide lowest timing, when the master could not get PDI/BUS as long as it will -- if the data cable is not connected, tolerate longer delay
		/// before report data lost, so that the master will not generate an exception when the data cable is re-connected.
		/// </summary>
		public static int MasterUnitTimerSlowestCount;
		
		/// <summary>
		/// How long time to wait before the master assume the bus scan is a failure
		/// </summary>
		public static uint MasterUnitScanBusTimeout;
		/// <summary>
		/// How long time to wait before the master assume the mailbox request is a failure
		/// </summary>
		public static uint MasterUnitMailboxTimeout;
		/// <summary>
		/// How long time to wait before the state change request is assumed to be a failure
		/// </summary>
		public static uint MasterUnitStateChangeTimeout;
		/// <summary>
		/// How long time to wait before the register command is assumed to be a failure
		/// </summary>
		public static uint MasterUnitRegisterTimeout;
		/// <summary>
		/// How long time to wait for process Data to be delivered before the change slave state request is assumed to be a failure
		/// </summary>
		public static uint MasterUnitProcessDataTimeout;
		/// <summary>
		/// How long time to wait before the change slave state request is assumed to be a failure
		/// </summary>
		public static uint MasterUnitEepromTimeout;
		#region RAS extension
		// RAS extension settings
		/// <summary>
		/// How long time to wait before process data will be out of sync if no reply from slave.
		/// </summary>
		public static UInt32 MasterUnitRasCycleTime;
		/// <summary>
		/// How long time to wait before assuming a lost in communication due to all process data have not been refreshed within this time.
		/// </summary>
		public static UInt32 MasterUnitRasWatchDog;
		/// <summary>
		/// Inlimitation on how long time to wait before assuming a lost in communication due to all process data have not been refreshed within this time.
		/// </summary>
		public static UInt32 MasterUnitRasWdToLimit;
		#endregion
        // Diag settings
        /// <summary>
        /// If the number of lost links exceeds this limit an error will be generated
        /// </summary>
        public static uint DiagGeneralErrorLvlLostLink;
        /// <summary>
        /// If the number of lost links exceeds this limit an warning will be generated (Must be less than DiagGeneralErrorLvlLostLink)
        /// </summary>
        public static uint DiagGeneralWarningLvlLostLink;

        /// <summary>
        /// Rate RxError, fail pr second. If the rate of pdu errors is higher than this value, an error is triggered
        /// </summary>
        public static double DiagGeneralErrLvlRxError;

        /// <summary>
        /// Rate RxError, fail pr second. If the rate of pdu errors is higher than this value, a warning is triggered
        /// </summary>
        public static double DiagGeneralWarnLvlRxError;

        /// <summary>
        /// Rate InvalidFrameErrors, fail pr second
        /// </summary>
        public static double DiagGeneralErrLvlInvalidFrame;

        /// <summary>
        /// Rate InvalidFrameErrors, fail pr second
        /// </summary>
        public static double DiagGeneralWarnLvlInvalidFrame;

        /// <summary>
        /// If a process unit is stopped more than X number of times per second the library will generate an error
        /// </summary>
        public static double DiagGeneralErrLvlProcUnitErr;

        /// <summary>
        /// If a process unit is stopped more than X number of times per second the library will generate an warning
        /// </summary>
        public static double DiagGeneralWarnLvlProcUnitErr;

		#region Config file
        /// <summary>
        /// File version used for config file to be saved.      
        /// </summary>
		public static readonly int CfgFileVersionCurrent;
		#endregion

        /// <summary>
        /// A blacklist of products that should not be supported
        /// </summary>
        public class BlockedSlaveRule
        {
            /// <summary>
            /// The possible ways to blacklist the slaves
            /// </summary>
            public enum EType
            {
                /// <summary>
                /// Blacklist on the basis of vendor id and product code
                /// </summary>
                EVendorIdAndProductCode,
            };

            /// <summary>
            /// What method to use when generating the blacklist
            /// </summary>
            public EType Type
            {
                get { return _type; }
                set { _type = value; }
            }
            private EType _type;

            /// <summary>
            /// What data to use when generating the blacklist
            /// </summary>
            public object[] Data
            {
                get { return _data; }
                set { _data = value; }
            }
            private object[] _data;
        }

        /// <summary>
        /// A list of all products that should not be supported
        /// </summary>
        public static List<BlockedSlaveRule> BlockedSlaveRules
        {
            get { return _blockedSlaveRules; }
            private set { _blockedSlaveRules = value; }
        }
        private static List<BlockedSlaveRule> _blockedSlaveRules;

        static EcDefaultSettings()
        {
            // These come from OEM data, so the file extension and product name depend on the OEM
            // configuration in use and are set once, when the class is first used.
            CfgFileExtension = EcOemDataManager.Instance.Get(AppStrings.ResourceStrings.Hp());
            ProductName = EcOemDataManager.Instance.Get(AppStrings.ResourceStrings.Hq());

            #region Master unit settings
            MasterUnitLocalCycleTime = 1;
            MasterUnitLocalWorkerSleepTimeMs = 100;
            // Typical value per the field's comment; local mode uses 100 ms.
            MasterUnitRemoteWorkerSleepTimeMs = 300;
            MasterUnitTimerNormalCount = 4;
            // Derived from the normal count: 4*5 = 20 cycles while the connection is lost, and
            // 4*30 = 120 cycles when the bus is unavailable. Changing the normal count scales
            // both.
            MasterUnitTimerSlowerCount = MasterUnitTimerNormalCount * 5;
            MasterUnitTimerSlowestCount = MasterUnitTimerNormalCount * 30;
            // The timeouts are taken as milliseconds: 5 s for bus scan, mailbox and state change,
            // 3 s for register and EEPROM, and 1 s for process data.
            MasterUnitScanBusTimeout = 5000;
            MasterUnitMailboxTimeout = 5000;
            MasterUnitStateChangeTimeout = 5000;
            MasterUnitRegisterTimeout = 3000;
            MasterUnitProcessDataTimeout = 1000;
            MasterUnitEepromTimeout = 3000;
            #endregion
            #region Diagnostic settings
            DiagGeneralErrorLvlLostLink = 10;
            // The warning level must stay below the error level (1 < 10), as the field's
            // documentation requires.
            DiagGeneralWarningLvlLostLink = 1;

            DiagGeneralErrLvlRxError = 10;
            // Rates are failures per second; 0.001 means one error in about 1000 s already warns,
            // while 10 per second is an error.
            DiagGeneralWarnLvlRxError = 0.001;

            DiagGeneralErrLvlInvalidFrame = 10;
            DiagGeneralWarnLvlInvalidFrame = 0.001;

            // A process unit stopped more than 100 times per second warns, and more than 1000
            // times per second is an error.
            DiagGeneralErrLvlProcUnitErr = 1000;
            DiagGeneralWarnLvlProcUnitErr = 100;
            #endregion

            #region Config
            // The config file version written on save; being readonly, it can only be assigned
            // here in the static constructor.
            CfgFileVersionCurrent = 10;
			#endregion

            #region Blocked slaves

            // Starts empty; no slaves are blocked by default.
            BlockedSlaveRules = new List<BlockedSlaveRule>();

            #endregion
        }
	}
}
