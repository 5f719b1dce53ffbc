/*
 * Message codes grouped by hundreds. EStatBase, EInfBase, EWrnBase and EErrBase mark blocks 100,
 * 200, 300 and 400, and each code sits in the block of its hundreds digit: 305 / 100 = 3 places
 * EWrnConfigFileFromOtherComputer among the warnings. Every value is written out, so adding a
 * member shifts no other member.
 */
namespace SeldaLor
{
    public enum SeldaLorCode
    {
        /// <summary>
        /// EUnknown is -1 rather than 0, so default(SeldaLorCode) is EDebug, not EUnknown.
        /// </summary>
        EUnknown = -1,
        EDebug = 0,
        EStatBase = 100,
        EStatUpdateDependenciesStarted = 101,
        EStatUpdateDependenciesStopped = 102,
        EStatOnVerifyDependencies = 103,
        /// <summary>
        /// Codes of the view and the suite (status); the core does not raise them.
        /// </summary>
        SettingMasterParameters = 104,
        ActionStartingMaster = 105,
        ActionStoppingMaster = 106,
        ActionSettingStatePreOp = 107,
        ActionSettingStateSafeOp = 108,
        ActionSettingStateOp = 109,
        InterfaceSettings = 110,
        /// <summary>
        /// No member is numbered 201; casting 201 yields a value whose ToString is the bare number.
        /// </summary>
        EInfBase = 200,
        EInfAllSlavesAreInOp = 202,
        EInfEthernetCableConnected = 203,
        EInfMasterStateChanged = 204,
        EInfScannedBus = 205,
        EInfSlaveRemoved = 206,
        EInfSlaveAdded = 207,
        EInfChangedTopology = 208,
        EInfUnableToHandleCoeOdType = 209,
        EInfConfigFileVersion = 210,
        EInfCoeDownload = 211,
        EInfCoeUpload = 212,
        EInfTrigger = 213,
        EInfFoeDownload = 214,
        EInfFoeUpload = 215,
        EInfAllSlavesArePresent = 216,
        /// <summary>
        /// Codes of the view and the suite (information); the core does not raise them.
        /// </summary>
        NetworkInfo = 217,
        EcFile = 218,
        EddFile = 219,
        TextFile = 220,
        AcpiFile = 221,
        SlaveInformation = 222,
        SdoInformation = 223,
        DcInformation = 224,
        MailboxInformation = 225,
        ConfigurationFinished = 226,
        EmergencyInformation = 227,
        EWrnBase = 300,
        EWrnBusMismatch = 301,
        EWrnMdpScanFailed = 302,
        EWrnPdoUploadFailed = 303,
        EWrnSlaveHasUnexpectedState = 304,
        EWrnConfigFileFromOtherComputer = 305,
        EWrnDeviceUsesOldEmiFile = 306,
        EWrnConfigFileFromOtherProductVersion = 307,
        EWrnLineCrossed = 308,
        EWrnLineCrossedUnsupported = 309,
        EWrnWrongMdpSlotNr = 310,
        EWrnMdpRegisterDoesNotExist = 311,
        EWrnVariableNotForced = 312,
        EWrnSlaveInvalidFrameDetected = 313,
        EWrnSlaveRxErrorDetected = 314,
        EWrnSlaveLostLinkDetected = 315,
        EWrnUnsecureRasServer = 316,
        /// <summary>
        /// Codes of the view and the suite (warnings); the core does not raise them.
        /// </summary>
        MainDialogEmiParserErrorImportPartial = 317,
        PositionDoesNotMatchAddress = 318,
        FmmuBitLenNoMatch = 319,
        FmmuBitDoesNotMatch = 320,
        MultiChannelLoggingWarning = 321,
        EErrBase = 400,
        EErrFailedToDetermineSlavePort = 401,
        EErrInvalidIpAddress = 402,
        EErrNoEsiModuleFoundInCache = 403,
        EErrCoeEmergency = 404,
        EErrCreateMailboxTransferBufferFailed = 405,
        EErrNotAllSlavesAreInOp = 406,
        EErrEthernetCableNotConnected = 407,
        EErrChangingTopologyFailed = 408,
        EErrInternal = 409,
        EErrInCompatibleConfigFileVersion = 410,
        /// <summary>
        /// No member takes 411 or 418; a cast from either number gives an unnamed value.
        /// </summary>
        EErrGenericMasterError = 412,
        EErrSlaveIsNotSupportedFromMaster = 413,
        EErrConvertingProjectFailed = 414,
        EErrUnconnectedSlaveFound = 415,
        EErrInvalidTopology = 416,
        EErrMaxNumberOfSlavesExceeded = 417,
        EErrFrameLoss = 419,
        /// <summary>
        /// Slave frame, receive and link faults appear twice, as warnings 313 to 315 and as errors
        /// 420 to 422, so the block a code falls in tells its severity.
        /// </summary>
        EErrSlaveInvalidFrameDetected = 420,
        EErrSlaveRxErrorDetected = 421,
        EErrSlaveLostLinkDetected = 422,
        EErrAtLeastOneSlaveIsLost = 423,
        /// <summary>
        /// Codes of the view and the suite (errors); the core does not raise them.
        /// </summary>
        MainDialogEmiFolderCheckError = 424,
        MainDialogEmiParserErrorImport = 425,
        InvalidCustomCycle = 426,
        IncorrectTaskType = 427
    }
}
