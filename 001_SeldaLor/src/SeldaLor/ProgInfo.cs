namespace SeldaLor
{
    /// <summary>
    /// Names of the program: link layer (driver library) names, the resource section of the core and
    /// registry keys.
    /// </summary>
    public static class ProgInfo
    {
        public const string NamespaceSeldaLor = "SeldaLor";
        public const string _LinkLayerNameNdis_ = EcLinkLayerNdis.Name;
        public const string _LinkLayerNameI8255X_ = EcLinkLayerI8255X.Name;
        public const string LinkLayerNameIntelGbe = EcLinkLayerIntelGbe.Name;
        public const string _LinkLayerNameSockRaw_ = EcLinkLayerSockRaw.Name;
        public const string LinkLayerNameWinPcap = EcLinkLayerWinPcap.Name;
        public const string SysRegKeyServices = @"SYSTEM\CurrentControlSet\Services\";
        public const string Ec_T_LinkMode_RezMync_Driver_000 = nameof(Ec_T_LinkMode_RezMync_Driver_000);
    }
}
