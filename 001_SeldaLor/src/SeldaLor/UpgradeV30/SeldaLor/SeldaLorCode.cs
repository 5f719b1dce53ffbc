/*
 * Message codes in hundred blocks, from 100 (status) to 400 (error), as a separate type in
 * namespace SeldaLor.UpgradeV30.SeldaLor, with warning 1591 disabled for the file.
 */
#pragma warning disable 1591

namespace SeldaLor.UpgradeV30.SeldaLor
{
    public enum SeldaLorCode
    {
        /// <summary>
        /// With no -1 member, EDebug at 0 is this enum's default.
        /// </summary>
        EDebug = 0,
        EStatBase = 100,
        EStatUpdateDependenciesStarted = 101,
        EStatUpdateDependenciesStopped = 102,
        EStatOnVerifyDependencies = 103,
        /// <summary>
        /// 200 is followed by 202; 201 has no name here.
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
        /// 411 is skipped between EErrInCompatibleConfigFileVersion and EErrGenericMasterError.
        /// </summary>
        EErrGenericMasterError = 412,
        EErrSlaveIsNotSupportedFromMaster = 413,
        EErrConvertingProjectFailed = 414,
        EErrUnconnectedSlaveFound = 415,
        EErrInvalidTopology = 416,
        EErrMaxNumberOfSlavesExceeded = 417,
        /// <summary>
        /// 418 is named only here; SeldaLor.SeldaLorCode has no member for 418, so an integer cast
        /// from this value gives an unnamed code there.
        /// </summary>
        EErrInvalidSlaveAddress = 418,
    }
}
