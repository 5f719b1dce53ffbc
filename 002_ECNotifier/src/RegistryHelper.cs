/*
 * Reads and writes the settings this app keeps in the Windows registry. HKLM access goes through
 * OpenBaseKey with the view from GetRegistryView, while HKCU access uses Registry.CurrentUser
 * directly. The object getters and the setters place a relative key name under a base path taken
 * from resources, but use any name starting with SOFTWARE\ as given. GetIntValue and GetLongValue
 * build on GetValueHKCU and coerce what it returns. Each method catches its own exceptions:
 * getters return the default, an empty string, DateTime.MinValue or false, and setters simply do
 * nothing.
 */
using System;
using Microsoft.Win32;

namespace ECNotifier
{
    using ECResources = global::ECResources.ECResources;

    /// <summary>
    /// レジストリ操作のヘルパークラス
    /// </summary>
    public static class RegistryHelper
    {
        private static string BASE_KEY_HKLM => ECResources.Strings.Registry_RootHKLM;
        private static string BASE_KEY_HKCU => ECResources.Strings.Registry_RootHKCU;

        /// <summary>
        /// OS のビット数に応じてレジストリビューを取得
        /// </summary>
        /// <returns>レジストリビュー</returns>
        private static RegistryView GetRegistryView()
        {
            // On a 64-bit OS the 64-bit view is opened even from a 32-bit process, so HKLM reads
            // and writes are not redirected to the WOW6432Node branch.
            return Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
        }

        /// <summary>
        /// UUIDを取得（レジストリから）
        /// </summary>
        /// <returns>UUID</returns>
        public static string GetUUID()
        {
            try
            {
                using RegistryKey hklmBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GetRegistryView());
                using RegistryKey? key = hklmBaseKey.OpenSubKey(BASE_KEY_HKLM);
                // A missing key, a missing value and an empty string all fall through to the
                // empty-string result below. Callers must test for empty, not null.
                string? uuid = key?.GetValue("UUID")?.ToString();
                if (!string.IsNullOrEmpty(uuid))
                {
                    return uuid;
                }
            }
            catch (Exception)
            {
                // サイレント処理
            }

            return string.Empty;
        }

        /// <summary>
        /// UUIDを設定してレジストリに保存
        /// </summary>
        public static void SetUUID()
        {
            try
            {
                // Every call creates a new GUID in the default 36-character hyphenated form and
                // overwrites any stored UUID. Calling this while GetUUID already returns a value
                // therefore changes the identifier.
                string uuid = Guid.NewGuid().ToString();
                
                // レジストリに設定
                using RegistryKey hklmBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GetRegistryView());
                using RegistryKey? key = hklmBaseKey.CreateSubKey(BASE_KEY_HKLM);
                key?.SetValue("UUID", uuid, RegistryValueKind.String);
            }
            catch (Exception)
            {
                // サイレント処理
            }
        }

        /// <summary>
        /// インストールスタンプを取得
        /// </summary>
        /// <returns>インストール日時</returns>
        public static DateTime GetInstallStamp()
        {
            try
            {
                using RegistryKey hklmBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GetRegistryView());
                using RegistryKey? key = hklmBaseKey.OpenSubKey(BASE_KEY_HKLM);
                var value = key?.GetValue("InstStamp");
                // The value is read through its string form, so both a QWord written by
                // SetInstallStamp and a string holding the same digits will parse. FromFileTime
                // then converts the file time to local time.
                if (value != null && long.TryParse(value.ToString(), out long timestamp))
                {
                    return DateTime.FromFileTime(timestamp);
                }
            }
            catch (Exception)
            {
                // サイレント処理
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// インストールスタンプを現在時刻で設定
        /// </summary>
        public static void SetInstallStamp()
        {
            try
            {
                DateTime now = DateTime.Now;
                // ToFileTime gives a UTC-based Windows file time, not DateTime.Ticks. That is the
                // unit GetInstallStamp expects when it calls FromFileTime.
                long ticks = now.ToFileTime();
                
                // レジストリに設定
                using RegistryKey hklmBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GetRegistryView());
                using RegistryKey? key = hklmBaseKey.CreateSubKey(BASE_KEY_HKLM);
                key?.SetValue("InstStamp", ticks, RegistryValueKind.QWord);
            }
            catch (Exception)
            {
                // サイレント処理
            }
        }

        /// <summary>
        /// オーガニック判定を取得
        /// </summary>
        /// <returns>オーガニックかどうか</returns>
        public static bool IsOrganic()
        {
            try
            {
                using RegistryKey hklmBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GetRegistryView());
                using RegistryKey? key = hklmBaseKey.OpenSubKey(Constants.REG_KEY_ORGANIC);
                var value = key?.GetValue(Constants.REG_VALUE_ORGANIC);
                // Only a value that parses to exactly 1 counts, whether it is stored as a DWORD or
                // as the string "1". Any other number, non-numeric text or a missing value gives
                // false.
                if (value != null && int.TryParse(value.ToString(), out int organicValue))
                {
                    return organicValue == 1;
                }
            }
            catch (Exception)
            {
                // サイレント処理
            }

            return false;
        }

        /// <summary>
        /// HKCUのベースキー配下から値を取得
        /// </summary>
        /// <param name="keyName">キー名（ベースキーからの相対パス、SOFTWARE\で始まる場合はそのまま使用）</param>
        /// <param name="valueName">値名</param>
        /// <param name="defaultValue">デフォルト値</param>
        /// <returns>値</returns>
        public static object GetValueHKCU(string keyName, string valueName, object? defaultValue = null)
        {
            try
            {
                // For example, "Option" becomes BASE_KEY_HKCU + "\Option". "software\Foo" is used
                // unchanged, because the prefix test ignores case.
                string fullKeyName = keyName.StartsWith("SOFTWARE\\", StringComparison.OrdinalIgnoreCase) 
                    ? keyName 
                    : $"{BASE_KEY_HKCU}\\{keyName}";
                
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(fullKeyName);
                var value = key?.GetValue(valueName, defaultValue);
                // GetValue supplies the default when the value is absent, and the ?? step covers a
                // missing key, where key is null. With no default given, the result can be null
                // even though the return type is non-nullable.
                return value ?? defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// HKCUのベースキー配下に値を書き込み
        /// </summary>
        /// <param name="keyName">キー名（ベースキーからの相対パス、SOFTWARE\で始まる場合はそのまま使用）</param>
        /// <param name="valueName">値名</param>
        /// <param name="value">値</param>
        public static void SetValueHKCU(string keyName, string valueName, object value)
        {
            try
            {
                string fullKeyName = keyName.StartsWith("SOFTWARE\\", StringComparison.OrdinalIgnoreCase) 
                    ? keyName 
                    : $"{BASE_KEY_HKCU}\\{keyName}";
                
                using RegistryKey? key = Registry.CurrentUser.CreateSubKey(fullKeyName);
                // SetValue without a kind infers one: an int is stored as a DWORD and a string as
                // a string value. Other types, such as long, are stored as their string form, and
                // GetLongValue's string parsing is what reads those back.
                key?.SetValue(valueName, value);
            }
            catch (Exception)
            {
                // サイレント処理
            }
        }

        /// <summary>
        /// サブキー配下の値を取得（HKLM）
        /// </summary>
        /// <param name="keyName">キー名</param>
        /// <param name="valueName">値名</param>
        /// <param name="defaultValue">デフォルト値</param>
        /// <returns>値</returns>
        public static object GetValue(string keyName, string valueName, object? defaultValue = null)
        {
            try
            {
                // This uses the same prefix rule as the HKCU methods, but a relative name is
                // placed under BASE_KEY_HKLM in the view chosen by GetRegistryView.
                string fullKeyName = keyName.StartsWith("SOFTWARE\\", StringComparison.OrdinalIgnoreCase) 
                    ? keyName 
                    : $"{BASE_KEY_HKLM}\\{keyName}";
                
                using RegistryKey hklmBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GetRegistryView());
                using RegistryKey? key = hklmBaseKey.OpenSubKey(fullKeyName);
                var value = key?.GetValue(valueName, defaultValue);
                return value ?? defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// サブキー配下に値を設定（HKLM）
        /// </summary>
        /// <param name="keyName">キー名</param>
        /// <param name="valueName">値名</param>
        /// <param name="value">値</param>
        public static void SetValue(string keyName, string valueName, object value)
        {
            try
            {
                string fullKeyName = keyName.StartsWith("SOFTWARE\\", StringComparison.OrdinalIgnoreCase) 
                    ? keyName 
                    : $"{BASE_KEY_HKLM}\\{keyName}";
                
                using RegistryKey hklmBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GetRegistryView());
                using RegistryKey? key = hklmBaseKey.CreateSubKey(fullKeyName);
                key?.SetValue(valueName, value);
            }
            catch (Exception)
            {
                // サイレント処理
            }
        }

        /// <summary>
        /// 文字列値を取得
        /// </summary>
        /// <param name="subKey">サブキー</param>
        /// <param name="valueName">値名</param>
        /// <param name="defaultValue">デフォルト値</param>
        /// <returns>文字列値</returns>
        public static string GetValue(string subKey, string valueName, string defaultValue = "")
        {
            try
            {
                using RegistryKey hklmBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GetRegistryView());
                using RegistryKey? key = hklmBaseKey.OpenSubKey(subKey);
                // Unlike the object overload, subKey is opened as a full path under HKLM with no
                // base prefix. A value of any type that is present comes back as its ToString
                // form.
                return key?.GetValue(valueName)?.ToString() ?? defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// WebBrowserEngineを取得（HKCU、常にChromiumのみ対応）
        /// </summary>
        /// <returns>Chromiumを返す</returns>
        public static WebBrowserEngine GetWebBrowserEngine()
        {
            // The registry is not consulted; the result is Chromium whatever SetWebBrowserEngine
            // stored.
            return WebBrowserEngine.Chromium;
        }

        /// <summary>
        /// WebBrowserEngineを設定（HKCU、将来の互換性のためのみ）
        /// </summary>
        /// <param name="engine">ブラウザエンジン</param>
        public static void SetWebBrowserEngine(WebBrowserEngine engine)
        {
            try
            {
                // Any engine other than Chromium is written as "IE". The base path itself is
                // passed as keyName, so SetValueHKCU applies its SOFTWARE\ prefix rule to that
                // path.
                string engineValue = engine == WebBrowserEngine.Chromium ? "Chromium" : "IE";
                SetValueHKCU(BASE_KEY_HKCU, "WebBrowserEngine", engineValue);
            }
            catch (Exception)
            {
                // サイレント処理
            }
        }

        /// <summary>
        /// 整数値を取得
        /// </summary>
        /// <param name="keyName">キー名</param>
        /// <param name="valueName">値名</param>
        /// <param name="defaultValue">デフォルト値</param>
        /// <returns>整数値</returns>
        public static int GetIntValue(string keyName, string valueName, int defaultValue)
        {
            try
            {
                var value = GetValueHKCU(keyName, valueName, defaultValue);
                // A DWORD comes back as a boxed int and is returned directly. A string such as
                // "30" parses to 30, while "abc", or a QWORD outside the int range, falls back to
                // defaultValue.
                if (value is int intValue)
                    return intValue;
                if (int.TryParse(value?.ToString(), out int parsedValue))
                    return parsedValue;
                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 長い整数値を取得
        /// </summary>
        /// <param name="keyName">キー名</param>
        /// <param name="valueName">値名</param>
        /// <param name="defaultValue">デフォルト値</param>
        /// <returns>長い整数値</returns>
        public static long GetLongValue(string keyName, string valueName, long defaultValue)
        {
            try
            {
                var value = GetValueHKCU(keyName, valueName, defaultValue);
                // A DWORD comes back as an int, not a long, so it reaches TryParse through
                // ToString: a stored 5 becomes "5" and then 5L. A long written through
                // SetValueHKCU is stored as a string and is parsed the same way.
                if (value is long longValue)
                    return longValue;
                if (long.TryParse(value?.ToString(), out long parsedValue))
                    return parsedValue;
                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
