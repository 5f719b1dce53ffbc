namespace EcResources
{
    /// <summary>
    /// Hidden string tables of the engine's assertions. Their texts are not part of the source; each
    /// member returns its own name.
    /// </summary>
    public static class StringTable
    {
        public static string ENG_EEEDSTSEE_01 { get { return nameof(ENG_EEEDSTSEE_01); } }
        public static string ENG_EEEDSTSTS_01 { get { return nameof(ENG_EEEDSTSTS_01); } }
        public static string ENG_EEEDTDCE_01 { get { return nameof(ENG_EEEDTDCE_01); } }
    }

    public static class EAssertMessages
    {
        public static string EAssertArgumentNull { get { return nameof(EAssertArgumentNull); } }
        public static string EAssertValueNotExpected { get { return nameof(EAssertValueNotExpected); } }
    }
}
