namespace EcEniEngine
{
    /// <summary>
    /// Formats of the list texts of PDOs, PDO entries and sync units. The list keys of PDOs and
    /// their entries are matched with the ones the core's PDO lists give (EcSlaveCfgPdo.Pdo and
    /// PdoEntry.ToListItem), so they take the same form.
    /// </summary>
    internal static class EniCoreResources
    {
        public const string Msg_PDOItemFormat = "{0}, {1}";
        public const string Msg_PDOSelectedItemFormat = "{0} {1}";
        public const string Msg_PDOEntryItemFormat = "[0x{0:X4}, 0x{1:X2}]";
        public const string Msg_PDOEntrySelectedItemFormat = "{0}:{1} {2}";
        public const string Msg_SynUnitItemFormat = "{0}";
        public const string Msg_PDOInputType = "Input";
        public const string Msg_PDOOutputType = "Output";
    }

    /// <summary>
    /// Shared values of the engine.
    /// </summary>
    internal static class EcDefines
    {
        /// <summary>
        /// Stands for a missing text when texts are joined.
        /// </summary>
        public const string NullString = "";
    }
}
