/*
 * Message codes in blocks 100, 200, 300 and 400, declared as their own type in namespace
 * SeldaLor.UpgradeV30.SeldaLor.UpgradeV15 and ending at 413, with warning 1591 disabled for the
 * file.
 */
#pragma warning disable 1591

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    public enum SeldaLorCode
    {
        EDebug = 0,
        EStatBase = 100,
        EStatUpdateDependenciesStarted = 101,
        EStatUpdateDependenciesStopped = 102,
        EStatOnVerifyDependencies = 103,
        EInfBase = 200,
        /// <summary>
        /// Unlike the other two SeldaLorCode enums, this one names 201.
        /// </summary>
        EInfSavedPerfFile = 201,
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
        /// <summary>
        /// 310 is EWrnConfigFileContainsLegacySlaves here but EWrnWrongMdpSlotNr in the other two
        /// SeldaLorCode enums, so a numeric cast changes its meaning.
        /// </summary>
        EWrnConfigFileContainsLegacySlaves = 310,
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
        /// Among the three SeldaLorCode enums, only this one names 411.
        /// </summary>
        EErrProtocolIsNotSupportedFromMaster = 411,
        EErrGenericMasterError = 412,
        EErrSlaveIsNotSupportedFromMaster = 413,
    }
}
