/*
 * Maps SeldaLorCode values, the same codes DeviceSource passes to its notification handlers, to
 * display text through an extension method that switches on the code and returns the result of the
 * matching AppStrings resource accessor.
 */
namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    /// <summary>
    /// Static so that GetName can be an extension method: callers write code.GetName() on any
    /// SeldaLorCode value.
    /// </summary>
    public static class SeldaLorCodeHelper
    {
        #region Helper methods

        /// <summary>
        /// Each listed code returns its own localized resource string. Cases are grouped as debug
        /// and status, information, warnings, and errors. A new SeldaLorCode member gets the generic
        /// fallback text until a case is added here.
        /// </summary>
        public static string GetName(this SeldaLorCode input)
        {
            // Every case returns at once, so there is no fall-through and the order of cases has
            // no effect. C# rejects a duplicate case label, so each code can map to only one
            // string.
            switch (input)
            {
                case SeldaLorCode.EDebug:
                    return AppStrings.ResourceStrings.Hs();
                case SeldaLorCode.EStatUpdateDependenciesStarted:
                    return AppStrings.ResourceStrings.HT();
                case SeldaLorCode.EStatUpdateDependenciesStopped:
                    return AppStrings.ResourceStrings.Ht();
                case SeldaLorCode.EStatOnVerifyDependencies:
                    return AppStrings.ResourceStrings.HU();
                // Accessor names do not follow the order of the codes: this case uses Vj between
                // Hu-series neighbours. When adding a case, pick the accessor that holds that
                // code's text rather than continuing a visible pattern.
                case SeldaLorCode.EInfSavedPerfFile:
                    return AppStrings.ResourceStrings.Vj();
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

                // Warning codes cover bus mismatch, scan and upload failures, config-file origin
                // and line crossing. A code's group affects only how the switch reads, not what it
                // returns.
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
                case SeldaLorCode.EWrnConfigFileContainsLegacySlaves:
                    return AppStrings.ResourceStrings.VK();

                // The returned string names the error only. Any args sent alongside the code in a
                // notification are not part of the result.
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
                    return AppStrings.ResourceStrings.uU();
                case SeldaLorCode.EErrProtocolIsNotSupportedFromMaster:
                    return AppStrings.ResourceStrings.om();
                case SeldaLorCode.EErrGenericMasterError:
                    return AppStrings.ResourceStrings.ho();
                case SeldaLorCode.EErrSlaveIsNotSupportedFromMaster:
                    return AppStrings.ResourceStrings.hP();
            }

            // Reached by any value that has no case, including an integer cast to SeldaLorCode
            // that matches no defined member. Such a value gets the same text as a member that has
            // not been listed yet.
            return AppStrings.ResourceStrings.fP();
        }

        #endregion
    }
}
