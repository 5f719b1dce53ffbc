namespace SeldaLor
{
    /// <summary>
    /// Keys of the gateway texts.
    /// </summary>
    public enum LocaleKeys
    {
        ccBracketClose,
        cc_mem_size,
        cc_nul,
        ec_device_name_gateway,
        ec_device_name_gateway_desc,
        ec_device_name_gateway_device,
        ec_device_name_gateway_device_desc,
    }

    /// <summary>
    /// Texts of the keys; like the hidden string tables, each key stands for its own name.
    /// </summary>
    public static class LocaleKeysHelper
    {
        public static string AsLocalized(this LocaleKeys key)
        {
            return key.ToString();
        }

        public static string AsTreeName(this LocaleKeys key)
        {
            return key.ToString();
        }
    }
}
