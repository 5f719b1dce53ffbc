using EcResources;
using EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// some extension methods to handle EcNotifications as string and LogMsg
    /// </summary>
    public static class SeldaLorCodeHelper
    {
        /// <summary>
        /// returns the provided notificaiton as string with information like the notification logmsg, protocol code in hex format...
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string GetName(this SeldaLorCode input)
        {
            // Placeholder tokens in the raw text are replaced by the default slave and master
            // names. Two distinct tokens map to each name.
            string result = input.GetRawName();
            // Replace swaps every occurrence, not just the first. A text without a token is
            // returned unchanged.
            result = result.Replace(AppStrings.ResourceStrings.HR(), EcEniEngine.EcEniEngineDefaults.DefaultSlaveName);
            result = result.Replace(AppStrings.ResourceStrings.Hr(), EcEniEngine.EcEniEngineDefaults.DefaultSlaveName);
            result = result.Replace(AppStrings.ResourceStrings.Gs(), EcEniEngine.EcEniEngineDefaults.DefaultMasterName);
            result = result.Replace(AppStrings.ResourceStrings.HS(), EcEniEngine.EcEniEngineDefaults.DefaultMasterName);
            return result;
        }

        /// <summary>
        /// Each notification code maps to one resource text. Any code not listed falls through to
        /// the shared fallback text.
        /// </summary>
        private static string GetRawName(this SeldaLorCode code)
        {
            switch (code)
            {
                // EDebug has a display text but no case in ToLogMsg, so its LogMsg is the enum
                // default.
                case SeldaLorCode.EDebug:
                    return AppStrings.ResourceStrings.Hs();
                case SeldaLorCode.EStatUpdateDependenciesStarted:
                    return AppStrings.ResourceStrings.HT();
                case SeldaLorCode.EStatUpdateDependenciesStopped:
                    return AppStrings.ResourceStrings.Ht();
                case SeldaLorCode.EStatOnVerifyDependencies:
                    return AppStrings.ResourceStrings.HU();
                case SeldaLorCode.EInfAllSlavesAreInOp:
                    return AppStrings.ResourceStrings.Hu();
                case SeldaLorCode.EInfEthernetCableConnected:
                    return AppStrings.ResourceStrings.HV();
                case SeldaLorCode.EInfMasterStateChanged:
                    return AppStrings.ResourceStrings.Hv();
                case SeldaLorCode.EInfScannedBus:
                    return AppStrings.ResourceStrings.HW();
                case SeldaLorCode.EInfSlaveRemoved:
                    return AppStrings.ResourceStrings.Hw();
                case SeldaLorCode.EInfSlaveAdded:
                    return AppStrings.ResourceStrings.HX();
                case SeldaLorCode.EInfChangedTopology:
                    return AppStrings.ResourceStrings.Hx();
                case SeldaLorCode.EInfUnableToHandleCoeOdType:
                    return AppStrings.ResourceStrings.HY();
                case SeldaLorCode.EInfConfigFileVersion:
                    return AppStrings.ResourceStrings.Hy();
                case SeldaLorCode.EInfCoeDownload:
                    return AppStrings.ResourceStrings.HZ();
                case SeldaLorCode.EInfCoeUpload:
                    return AppStrings.ResourceStrings.Hz();
                case SeldaLorCode.EInfFoeDownload:
                    return AppStrings.ResourceStrings.hA();
                case SeldaLorCode.EInfFoeUpload:
                    return AppStrings.ResourceStrings.ha();
                case SeldaLorCode.EInfTrigger:
                    return AppStrings.ResourceStrings.hB();
                case SeldaLorCode.EWrnBusMismatch:
                    return AppStrings.ResourceStrings.hb();
                case SeldaLorCode.EWrnMdpScanFailed:
                    return AppStrings.ResourceStrings.hC();
                case SeldaLorCode.EWrnPdoUploadFailed:
                    return AppStrings.ResourceStrings.hc();
                case SeldaLorCode.EWrnSlaveHasUnexpectedState:
                    return AppStrings.ResourceStrings.hD();
                case SeldaLorCode.EWrnConfigFileFromOtherComputer:
                    return AppStrings.ResourceStrings.hd();
                case SeldaLorCode.EWrnDeviceUsesOldEmiFile:
                    return AppStrings.ResourceStrings.hE();
                case SeldaLorCode.EWrnConfigFileFromOtherProductVersion:
                    return AppStrings.ResourceStrings.he();
                case SeldaLorCode.EWrnLineCrossed:
                    return AppStrings.ResourceStrings.hF();
                case SeldaLorCode.EWrnLineCrossedUnsupported:
                    return AppStrings.ResourceStrings.hf();
                case SeldaLorCode.EWrnWrongMdpSlotNr:
                    return AppStrings.ResourceStrings.hG();
                case SeldaLorCode.EWrnMdpRegisterDoesNotExist:
                    return AppStrings.ResourceStrings.hg();
                case SeldaLorCode.EWrnVariableNotForced:
                    return AppStrings.ResourceStrings.hH();
                case SeldaLorCode.EWrnSlaveInvalidFrameDetected:
                    return AppStrings.ResourceStrings.hh();
                case SeldaLorCode.EWrnSlaveRxErrorDetected:
                    return AppStrings.ResourceStrings.hI();
                case SeldaLorCode.EWrnSlaveLostLinkDetected:
                    return AppStrings.ResourceStrings.hi();
                case SeldaLorCode.EWrnUnsecureRasServer:
                    return AppStrings.ResourceStrings.hJ();
                case SeldaLorCode.EErrFailedToDetermineSlavePort:
                    return AppStrings.ResourceStrings.hj();
                case SeldaLorCode.EErrInvalidIpAddress:
                    return AppStrings.ResourceStrings.hK();
                case SeldaLorCode.EErrNoEsiModuleFoundInCache:
                    return AppStrings.ResourceStrings.hk();
                case SeldaLorCode.EErrCoeEmergency:
                    return AppStrings.ResourceStrings.hL();
                case SeldaLorCode.EErrCreateMailboxTransferBufferFailed:
                    return AppStrings.ResourceStrings.hl();
                case SeldaLorCode.EErrNotAllSlavesAreInOp:
                    return AppStrings.ResourceStrings.hM();
                case SeldaLorCode.EErrEthernetCableNotConnected:
                    return AppStrings.ResourceStrings.hm();
                case SeldaLorCode.EErrChangingTopologyFailed:
                    return AppStrings.ResourceStrings.hN();
                case SeldaLorCode.EErrInternal:
                    return AppStrings.ResourceStrings.hn();
                case SeldaLorCode.EErrInCompatibleConfigFileVersion:
                    return AppStrings.ResourceStrings.hO();
                case SeldaLorCode.EErrGenericMasterError:
                    return AppStrings.ResourceStrings.ho();
                case SeldaLorCode.EErrSlaveIsNotSupportedFromMaster:
                    return AppStrings.ResourceStrings.hP();
                case SeldaLorCode.EErrConvertingProjectFailed:
                    return AppStrings.ResourceStrings.hp();
                case SeldaLorCode.EErrUnconnectedSlaveFound:
                    return AppStrings.ResourceStrings.hQ();
                // Has no case in ToLogMsg, so GetLogMsg returns the enum default for this code.
                // The same applies to EErrGenericMasterError.
                case SeldaLorCode.EErrInvalidTopology:
                    return AppStrings.ResourceStrings.hq();
                case SeldaLorCode.EErrMaxNumberOfSlavesExceeded:
                    return AppStrings.ResourceStrings.hR();
                case SeldaLorCode.EErrFrameLoss:
                    return AppStrings.ResourceStrings.hr();
                case SeldaLorCode.EErrSlaveInvalidFrameDetected:
                    return AppStrings.ResourceStrings.hS();
                case SeldaLorCode.EErrSlaveRxErrorDetected:
                    return AppStrings.ResourceStrings.hs();
                case SeldaLorCode.EErrSlaveLostLinkDetected:
                    return AppStrings.ResourceStrings.hi();
                // Reached by any code not listed above, including values added to SeldaLorCode
                // later, so new codes need a case here to get their own text.
                default:
                    return AppStrings.ResourceStrings.fP();
            }
        }

        /// <summary>
        /// get EcResource LogMsg for provided Notification and parameter
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static LogMsg GetLogMsg(this SeldaLorCode input)
        {
            // Thin public wrapper so callers use the extension-method syntax while the mapping
            // stays private.
            return ToLogMsg(input);
        }

        /// <summary>
        /// The case list differs from GetRawName. Codes without a case here get the default LogMsg,
        /// not an exception.
        /// </summary>
        private static LogMsg ToLogMsg(SeldaLorCode code)
        {
            switch (code)
            {
                case SeldaLorCode.EInfAllSlavesAreInOp:
                    return LogMsg.ECFG_CORE_INF_ALL_SLAVES_ARE_IN_OP;
                case SeldaLorCode.EInfEthernetCableConnected:
                    return LogMsg.ECFG_CORE_INF_ETHERNET_CABLE_CONNECTED;
                case SeldaLorCode.EInfMasterStateChanged:
                    return LogMsg.ECFG_CORE_INF_MASTER_STATE_CHANGED;
                case SeldaLorCode.EInfScannedBus:
                    return LogMsg.ECFG_CORE_INF_SCANNED_BUS;
                case SeldaLorCode.EInfSlaveRemoved:
                    return LogMsg.ECFG_CORE_INF_SLAVE_REMOVED;
                case SeldaLorCode.EInfSlaveAdded:
                    return LogMsg.ECFG_CORE_INF_SLAVE_ADDED;
                case SeldaLorCode.EInfChangedTopology:
                    return LogMsg.ECFG_CORE_INF_CHANGED_TOPOLOGY;
                case SeldaLorCode.EInfUnableToHandleCoeOdType:
                    return LogMsg.ECFG_CORE_INF_UNABLE_TO_HANDLE_COE_OD_TYPE;
                case SeldaLorCode.EInfConfigFileVersion:
                    return LogMsg.ECFG_CORE_INF_CFG_FILE_VERSION;
                case SeldaLorCode.EInfCoeDownload:
                    return LogMsg.ECFG_CORE_INF_COE_DOWNLOAD;
                case SeldaLorCode.EInfCoeUpload:
                    return LogMsg.ECFG_CORE_INF_COE_UPLOAD;
                case SeldaLorCode.EInfTrigger:
                    return LogMsg.ECFG_CORE_INF_TRIGGER;
                case SeldaLorCode.EInfFoeDownload:
                    return LogMsg.ECFG_CORE_INF_FOE_DOWNLOAD;
                case SeldaLorCode.EInfFoeUpload:
                    return LogMsg.ECFG_CORE_INF_FOE_UPLOAD;
                case SeldaLorCode.EWrnBusMismatch:
                    return LogMsg.ECFG_CORE_WRN_BUS_MISMATCH;
                case SeldaLorCode.EWrnMdpScanFailed:
                    return LogMsg.ECFG_CORE_WRN_MDP_SCAN_FAILED;
                case SeldaLorCode.EWrnPdoUploadFailed:
                    return LogMsg.ECFG_CORE_WRN_PDO_UPLOAD_FAILED;
                case SeldaLorCode.EWrnSlaveHasUnexpectedState:
                    return LogMsg.ECFG_CORE_WRN_SLAVE_HAS_UNEXPECTED_STATE;
                case SeldaLorCode.EWrnConfigFileFromOtherComputer:
                    return LogMsg.ECFG_CORE_WRN_CONFIG_FILE_FROM_OTHER_COMPUTER;
                case SeldaLorCode.EWrnDeviceUsesOldEmiFile:
                    return LogMsg.ECFG_CORE_WRN_DEVICE_USES_OLD_EMI_FILE;
                case SeldaLorCode.EWrnConfigFileFromOtherProductVersion:
                    return LogMsg.ECFG_CORE_WRN_CFG_FILE_FROM_OTHER_PRODUCT_VERSION;
                case SeldaLorCode.EWrnLineCrossed:
                    return LogMsg.ECFG_CORE_WRN_LINE_CROSSED;
                case SeldaLorCode.EWrnLineCrossedUnsupported:
                    return LogMsg.ECFG_CORE_WRN_LINE_CROSSED_UNSUPPORTED;
                case SeldaLorCode.EWrnWrongMdpSlotNr:
                    return LogMsg.ECFG_CORE_WRN_WRONG_MDP_SLOT_NR;
                case SeldaLorCode.EWrnMdpRegisterDoesNotExist:
                    return LogMsg.ECFG_CORE_WRN_MDP_REGISTER_DOES_NOT_EXIST;
                case SeldaLorCode.EWrnVariableNotForced:
                    return LogMsg.ECFG_CORE_WRN_VARIABLE_NOT_FORCED;
                case SeldaLorCode.EWrnSlaveInvalidFrameDetected:
                    return LogMsg.ECFG_CORE_WRN_SLAVE_INVALID_FRAME_DETECTED;
                case SeldaLorCode.EWrnSlaveRxErrorDetected:
                    return LogMsg.ECFG_CORE_WRN_SLAVE_RX_ERROR_DETECTED;
                case SeldaLorCode.EWrnSlaveLostLinkDetected:
                    return LogMsg.ECFG_CORE_WRN_SLAVE_LOST_LINK_DETECTED;
                case SeldaLorCode.EWrnUnsecureRasServer:
                    return LogMsg.ECFG_CORE_WRN_UNSECURE_RAS_SERVER;
                case SeldaLorCode.EErrFailedToDetermineSlavePort:
                    return LogMsg.ECFG_CORE_ERR_FAILED_TO_DETERMINE_SLAVE_PORT;
                case SeldaLorCode.EErrInvalidIpAddress:
                    return LogMsg.ECFG_CORE_ERR_INVALID_IP_ADDRESS;
                case SeldaLorCode.EErrNoEsiModuleFoundInCache:
                    return LogMsg.ECFG_CORE_ERR_NO_ESI_MODULE_FOUND_IN_CACHE;
                case SeldaLorCode.EErrCoeEmergency:
                    return LogMsg.ECFG_CORE_ERR_COE_EMERGENCY;
                case SeldaLorCode.EErrCreateMailboxTransferBufferFailed:
                    return LogMsg.ECFG_CORE_ERR_CREATE_MAILBOX_TRANSFER_BUFFER_FAILED;
                case SeldaLorCode.EErrNotAllSlavesAreInOp:
                    return LogMsg.ECFG_CORE_ERR_NOT_ALL_SLAVES_ARE_IN_OP;
                case SeldaLorCode.EErrEthernetCableNotConnected:
                    return LogMsg.ECFG_CORE_ERR_ETHERNET_CABLE_NOT_CONNECTED;
                case SeldaLorCode.EErrChangingTopologyFailed:
                    return LogMsg.ECFG_CORE_ERR_CHANGING_TOPOLOGY_FAILED;
                case SeldaLorCode.EErrInternal:
                    return LogMsg.ECFG_CORE_ERR_INTERNAL;
                case SeldaLorCode.EErrInCompatibleConfigFileVersion:
                    return LogMsg.ECFG_CORE_ERR_CFG_FILE_VERSION;
                case SeldaLorCode.EErrSlaveIsNotSupportedFromMaster:
                    return LogMsg.ECFG_CORE_ERR_SLAVE_IS_NOT_SUPPORTED_FROM_MASTER;
                case SeldaLorCode.EErrConvertingProjectFailed:
                    return LogMsg.ECFG_CORE_ERR_CONVERTING_PROJECT_FAILED;
                case SeldaLorCode.EErrUnconnectedSlaveFound:
                    return LogMsg.ECFG_CORE_ERR_UNCONNECTED_SLAVE_FOUND;
                case SeldaLorCode.EErrMaxNumberOfSlavesExceeded:
                    return LogMsg.ECFG_CORE_ERR_MAX_NUMBER_OF_SLAVES_EXCEEDED;
                case SeldaLorCode.EErrFrameLoss:
                    return LogMsg.ECFG_CORE_ERR_FRAME_LOSS;
                case SeldaLorCode.EErrSlaveInvalidFrameDetected:
                    return LogMsg.ECFG_CORE_ERR_SLAVE_INVALID_FRAME_DETECTED;
                case SeldaLorCode.EErrSlaveRxErrorDetected:
                    return LogMsg.ECFG_CORE_ERR_SLAVE_RX_ERROR_DETECTED;
                case SeldaLorCode.EErrSlaveLostLinkDetected:
                    return LogMsg.ECFG_CORE_ERR_SLAVE_LOST_LINK_DETECTED;
                default:
                    // Returns the zero value of LogMsg. Callers cannot tell this apart from a real
                    // entry that has the same value.
                    return default(LogMsg);
            }
        }
    }
}
