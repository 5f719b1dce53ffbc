// Stand-in for the enumerations of the .NET wrapper of the native EtherCAT master (EcWrapperDotNet).
// Members are the ones the callers name; numbers follow the callers where they compare or cast them,
// EtherCAT's own codes where a value is defined by the bus (states, CoE data types, list types),
// and are plain otherwise. Where the callers spell one member two ways, the second name is an alias.
// Their underlying type is uint, as the snapshot writer (EcCaptureFile) stores wrapper enums.
namespace EcWrapperDotNet
{
    public enum DN_EC_T_STATE : uint
    {
        eEcatState_UNKNOWN = 0,
        eEcatState_INIT = 1,
        eEcatState_PREOP = 2,
        eEcatState_BOOTSTRAP = 3,
        eEcatState_SAFEOP = 4,
        eEcatState_OP = 8,
        UNKNOWN = eEcatState_UNKNOWN,
        PREOP = eEcatState_PREOP,
        OP = eEcatState_OP
    }

    public enum DN_NotifyType : uint
    {
        Notify = 0
    }

    public enum DN_NotifyCode : uint
    {
        STATECHANGED = 0x1,
        State = STATECHANGED,
        ETH_LINK_CONNECTED = 0x2,
        ETH_LINK_NOT_CONNECTED = 0x3,
        SLAVE_INITCMD_RESPONSE_ERROR = 0x4,
        STATUS_SLAVE_ERROR = 0x5,
        DC_SLV_SYNC = 0x6,
        DCM_SYNC = 0x7,
        DN_ERR = 0x8,
        DN_MBX_STATE_CHANGED = 0x9,
        DN_TGT_RECORDER_TRIG_STATE_CHANGED = 0xA,
        DN_DRV_SLAVE_STATE_CHANGED = 0xB,
        DN_BPS_SLAVE_STATE_CHANGED = 0xC,
        DN_TGT_SLAVE_SCAN_STATE_CHANGED = 0xD,
        DN_DRV_NOTIFIER_STATE_CHANGED = 0xE,
        DN_TGT_SCAN_STATE_CHANGED = 0xF,
        SLAVE_STATECHANGED = 0x15,
        SLAVE_PRESENCE = 0x65,
        VoltagePresenceChanged = SLAVE_PRESENCE,
        CYCCMD_WKC_ERROR = 0x10001,
        eEcNotification_CYCCMD_WKC_ERROR = CYCCMD_WKC_ERROR,
        FRAME_RESPONSE_ERROR = 0x1000A,
        MasterRedLineOk = 0x10011,
        SLAVE_ERROR_STATUS_INFO = 0x10014,
        PDIWATCHDOG = 0x1001E,
        SLAVE_UNEXPECTED_STATE = 0x10020,
        BAD_CONNECTION = 0x1002A,
        SCANBUS = 0x30001,
        ScanBusStatus = SCANBUS,
        SlaveIdentificationMismatch = 0x30002
    }

    /// <summary>
    /// No members are defined here, so every value is unnamed; the wrapper's own enumeration names
    /// its codes.
    /// </summary>
    public enum DN_RasNotifyCode : uint
    {
    }

    public enum DN_EC_LOG_TYPE : uint
    {
    }

    public enum DN_EC_LOG_LEVEL : uint
    {
        eEcLogLevel_Silent,
        eEcLogLevel_Any,
        eEcLogLevel_Critical,
        eEcLogLevel_Error,
        eEcLogLevel_Warning,
        eEcLogLevel_Info,
        eEcLogLevel_InfoApi,
        eEcLogLevel_Verbose,
        eEcLogLevel_VerboseCyc
    }

    public enum DN_EC_T_CNF_TYPE : uint
    {
        eCnfType_Data,
        eCnfType_Datadiag,
        eCnfType_GenPreopENI
    }

    /// <summary>CoE SDO information list types.</summary>
    public enum DN_EC_T_COE_ODLIST_TYPE : uint
    {
        eODListType_Lengths = 0,
        eODListType_ALL = 1,
        ALL = eODListType_ALL
    }

    /// <summary>CoE data type indices.</summary>
    public enum DN_EC_T_DEFTYPE : uint
    {
        ECT_DEFTYPE_UNKNOWN = 0x0000,
        ECT_DEFTYPE_BOOLEAN = 0x0001,
        ECT_DEFTYPE_INTEGER8 = 0x0002,
        ECT_DEFTYPE_INTEGER16 = 0x0003,
        ECT_DEFTYPE_INTEGER32 = 0x0004,
        ECT_DEFTYPE_UNSIGNED8 = 0x0005,
        ECT_DEFTYPE_UNSIGNED16 = 0x0006,
        ECT_DEFTYPE_UNSIGNED32 = 0x0007,
        ECT_DEFTYPE_REAL32 = 0x0008,
        ECT_DEFTYPE_VARSTRING = 0x0009,
        ECT_DEFTYPE_OCTETSTRING = 0x000A,
        ECT_DEFTYPE_UNICODE_STRING = 0x000B,
        ECT_DEFTYPE_TIME_OF_DAY = 0x000C,
        ECT_DEFTYPE_TIME_DIFFERENCE = 0x000D,
        ECT_DEFTYPE_INTEGER24 = 0x0010,
        ECT_DEFTYPE_REAL64 = 0x0011,
        ECT_DEFTYPE_INTEGER40 = 0x0012,
        ECT_DEFTYPE_INTEGER48 = 0x0013,
        ECT_DEFTYPE_INTEGER56 = 0x0014,
        ECT_DEFTYPE_INTEGER64 = 0x0015,
        ECT_DEFTYPE_UNSIGNED24 = 0x0016,
        ECT_DEFTYPE_UNSIGNED40 = 0x0018,
        ECT_DEFTYPE_UNSIGNED48 = 0x0019,
        ECT_DEFTYPE_UNSIGNED56 = 0x001A,
        ECT_DEFTYPE_UNSIGNED64 = 0x001B,
        ECT_DEFTYPE_BYTE = 0x001E,
        ECT_DEFTYPE_WORD = 0x001F,
        ECT_DEFTYPE_DWORD = 0x0020,
        ECT_DEFTYPE_BITARR8 = 0x002D,
        ECT_DEFTYPE_BITARR16 = 0x002E,
        ECT_DEFTYPE_BITARR32 = 0x002F,
        ECT_DEFTYPE_BIT1 = 0x0030,
        ECT_DEFTYPE_BIT2 = 0x0031,
        ECT_DEFTYPE_BIT3 = 0x0032,
        ECT_DEFTYPE_BIT4 = 0x0033,
        ECT_DEFTYPE_BIT5 = 0x0034,
        ECT_DEFTYPE_BIT6 = 0x0035,
        ECT_DEFTYPE_BIT7 = 0x0036,
        ECT_DEFTYPE_BIT8 = 0x0037,
        ECT_DEFTYPE_BIT9 = 0x0038,
        ECT_DEFTYPE_BIT10 = 0x0039,
        ECT_DEFTYPE_BIT11 = 0x003A,
        ECT_DEFTYPE_BIT12 = 0x003B,
        ECT_DEFTYPE_BIT13 = 0x003C,
        ECT_DEFTYPE_BIT14 = 0x003D,
        ECT_DEFTYPE_BIT15 = 0x003E,
        ECT_DEFTYPE_BIT16 = 0x003F,
        ECT_DEFTYPE_ARRAY_OF_INT = 0x0260,
        ECT_DEFTYPE_ARRAY_OF_SINT = 0x0261,
        ECT_DEFTYPE_ARRAY_OF_DINT = 0x0262,
        ECT_DEFTYPE_ARRAY_OF_UDINT = 0x0263
    }

    public enum DN_EC_T_DCM_MODE : uint
    {
        eDcmMode_Off,
        eDcmMode_BusShift,
        eDcmMode_MasterRefClock
    }

    public enum DN_EC_T_MBXTFER_TYPE : uint
    {
        COE_DOWNLOAD = 0,
        COE_UPLOAD = 1,
        FOE_UPLOAD = 2,
        FOE_DOWNLOAD = 3,
        FOE_UPLOAD_REQ = 4,
        EMERGENCY = 5,
        FOE_DOWNLOAD_REQ = 6
    }

    public enum DN_EC_T_MBXTFER_STATUS : uint
    {
        TFERSTATUS_PENDING
    }

    public enum DN_EC_T_USER_JOB : uint
    {
        eUsrJob_SendAllCycFrames
    }

    public enum DN_EC_T_ETHERNET_TAP_TYPE : uint
    {
    }

    public enum DN_EC_T_PACKETCAPTURE_STATUS : uint
    {
    }

    public enum DN_ESC_SII_REG : uint
    {
    }

    public enum ELinkType : uint
    {
        eLinkType_DEFAULT,
        NDIS,
        DN_eLinkType_UDP,
        SOCKRAW,
        WINPCAP,
        INTEL_GBE,
        I8255X,
        eLinkType_SIMULATOR,
        eLinkType_LFP,
        eLinkType_PCAP,
        eLinkType_USB,
        eLinkType_TCPRECYCLE,
        eLinkType_TCPSENDER
    }

    public enum ELinkMode : uint
    {
        POLLING,
        ELink_Polling = POLLING
    }

    /// <summary>The four ports of an EtherCAT slave controller, in register order.</summary>
    public enum EEscPort : uint
    {
        PORT_A = 0,
        PORT_B = 1,
        PORT_C = 2,
        PORT_D = 3
    }
}
