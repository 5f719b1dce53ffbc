namespace EcResources
{
    /// <summary>
    /// Names of the PROFIBUS gateway devices; each returns its own name, the splitter joins a tree name.
    /// </summary>
    public static class LangResources
    {
        public static string DeviceGroupEl67310010 => nameof(DeviceGroupEl67310010);
        public static string DeviceIdPrimaryVariant => nameof(DeviceIdPrimaryVariant);
        public static string DeviceIdSecondaryVariant => nameof(DeviceIdSecondaryVariant);
        public static string ErrorOccured => nameof(ErrorOccured);
        public static string NewEl67310010Module => nameof(NewEl67310010Module);
        public static string NewEl67310010Slave => nameof(NewEl67310010Slave);
        public static string NewEl6731Module => nameof(NewEl6731Module);
        /// <summary>
        /// The only entry that is not its own name: the separator between the parts of a tree name,
        /// so "A" and "B" give "A - B".
        /// </summary>
        public static string TextAccessSplitter => " - ";
        public static string TreeEL6731 => nameof(TreeEL6731);
        public static string TreeEL6731Module => nameof(TreeEL6731Module);
        public static string TreeEL6731Slave => nameof(TreeEL6731Slave);
        public static string TreeGateway => nameof(TreeGateway);
    }
}
