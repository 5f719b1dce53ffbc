namespace SeldaLor
{
    /// <summary>
    /// Keys of EMI properties: the names EcEmi writes for these properties in its default groups.
    /// </summary>
    public static class RefEmi
    {
        public static string MasterGrpIdxCycleTimeUs => AppStrings.ResourceStrings.Ci();
        public static string MasterGrpIdxDiagCycleTimeUs => AppStrings.ResourceStrings.GI();
        public static string MasterGrpIdxCycleTimeType => AppStrings.ResourceStrings.Gh();
        public static string MasterGrpIdxCycleFrequency => AppStrings.ResourceStrings.CG();
        public static string MasterGrpIdxEniState => AppStrings.ResourceStrings.Gi();
        public static string MasterGrpIdxDiagDcmMode => AppStrings.ResourceStrings.GJ();
        public static string MasterGrpIdxInitCmdsRetries => AppStrings.ResourceStrings.Gj();
        public static string LocalSystemGrpIdxSelectedNetworkAdapter => AppStrings.ResourceStrings.GM();
        public static string DcGrpIdxDCMode => AppStrings.ResourceStrings.GK();
        public static string DcGrpIdxContRuntimeMeasurements => AppStrings.ResourceStrings.Gk();
        public static string DcGrpIdxSyncWindowMonitoring => AppStrings.ResourceStrings.GL();
        public static string DcGrpIdx64BitSystemTime => AppStrings.ResourceStrings.Gl();

        /// <summary>
        /// Default requested master state.
        /// </summary>
        public static class MasterGrpObjSetState
        {
            public static string EvOpUserState => nameof(EvOpUserState);
        }

        /// <summary>
        /// Default diagnosis DCM mode.
        /// </summary>
        public static class MasterGrpObjDiagDcmMode
        {
            public static string EvOpUserState => nameof(EvOpUserState);
        }
    }

    /// <summary>
    /// Positions of master properties in the EMI master group (EcEmi default order).
    /// </summary>
    public enum MasterPropIds
    {
        ByteAlignProcessImage = 16,
        WordAlignEthercatDatagrams = 17,
        ProcImageLayout = 19,
        CyclicFrameLayoutMode = 21,
        EtherTypeUdp = 22,
        RemoveDcNopCommand = 23,
    }

    /// <summary>
    /// Positions of protocol properties in the EMI features group (EcEmi default order).
    /// </summary>
    public enum FeaturesPropIds
    {
        ApplDisableFoe = 0,
        ApplDisableEoe = 1,
        ApplDisableCoe = 2,
        ApplDisableSoe = 3,
        ApplDisableVoe = 4,
    }

    /// <summary>
    /// Keys of the EMI scripts group (EcEmi default order: scan start, scan stop, diag start, diag stop).
    /// </summary>
    public static class EbDeviceXmlConstants
    {
        public static string EStartTargetScanAttr => AppStrings.ResourceStrings.bS();
        public static string EStartAppScanAttr => AppStrings.ResourceStrings.bs();
        public static string EStopAppScanAttr => AppStrings.ResourceStrings.bT();
        public static string EStopTargetScanAttr => AppStrings.ResourceStrings.bt();
        public static string EStartTargetDiagAttr => AppStrings.ResourceStrings.bU();
        public static string EStartAppDiagAttr => AppStrings.ResourceStrings.bu();
        public static string EStopAppDiagAttr => AppStrings.ResourceStrings.bV();
        public static string EStopTargetDiagAttr => AppStrings.ResourceStrings.bv();
    }

    /// <summary>
    /// Default values of the device settings.
    /// </summary>
    public static class RefDefaultValues
    {
        /// <summary>
        /// Type of the TAP adapter of the EoE endpoint.
        /// </summary>
        public static string TapDeviceString => nameof(TapDeviceString);
    }
}
