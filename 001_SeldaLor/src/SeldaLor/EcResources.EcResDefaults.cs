namespace EcResources
{
    /// <summary>
    /// Folder and file names below the install folder.
    /// </summary>
    public static class EcResDefaults
    {
        /// <summary>
        /// These names are relative to the install folder; a leading separator would make a name
        /// rooted.
        /// </summary>
        public static string CaptureRelativeDir => "Capture";
        public static string EmiRelativeDir => "EMI";
        public static string FoeRelativeDir => "FoE";
        public static string MotionRelativeDir => "Motion";
        public static string PcapRelativeDir => "Pcap";
        public static string UserConfigurationFileName => "User.xml";
        public static string UserManualFileName => "UserManual.pdf";
    }
}
