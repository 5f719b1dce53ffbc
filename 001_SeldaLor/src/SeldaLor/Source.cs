namespace SeldaLor
{
    /// <summary>
    /// Names of the methods that check their arguments, used as assertion texts.
    /// </summary>
    internal static class Source
    {
        public const string EcDevice_CreateDevice = "EcDevice.CreateDevice";
        public const string EcDevice_CountSlavesWithMdpSupport = "EcDevice.CountSlavesWithMdpSupport";
        public const string EcDevice_CountSlavesWithAutoPdoUploadSupport = "EcDevice.CountSlavesWithAutoPdoUploadSupport";
        public const string EcDevice_HasPdoUploadSupport = "EcDevice.HasPdoUploadSupport";
    }
}
