namespace SeldaLor
{
    /// <summary>
    /// Common strings of the core.
    /// </summary>
    public static class EcString
    {
        public static readonly string EmptyString = string.Empty;

        /// <summary>
        /// Name of the user defined (unknown) DC operation mode.
        /// </summary>
        public static string cUnknown => AppStrings.ResourceStrings.Cn();
    }

    /// <summary>
    /// Strings used when reading and converting texts.
    /// </summary>
    public static class EcStringUtility
    {
        public static string GetEmptyString()
        {
            return string.Empty;
        }

        public static string GetBoolStringTrue()
        {
            return "1";
        }

        public static string GetBoolStringYes()
        {
            return "yes";
        }
    }
}
