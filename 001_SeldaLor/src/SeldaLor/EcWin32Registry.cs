namespace SeldaLor
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// Reads values and sub keys below HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class EcWin32Registry
    {
        /// <summary>
        /// Returns defaultValue both when the key is missing and when the value is missing.
        /// </summary>
        public static object GetValue(string keyName, string valueName, object defaultValue)
        {
            // Trailing backslashes are trimmed, so a base path that ends in one, such as
            // SysRegKeyServices, can be passed as it stands.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName.TrimEnd('\\')))
            {
                return key == null ? defaultValue : key.GetValue(valueName, defaultValue);
            }
        }

        public static string[] GetSubKeyNames(string keyName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName.TrimEnd('\\')))
            {
                // Null rather than an empty array when the key does not exist.
                return key == null ? null : key.GetSubKeyNames();
            }
        }
    }
}
