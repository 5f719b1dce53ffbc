namespace EcEniEngine
{
    /// <summary>
    /// Formats of the list texts of PDOs, PDO entries and sync units. The formats hold only their
    /// placeholders, in argument order; the two direction texts return their own names.
    /// </summary>
    internal static class EniCoreResources
    {
        public const string Msg_PDOItemFormat = "{0} {1}";
        public const string Msg_PDOSelectedItemFormat = "{0} {1}";
        public const string Msg_PDOEntryItemFormat = "{0}:{1}";
        public const string Msg_PDOEntrySelectedItemFormat = "{0}:{1} {2}";
        public const string Msg_SynUnitItemFormat = "{0}";
        public const string Msg_PDOInputType = nameof(Msg_PDOInputType);
        public const string Msg_PDOOutputType = nameof(Msg_PDOOutputType);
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
