// Stand-in for the data classes (DN_*) of the .NET wrapper of the native EtherCAT master (EcWrapperDotNet).
// Each holds the fields its callers read or fill, as public fields with a parameterless constructor,
// so that the capture files can serialize them; memory addresses are left out of the files.
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace EcWrapperDotNet
{
    public class DN_EC_T_LINK_PARMS
    {
        public ELinkType eLinkType;
        public ELinkMode eLinkMode;
        public uint dwInstance;
        public DN_EC_T_LINK_PARMS_DEFAULT oDefault;
        public DN_EC_T_LINK_PARMS_NDIS oNdis;
        public DN_EC_T_LINK_PARMS_UDP oUdp;
        public DN_EC_T_LINK_PARMS_SOCKRAW oSockRaw;
        public DN_EC_T_LINK_PARMS_WINPCAP oWinPcap;
        public DN_EC_T_LINK_PARMS_INTELGBE oIntelGbe;
        public DN_EC_T_LINK_PARMS_SIMULATOR oSimulator;
    }

    /// <summary>
    /// Holds no fields in this stub, while the wrapper's class carries the settings of its link
    /// type.
    /// </summary>
    public class DN_EC_T_LINK_PARMS_DEFAULT
    {
    }

    public class DN_EC_T_LINK_PARMS_INTELGBE
    {
    }

    public class DN_EC_T_LINK_PARMS_NDIS
    {
        public string szAdapterName;
        public bool bDisablePromiscuousMode;
    }

    public class DN_EC_T_LINK_PARMS_UDP
    {
        public string szAdapterName;
    }

    public class DN_EC_T_LINK_PARMS_SOCKRAW
    {
        public string szAdapterName;
    }

    public class DN_EC_T_LINK_PARMS_WINPCAP
    {
        public string szAdapterId;
    }

    public class DN_EC_T_LINK_PARMS_SIMULATOR
    {
        public bool bDisableProcessDataImage;
        public bool bJobsExecutedByApp;
        public ulong qwOemKey;
        public bool bStartRasServer;
        public bool bConnectHcGroups;
        public ushort wRasServerPort;
        public uint dwRasPriority;
        public string szLicenseKey;
        public uint dwBusCycleTimeUsec;
        public string szEniFilename;
        public DN_EC_T_PERF_MEAS_INTERNAL_PARMS PerfMeasInternalParms;
    }

    public class DN_EC_T_PERF_MEAS_INTERNAL_PARMS
    {
        public bool bEnabled;
        public DN_EC_T_PERF_MEAS_HISTOGRAM_PARMS HistogramParms;
    }

    public class DN_EC_T_PERF_MEAS_HISTOGRAM_PARMS
    {
        public uint dwBinCount;
        public ulong qwMinTicks;
        public ulong qwMaxTicks;
    }

    public class DN_EC_T_INIT_MASTER_PARMS
    {
        public uint dwSignature;
        public uint dwMaxBusSlaves;
        public uint dwBusCycleTimeUsec;
        public uint dwMaxAcycFramesQueued;
        public uint dwAdditionalEoEEndpoints;
        public uint dwEcatCmdMaxRetries;
        public uint dwEcatCmdTimeout;
        public uint dwEoETimeout;
        public uint dwFoEBusyTimeout;
        public uint dwMaxS2SMbxSize;
        public uint dwMaxQueuedS2SMbxTfer;
        public uint dwMaxAcycBytesPerCycle;
        public uint dwMaxAcycFramesPerCycle;
        public uint dwMaxAcycCmdsPerCycle;
        public DN_EC_LOG_LEVEL dwLogLevel;
        public DN_EC_T_LINK_PARMS oLinkParms;
        public DN_EC_T_PERF_MEAS_INTERNAL_PARMS PerfMeasInternalParms;
    }

    public class DN_EC_T_INITRASPARAMS
    {
        public byte[] abyIpAddr;
        public ushort wPort;
        public ulong qwOemKey;
        public uint dwCycleTime;
        public uint dwWatchDog;
        public uint dwCommunicationTimeout;
        public DN_EC_LOG_LEVEL dwLogLevel;
    }

    public class DN_EC_T_INIT_MBXGATEWAY_PARMS
    {
        public byte[] abyIpAddr;
        public ushort wPort;
        public DN_EC_LOG_LEVEL dwLogLevel;
    }

    public class DN_EC_T_SIMULATOR_INIT_PARMS
    {
    }

    public class DN_EC_T_WORKER_THREAD_PARMS
    {
        public uint dwPrio;
    }

    public class DN_EC_T_MONITOR_INIT_PARMS
    {
        public DN_EC_T_ETHERNET_TAP_TYPE eEthTapType;
        public uint dwBusCycleTimeUsec;
        public DN_EC_LOG_LEVEL dwLogLevel;
        public DN_EC_T_LINK_PARMS oLinkParms;
        public uint dwBacktraceFrames;
        public uint dwCommunicationTimeoutMsec;
        public DN_EC_T_WORKER_THREAD_PARMS WorkerThreadParms;
        public string szFileStoragePath;
    }

    public class DN_EC_T_MONITOR_STATUS
    {
        public bool bNextCyclicEntryReceived;
    }

    public class DN_EC_T_DAQ_INIT_PARMS
    {
        public uint dwMasterInstanceId;
        public uint dwBusCycleTimeUsec;
        public DN_EC_LOG_LEVEL dwLogLevel;
    }

    public class DN_EC_T_DAQ_REC_STATISTIC
    {
        public bool bStarted;
        public ulong qwCycles;
        public uint dwTriggers;
    }

    public class DN_EC_T_DAQ_MEMORY_INFO
    {
    }

    public class DN_EC_T_DAQ_MEMORY_VARIABLE
    {
    }

    public class DN_EC_T_DCM_CONFIG
    {
        public DN_EC_T_DCM_MODE eMode;
        public DN_EC_T_DCM_CONFIG_MASTERREFCLOCK MasterRefClock;
    }

    public class DN_EC_T_DCM_CONFIG_MASTERREFCLOCK
    {
        [XmlIgnore]
        public IntPtr pGetHostTimeContext;
    }

    public class DN_EC_T_CYC_CONFIG_DESC
    {
        public uint dwTaskId;
        public uint dwCycleTime;
    }

    public class DN_EC_T_REGISTERRESULTS
    {
        public uint dwClntId;
        [XmlIgnore]
        public IntPtr pbyPDIn;
        public uint dwPDInSize;
        [XmlIgnore]
        public IntPtr pbyPDOut;
        public uint dwPDOutSize;
    }

    public class DN_EC_T_PACKETCAPTURE_PARMS
    {
        public string szFileName;
        public bool bReadMultipleFiles;
        public uint dwRingBufferFileCnt;
        public uint dwMaxFrameCnt;
        public uint dwMaxFileSize;
    }

    public class DN_EC_T_PACKETCAPTURE_INFO
    {
        public DN_EC_T_PACKETCAPTURE_STATUS eStatus;
        public ulong qwFileSize;
        public ulong qwBytesProcessed;
        public ulong qwFrameNumberCur;
        public uint dwCyclesProcessed;
    }

    public class DN_EC_T_SELFTESTSCAN_PARMS
    {
        public uint dwTimeout;
        public uint dwFrameCount;
        public uint dwFrameSizeMin;
        public uint dwFrameSizeMax;
        public uint dwFrameSizeStep;
        public bool bDetectBadConnections;
    }

    public class DN_EC_T_SB_STATUS_NTFY_DESC
    {
        public uint dwResultCode;
        public uint dwSlaveCount;
    }

    public class DN_EC_T_SB_MISMATCH_DESC
    {
        public ushort wPrevFixedAddress;
        public ushort wPrevAIncAddress;
        public ushort wPrevPort;
        public uint dwBusVendorId;
        public uint dwBusProdCode;
        public uint dwBusRevisionNo;
        public uint dwCfgVendorId;
        public uint dwCfgProdCode;
        public uint dwCfgRevisionNo;
    }

    public class DN_EC_T_STATECHANGE
    {
        public DN_EC_T_STATE oldState;
        public DN_EC_T_STATE newState;
    }

    public class DN_EC_T_SLAVE_PROP
    {
        public ushort wStationAddress;
        public ushort wAutoIncAddr;
        public string achName;
    }

    public class DN_EC_T_SLAVE_STATECHANGED_NTFY_DESC
    {
        public DN_EC_T_SLAVE_PROP SlaveProp;
        public DN_EC_T_STATE newState;
    }

    public class DN_EC_T_SLAVE_UNEXPECTED_STATE_DESC
    {
        public DN_EC_T_SLAVE_PROP SlaveProp;
        public DN_EC_T_STATE curState;
        public DN_EC_T_STATE expState;
    }

    public class DN_EC_T_SLAVE_ERROR_INFO_DESC
    {
        public DN_EC_T_SLAVE_PROP SlaveProp;
        public ushort wStatus;
        public ushort wStatusCode;
    }

    public class DN_EC_T_PDIWATCHDOG_DESC
    {
        public DN_EC_T_SLAVE_PROP SlaveProp;
    }

    public class DN_EC_T_FRAMELOSS_AFTER_SLAVE_NTFY_DESC
    {
        public DN_EC_T_SLAVE_PROP SlaveProp;
        public ushort wPort;
    }

    public class DN_EC_T_BAD_CONNECTION_NTFY_DESC
    {
        public DN_EC_T_SLAVE_PROP SlavePropParent;
        public ushort wPortAtParent;
        public DN_EC_T_SLAVE_PROP SlavePropChild;
        public ushort wPortAtChild;
    }

    public class DN_EC_T_SLAVE_PRESENCE_NTFY_DESC
    {
        public ushort wStationAddress;
        public byte bPresent;
    }

    public class DN_EC_T_FRAME_RSPERR_DESC
    {
        public uint dwTaskId;
        public uint EErrorType;
    }

    public class DN_ECMASTERRAS_T_CONNOTIFYDESC
    {
        public uint dwCause;
    }

    public class DN_EC_T_MBOXRCV
    {
        public DN_EC_T_MBXTFER_TYPE eMbxTferType;
        public DN_EC_T_MBXTFER_STATUS eTferStatus;
        public uint dwErrorCode;
        public byte[] MbxTferData;
        public object MbxData;
    }

    public class DN_EC_T_MBX_DATA_COE
    {
        public ushort wStationAddress;
        public ushort wIndex;
        public byte bySubIndex;
    }

    public class DN_EC_T_MBX_DATA_FOE
    {
        public ushort wStationAddress;
        public uint dwTransferredBytes;
        public uint dwFileSize;
    }

    public class DN_EC_T_MBX_DATA_FOE_REQ
    {
        public ushort wStationAddress;
        public string szFileName;
    }

    public class DN_EC_T_COE_EMERGENCY
    {
        public ushort wStationAddress;
        public ushort wErrorCode;
        public byte byErrorRegister;
        public byte[] abyData;
    }

    public class DN_EC_T_GET_SLAVE_INFO
    {
        public uint dwSlaveId;
        public ushort wPhysAddress;
        public ushort wCfgPhyAddress;
        public uint[] aPortSlaveIds;
    }

    public class DN_EC_T_CFG_SLAVE_INFO
    {
        public uint dwSlaveId;
        public string abyDeviceName;
        public ushort wStationAddress;
        public ushort wIdentifyData;
        public byte byPortDescriptor;
        public bool bIsPresent;
        public ushort wPrevStationAddress;
        public ushort wPrevPort;
    }

    public class DN_EC_T_BUS_SLAVE_INFO
    {
        public uint dwSlaveId;
        public uint[] adwPortSlaveIds;
        public ushort wDlStatus;
        public byte byPortDescriptor;
        public bool bLineCrossed;
        public ushort wStationAddress;
        public ushort wAliasAddress;
        public ushort wAutoIncAddress;
        public ushort wIdentifyData;
        public uint dwSystemTimeDifference;
    }

    public class DN_EC_T_PROCESS_VAR_INFO
    {
        public string szName;
        public ushort wDataType;
        public bool bIsInputData;
        public int nBitSize;
        public int nBitOffs;
    }

    public class DN_EC_T_PROCESS_VAR_INFO_EX
    {
        public string szName;
        public ushort wDataType;
        public bool bIsInputData;
        public int nBitSize;
        public int nBitOffs;
        public ushort wIndex;
        public ushort wSubIndex;
        public ushort wPdoIndex;
    }

    public class DN_EC_T_SLVSTATISTICS_DESC
    {
        public byte[] abyInvalidFrameCnt;
        public byte[] abyRxErrorCnt;
        public byte[] abyFwdRxErrorCnt;
        public byte[] abyLostLinkCnt;
        public byte byProcessingUnitErrorCnt;
        public byte byPdiErrorCnt;
        public ushort wAlStatusCode;
        public ulong qwReadTime;
        public ulong qwChangeTime;
    }

    public class DN_EC_T_AOE_NETID
    {
        public byte[] aby;
    }

    public class DN_ETHERNET_ADDRESS
    {
        public byte[] b;
    }

    public class DN_EC_T_MASTER_INFO
    {
        public uint dwMasterVersion;
        public uint dwMasterVersionType;
    }

    public class DN_EC_T_PERF_MEAS_INFO
    {
        public string szName;
        public ulong qwFrequency;
        public uint dwBinCountHistogram;
    }

    public class DN_EC_T_PERF_MEAS_VAL
    {
        public ulong qwCurrTicks;
        public ulong qwMinTicks;
        public ulong qwMaxTicks;
        public ulong qwAvgTicks;
    }

    public class DN_EC_T_PERF_MEAS_HISTOGRAM
    {
        public uint dwBinCount;
        public uint[] aBinsObj;
        public ulong qwMinTicks;
        public ulong qwMaxTicks;
    }

    public class DN_EC_T_COE_OBDESC
    {
        public ushort wObIndex;
        public ushort wDataType;
        public byte byObjCode;
        public byte byObjCategory;
        public byte byMaxNumSubIndex;
        public string pchObName;
    }

    public class DN_EC_T_COE_ENTRYDESC
    {
        public ushort wObIndex;
        public byte byObSubIndex;
        public byte byValueInfo;
        public ushort wDataType;
        public ushort wBitLen;
        public byte byObAccess;
        public bool bRxPdoMapping;
        public bool bTxPdoMapping;
        public bool bObCanBeUsedForBackup;
        public bool bObCanBeUsedForSettings;
        public uint dwUnitType;
        public string szObName;
    }

    /// <summary>
    /// Master object 0x2001 as it travels in an SDO upload: a fixed layout, read back with
    /// CEcWrapperDotNet.CreateObjectFromBytes. The flags are 0 or 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DN_EC_T_COE_OBJ2001
    {
        public uint dwMasterState;
        public uint dwLinkUp;
        public uint dwDCInSync;
        public uint dwBusScanMatch;
        public uint dwSlaveInReqState;
    }

    public class DN_EC_T_COE_OBJ2001_DESC
    {
        public DN_EC_T_STATE masterState;
        public bool bLinkUp;
        public bool bDCInSync;
        public bool bBusScanMatch;
        public bool bSlaveInReqState;

        public static DN_EC_T_COE_OBJ2001_DESC Create(DN_EC_T_COE_OBJ2001 obj)
        {
            return new DN_EC_T_COE_OBJ2001_DESC
            {
                masterState = (DN_EC_T_STATE)obj.dwMasterState,
                bLinkUp = obj.dwLinkUp != 0,
                bDCInSync = obj.dwDCInSync != 0,
                bBusScanMatch = obj.dwBusScanMatch != 0,
                bSlaveInReqState = obj.dwSlaveInReqState != 0
            };
        }
    }

    /// <summary>Master object 0x2002: bus diagnosis counters.</summary>
    public class DN_EC_T_OBJ2002
    {
        public uint dwCRC32ConfigCheckSum;
        public uint dwNumSlavesFound;
        public uint dwNumDCSlavesFound;
        public uint dwNumCfgSlaves;
        public uint dwNumMbxSlaves;
        public uint dwTXFrames;
        public uint dwLostFrames;
        public uint dwCyclicFrames;
        public uint dwAcyclicFrames;
    }

    /// <summary>Master object 0x2020: master parameters.</summary>
    public class DN_EC_T_OBJ2020
    {
        public uint dwBusCycleTimeUsec;
    }

    /// <summary>Master object 0x2200: bus load.</summary>
    public class DN_EC_T_OBJ2200
    {
        public uint dwBytesPerSecondAct;
        public uint dwBytesPerSecondMin;
        public uint dwBytesPerSecondMax;
        public uint dwBytesPerCycleAct;
        public uint dwBytesPerCycleMin;
        public uint dwBytesPerCycleMax;
    }

    /// <summary>Master objects 0x3000 + n: slave configuration and state.</summary>
    public class DN_EC_T_OBJ3XXX
    {
        public bool bEntryValid;
        public uint dwVendorID;
        public uint dwProductCode;
        public uint dwRevisionNo;
        public string szDeviceName;
        public ushort wPhysAddr;
        public ushort wConfigPhysAddr;
        public byte byPortDescriptor;
        public ushort wMbxSupportedProtocols;
        public bool bMailboxSupport;
        public bool bDCSupport;
        public bool bSyncPulseActive;
        public uint dwDCSync0Period;
        public uint dwDCSync1Period;
        public bool bSlaveIsPresent;
        public uint dwHotConnectGroupId;
        public uint dwCurState;
        public uint dwReqState;
        public uint dwErrorCode;
        public ushort wRxErrorCounter0;
        public ushort wRxErrorCounter1;
        public ushort wRxErrorCounter2;
        public ushort wRxErrorCounter3;
        public byte byFwdRxErrorCounter0;
        public byte byFwdRxErrorCounter1;
        public byte byFwdRxErrorCounter2;
        public byte byFwdRxErrorCounter3;
        public byte byEcatProcUnitErrorCounter;
        public byte byPDIErrorCounter;
        public byte byLostLinkCounter0;
        public byte byLostLinkCounter1;
        public byte byLostLinkCounter2;
        public byte byLostLinkCounter3;
    }

    /// <summary>Master objects 0x8000 + n: configured slaves.</summary>
    public class DN_EC_T_OBJ8XXX
    {
        public ushort wFixedStationAddr;
        public string szName;
        public uint dwVendorID;
        public uint dwProductCode;
        public uint dwRevision;
        public uint dwSerial;
    }

    /// <summary>Master objects 0x9000 + n: slaves found on the bus.</summary>
    public class DN_EC_T_OBJ9XXX
    {
        public ushort wFixedStationAddr;
        public uint dwVendorID;
        public uint dwProductCode;
        public uint dwRevision;
        public uint dwSerial;
        public ushort wDLStatus;
    }

    /// <summary>Master objects 0xA000 + n: slave diagnosis.</summary>
    public class DN_EC_T_OBJAXXX
    {
        public ushort wALStatus;
        public ushort wALControl;
    }

    /// <summary>Master object 0xF000: number of configured and found slaves.</summary>
    public class DN_EC_T_OBJF000
    {
        public uint dwGeneralCfg;
        public uint dwGeneralInfo;
    }
}
