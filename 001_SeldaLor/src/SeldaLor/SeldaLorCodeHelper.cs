/*
 * Turns a SeldaLorCode into the text shown for it and into the matching logger message. GetName
 * takes the text from GetRawName, which picks one resource string per code through a switch, and
 * then swaps four placeholder tokens for the default slave and master names from
 * EcEniEngineDefaults. GetLogMsg passes the code to ToLogMsg, a second switch that pairs each
 * listed code with the LogMsg member of the same name. The two switches are separate, so a code
 * added to SeldaLorCode needs a case in each to get both its own text and its own log message.
 */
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
            // The raw text may still hold placeholder tokens; GetRawName returns a string on every
            // path, the default case included, so the Replace calls below always have a string to
            // work on.
            string result = input.GetRawName();
            // The first two replacements put in the default slave name and the last two the
            // default master name. Each call works on the result of the one before, so text
            // inserted by an earlier replacement is searched again by the later ones.
            result = result.Replace(AppStrings.ResourceStrings.HR(), EcEniEngine.EcEniEngineDefaults.DefaultSlaveName);
            result = result.Replace(AppStrings.ResourceStrings.Hr(), EcEniEngine.EcEniEngineDefaults.DefaultSlaveName);
            result = result.Replace(AppStrings.ResourceStrings.Gs(), EcEniEngine.EcEniEngineDefaults.DefaultMasterName);
            result = result.Replace(AppStrings.ResourceStrings.HS(), EcEniEngine.EcEniEngineDefaults.DefaultMasterName);
            return result;
        }

        /// <summary>
        /// Callers outside this class reach it only through GetName, which adds the name
        /// substitution on top of the text picked here.
        /// </summary>
        private static string GetRawName(this SeldaLorCode code)
        {
            switch (code)
            {
                // Each case returns a fixed resource string and no notification arguments reach
                // this method, so the text is the same every time a given code is raised.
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
                    // This case shares its resource string with EWrnSlaveLostLinkDetected, so the
                    // two codes produce the same text from GetName and are told apart only by the
                    // code itself and by their LogMsg values.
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
            // GetLogMsg is the public extension and ToLogMsg does the mapping with the code as an
            // ordinary parameter; for example, SeldaLorCode.EErrFrameLoss.GetLogMsg() gives
            // LogMsg.EErrFrameLoss.
            return ToLogMsg(input);
        }

        private static LogMsg ToLogMsg(SeldaLorCode code)
        {
            // Codes with no case here fall through to the default: EDebug,
            // EStatUpdateDependenciesStarted, EStatUpdateDependenciesStopped,
            // EStatOnVerifyDependencies, EErrGenericMasterError and EErrInvalidTopology, as well
            // as any value added to the enum later. Those codes still get their own text from
            // GetRawName.
            switch (code)
            {
                case SeldaLorCode.EInfAllSlavesAreInOp:
                    return LogMsg.EInfAllSlavesAreInOp;
                case SeldaLorCode.EInfEthernetCableConnected:
                    return LogMsg.EInfEthernetCableConnected;
                case SeldaLorCode.EInfMasterStateChanged:
                    return LogMsg.EInfMasterStateChanged;
                case SeldaLorCode.EInfScannedBus:
                    return LogMsg.EInfScannedBus;
                case SeldaLorCode.EInfSlaveRemoved:
                    return LogMsg.EInfSlaveRemoved;
                case SeldaLorCode.EInfSlaveAdded:
                    return LogMsg.EInfSlaveAdded;
                case SeldaLorCode.EInfChangedTopology:
                    return LogMsg.EInfChangedTopology;
                case SeldaLorCode.EInfUnableToHandleCoeOdType:
                    return LogMsg.EInfUnableToHandleCoeOdType;
                case SeldaLorCode.EInfConfigFileVersion:
                    return LogMsg.EInfConfigFileVersion;
                case SeldaLorCode.EInfCoeDownload:
                    return LogMsg.EInfCoeDownload;
                case SeldaLorCode.EInfCoeUpload:
                    return LogMsg.EInfCoeUpload;
                case SeldaLorCode.EInfTrigger:
                    return LogMsg.EInfTrigger;
                case SeldaLorCode.EInfFoeDownload:
                    return LogMsg.EInfFoeDownload;
                case SeldaLorCode.EInfFoeUpload:
                    return LogMsg.EInfFoeUpload;
                case SeldaLorCode.EWrnBusMismatch:
                    return LogMsg.EWrnBusMismatch;
                case SeldaLorCode.EWrnMdpScanFailed:
                    return LogMsg.EWrnMdpScanFailed;
                case SeldaLorCode.EWrnPdoUploadFailed:
                    return LogMsg.EWrnPdoUploadFailed;
                case SeldaLorCode.EWrnSlaveHasUnexpectedState:
                    return LogMsg.EWrnSlaveHasUnexpectedState;
                case SeldaLorCode.EWrnConfigFileFromOtherComputer:
                    return LogMsg.EWrnConfigFileFromOtherComputer;
                case SeldaLorCode.EWrnDeviceUsesOldEmiFile:
                    return LogMsg.EWrnDeviceUsesOldEmiFile;
                case SeldaLorCode.EWrnConfigFileFromOtherProductVersion:
                    return LogMsg.EWrnConfigFileFromOtherProductVersion;
                case SeldaLorCode.EWrnLineCrossed:
                    return LogMsg.EWrnLineCrossed;
                case SeldaLorCode.EWrnLineCrossedUnsupported:
                    return LogMsg.EWrnLineCrossedUnsupported;
                case SeldaLorCode.EWrnWrongMdpSlotNr:
                    return LogMsg.EWrnWrongMdpSlotNr;
                case SeldaLorCode.EWrnMdpRegisterDoesNotExist:
                    return LogMsg.EWrnMdpRegisterDoesNotExist;
                case SeldaLorCode.EWrnVariableNotForced:
                    return LogMsg.EWrnVariableNotForced;
                case SeldaLorCode.EWrnSlaveInvalidFrameDetected:
                    return LogMsg.EWrnSlaveInvalidFrameDetected;
                case SeldaLorCode.EWrnSlaveRxErrorDetected:
                    return LogMsg.EWrnSlaveRxErrorDetected;
                case SeldaLorCode.EWrnSlaveLostLinkDetected:
                    return LogMsg.EWrnSlaveLostLinkDetected;
                case SeldaLorCode.EWrnUnsecureRasServer:
                    return LogMsg.EWrnUnsecureRasServer;
                case SeldaLorCode.EErrFailedToDetermineSlavePort:
                    return LogMsg.EErrFailedToDetermineSlavePort;
                case SeldaLorCode.EErrInvalidIpAddress:
                    return LogMsg.EErrInvalidIpAddress;
                case SeldaLorCode.EErrNoEsiModuleFoundInCache:
                    return LogMsg.EErrNoEsiModuleFoundInCache;
                case SeldaLorCode.EErrCoeEmergency:
                    return LogMsg.EErrCoeEmergency;
                case SeldaLorCode.EErrCreateMailboxTransferBufferFailed:
                    return LogMsg.EErrCreateMailboxTransferBufferFailed;
                case SeldaLorCode.EErrNotAllSlavesAreInOp:
                    return LogMsg.EErrNotAllSlavesAreInOp;
                case SeldaLorCode.EErrEthernetCableNotConnected:
                    return LogMsg.EErrEthernetCableNotConnected;
                case SeldaLorCode.EErrChangingTopologyFailed:
                    return LogMsg.EErrChangingTopologyFailed;
                case SeldaLorCode.EErrInternal:
                    return LogMsg.EErrInternal;
                case SeldaLorCode.EErrInCompatibleConfigFileVersion:
                    return LogMsg.EErrInCompatibleConfigFileVersion;
                case SeldaLorCode.EErrSlaveIsNotSupportedFromMaster:
                    return LogMsg.EErrSlaveIsNotSupportedFromMaster;
                case SeldaLorCode.EErrConvertingProjectFailed:
                    return LogMsg.EErrConvertingProjectFailed;
                case SeldaLorCode.EErrUnconnectedSlaveFound:
                    return LogMsg.EErrUnconnectedSlaveFound;
                case SeldaLorCode.EErrMaxNumberOfSlavesExceeded:
                    return LogMsg.EErrMaxNumberOfSlavesExceeded;
                case SeldaLorCode.EErrFrameLoss:
                    return LogMsg.EErrFrameLoss;
                case SeldaLorCode.EErrSlaveInvalidFrameDetected:
                    return LogMsg.EErrSlaveInvalidFrameDetected;
                case SeldaLorCode.EErrSlaveRxErrorDetected:
                    return LogMsg.EErrSlaveRxErrorDetected;
                case SeldaLorCode.EErrSlaveLostLinkDetected:
                    return LogMsg.EErrSlaveLostLinkDetected;
                // The value returned here is the language default of LogMsg, the same for every
                // unmatched code, so it does not tell which code was passed in.
                default:
                    return default(LogMsg);
            }
        }
    }
}
