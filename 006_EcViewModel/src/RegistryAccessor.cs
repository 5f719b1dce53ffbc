/*
 * Reads application paths, version values and feature flags from the Windows registry, and caches
 * each one after its first successful read. Each setting is a RegistryParameter that holds the
 * root key, subkey, value name, value kind and cached Value. The RegistryParameterforExecApp
 * subclass fills the {0} in its subkey from ExecAppKey, so Initialize must run before any of those
 * settings is first read. Every public getter returns the cached Value if it is set, and otherwise
 * calls ReadRegistryValue and stores the result. A missing or unreadable value yields null, which
 * is not cached, so the registry is queried again on the next call.
 */
using System;
using Microsoft.Win32;

namespace EcViewModel
{
    public static class RegistryAccessor
    {
        #region private

        /// <summary>
        /// Substituted into the subkey templates of RegistryParameterforExecApp and set only
        /// through Initialize. Changing it after a value is cached does not refresh that value,
        /// because cached entries are returned without rebuilding the subkey.
        /// </summary>
        public static string ExecAppKey { get; private set; }

        /// <summary>
        /// Template with a {0} placeholder that is filled from ExecAppKey at access time; values
        /// under it are read from HKEY_LOCAL_MACHINE.
        /// </summary>
        private static readonly string AppSubKey = @"Software\MELVIRIX\{0}\App";
        private static readonly RegistryParameter ProgramDataPath = new RegistryParameterforExecApp(Registry.LocalMachine, AppSubKey, "ProgramData", RegistryValueKind.String);

        private static readonly string CurrentVersionSubKey = @"Software\MELVIRIX\{0}\CurrentVersion";
        /// <summary>
        /// Unlike the templates, these two subkeys are fixed paths, so their parameters use the
        /// base RegistryParameter and do not depend on ExecAppKey.
        /// </summary>
        private static readonly string GXW3CurrentVersionSubKey = @"Software\MELVIRIX\SWnDN-GPPW3\CurrentVersion";
        private static readonly string CWCCurrentVersionSubKey = @"Software\MELVIRIX\SWnDND-RCCPU\CurrentVersion";

        private static readonly RegistryParameter Copyright = new RegistryParameterforExecApp(Registry.LocalMachine, CurrentVersionSubKey, "Copyright", RegistryValueKind.String);
        /// <summary>
        /// MajorVersion values are stored as DWord and read as int?, while MinorVersion values are
        /// strings; a value of another kind fails the cast in ReadRegistryValue and comes back as
        /// null.
        /// </summary>
        private static readonly RegistryParameter MajorVersion = new RegistryParameterforExecApp(Registry.LocalMachine, CurrentVersionSubKey, "MajorVersion", RegistryValueKind.DWord);
        private static readonly RegistryParameter MinorVersion= new RegistryParameterforExecApp(Registry.LocalMachine, CurrentVersionSubKey, "MinorVersion", RegistryValueKind.String);
        private static readonly RegistryParameter GXW3MajorVersion = new RegistryParameter(Registry.LocalMachine, GXW3CurrentVersionSubKey, "MajorVersion", RegistryValueKind.DWord);
        private static readonly RegistryParameter GXW3MinorVersion = new RegistryParameter(Registry.LocalMachine, GXW3CurrentVersionSubKey, "MinorVersion", RegistryValueKind.String);
        private static readonly RegistryParameter CWCMajorVersion = new RegistryParameter(Registry.LocalMachine, CWCCurrentVersionSubKey, "MajorVersion", RegistryValueKind.DWord);
        private static readonly RegistryParameter CWCMinorVersion = new RegistryParameter(Registry.LocalMachine, CWCCurrentVersionSubKey, "MinorVersion", RegistryValueKind.String);

        private static readonly string MenuSettingsSubKey = @"Software\MELVIRIX\{0}\MenuSettings";
        /// <summary>
        /// The menu and device editor flags live under HKEY_CURRENT_USER, so they are per user,
        /// unlike the version and path values under HKEY_LOCAL_MACHINE.
        /// </summary>
        private static readonly RegistryParameter EnableENIFileImport = new RegistryParameterforExecApp(Registry.CurrentUser, MenuSettingsSubKey, "EnableENIFileImport", RegistryValueKind.DWord);
        private static readonly string DeviceEditorSettingsSubKey = @"Software\MELVIRIX\{0}\DeviceEditorSettings";
        private static readonly RegistryParameter EnableSubDeviceDiagHistory = new RegistryParameterforExecApp(Registry.CurrentUser, DeviceEditorSettingsSubKey, "EnableSubDeviceDiagHistory", RegistryValueKind.DWord);
        private static readonly RegistryParameter EnableSubDeviceEthernet = new RegistryParameterforExecApp(Registry.CurrentUser, DeviceEditorSettingsSubKey, "EnableSubDeviceEthernet", RegistryValueKind.DWord);

        #region class

        /// <summary>
        /// Describes one registry value and also serves as its cache: Value starts null and is
        /// filled by the public getters after a successful read. Each setting has one static
        /// instance, so all callers share the same cache.
        /// </summary>
        private class RegistryParameter
        {
            #region プロパティ
            // レジストリRootKey
            public RegistryKey RootKey { get; }

            // レジストリSubKey
            public virtual string SubKey { get; }

            // レジストリKey
            public string Key { get; }

            // レジストリ値
            public object Value { get; set; }

            // レジストリ要素タイプ
            public RegistryValueKind RegistryValueKind { get; }
            #endregion

            public RegistryParameter(RegistryKey rootKey, string subKey, string key, RegistryValueKind registryValueKind)
            {
                RootKey = rootKey;
                SubKey = subKey;
                Key = key;
                RegistryValueKind = registryValueKind;
            }
        }

        private class RegistryParameterforExecApp : RegistryParameter
        {
            // レジストリSubKey
            public override string SubKey => string.Format(base.SubKey, ExecAppKey);

            public RegistryParameterforExecApp(RegistryKey rootKey, string subKey, string key, RegistryValueKind registryValueKind) :
                                               base(rootKey, subKey, key, registryValueKind)
            {
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Opens the subkey read-only and returns the value cast to T, or default(T) when the
        /// subkey or the value is missing or the cast fails. For T = int?, a DWord comes back as a
        /// boxed int, which unboxes to int?. For string and int?, default(T) is null, which the
        /// callers treat as not cached.
        /// </summary>
        private static T ReadRegistryValue<T>(RegistryParameter parameter)
        {
            using (var sub = parameter.RootKey.OpenSubKey(parameter.SubKey, false))
            {
                if (sub != null)
                {
                    // registry情報取得
                    var value = sub.GetValue(parameter.Key);
                    if (value != null)
                    {
                        try
                        {
                            // A value whose kind does not match T, such as a string where int? is
                            // requested, throws InvalidCastException here and is turned into
                            // default(T).
                            return (T)value;
                        }
                        catch
                        {
                            return default(T);
                        }
                    }
                }
            }
            return default(T);
        }

        private static void WriteRegistryValue(RegistryParameter parameter, object value)
        {
            using (var sub = parameter.RootKey.CreateSubKey(parameter.SubKey))
            {
                if (sub != null)
                {
                    // registry情報設定
                    sub.SetValue(parameter.Key, value, parameter.RegistryValueKind);
                }
            }
        }

        #endregion

        #endregion

        #region public

        /// <summary>
        /// 起動に使用した実行ファイル名とバージョンを設定する。
        /// </summary>
        /// <param name="execAppKey">実行ファイル名.AppKey</param>
        public static void Initialize(string execAppKey)
        {
            ExecAppKey = execAppKey;
        }

        /// <summary>
        /// プログラムデータパスを取得。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>プログラムデータパス</returns>
        public static string GetProgramDataPath()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = ProgramDataPath;
            // ?? keeps a cached value and reads only when Value is null; the later cast holds
            // because Value here is only set from a ReadRegistryValue<string> result.
            parameter.Value = parameter.Value ?? ReadRegistryValue<string>(parameter);

            return (string)parameter.Value;
        }

        /// <summary>
        /// 著作権情報を取得。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>著作権情報</returns>
        public static string GetCopyright()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = Copyright;
            parameter.Value = parameter.Value ?? ReadRegistryValue<string>(parameter);

            return (string)parameter.Value;
        }

        /// <summary>
        /// メジャーバージョンを取得。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>メジャーバージョン</returns>
        public static int? GetMajorVersion()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = MajorVersion;
            // Reading as int? lets a missing DWord come back as null rather than 0, so callers can
            // tell an absent value from zero, and the read is retried on the next call.
            parameter.Value = parameter.Value ?? ReadRegistryValue<int?>(parameter);

            return (int?)parameter.Value;
        }

        /// <summary>
        /// マイナーバージョンを取得。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>マイナーバージョン</returns>
        public static string GetMinorVersion()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = MinorVersion;
            parameter.Value = parameter.Value ?? ReadRegistryValue<string>(parameter);

            return (string)parameter.Value;
        }

        /// <summary>
        /// GX-LogViewerが使用するメジャーバージョンを取得。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>メジャーバージョン</returns>
        public static int? GetGXW3MajorVersion()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = GXW3MajorVersion;
            // Reads the fixed subkey directly, so this result does not depend on Initialize having
            // been called.
            parameter.Value = parameter.Value ?? ReadRegistryValue<int?>(parameter);

            return (int?)parameter.Value;
        }

        /// <summary>
        /// GX-LogViewerが使用するマイナーバージョンを取得。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>マイナーバージョン</returns>
        public static string GetGXW3MinorVersion()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = GXW3MinorVersion;
            parameter.Value = parameter.Value ?? ReadRegistryValue<string>(parameter);

            return (string)parameter.Value;
        }

        /// <summary>
        /// CPUユニットログビューアが使用するメジャーバージョンを取得。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>メジャーバージョン</returns>
        public static int? GetCWCMajorVersion()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = CWCMajorVersion;
            parameter.Value = parameter.Value ?? ReadRegistryValue<int?>(parameter);

            return (int?)parameter.Value;
        }

        /// <summary>
        /// CPUユニットログビューアが使用するマイナーバージョンを取得。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>マイナーバージョン</returns>
        public static string GetCWCMinorVersion()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = CWCMinorVersion;
            parameter.Value = parameter.Value ?? ReadRegistryValue<string>(parameter);

            return (string)parameter.Value;
        }
        
        /// <summary>
        /// EnableENIFileImportが読み込めることを取得。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>node targetに表示するかどうか</returns>
        public static int? GetEnableENIFileImport()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = EnableENIFileImport;
            // Returns null when the per-user flag is absent; a stored integer is passed back as it
            // is, without being mapped to a boolean.
            parameter.Value = parameter.Value ?? ReadRegistryValue<int?>(parameter);

            return (int?)parameter.Value;
        }

        /// <summary>
        /// 変更履歴機能の有効・無効を確認。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>変更履歴機能の有効・無効を判定</returns>
        public static int? GetEnableSubDeviceDiagHistory()
        {
            // キャッシュを確認。キャッシュがなければ初期化
            var parameter = EnableSubDeviceDiagHistory;
            parameter.Value = parameter.Value ?? ReadRegistryValue<int?>(parameter);

            return (int?)parameter.Value;
        }

        /// <summary>
        /// Ethernet機能の有効・無効を確認。キャッシュがあればキャッシュを返す
        /// </summary>
        /// <returns>Ethernet機能の有効・無効を判定</returns>
        public static int? GetEnableSubDeviceEthernet()
        {
           var parameter = EnableSubDeviceEthernet;
           // Follows the same cache-then-read pattern as the other flags; a cached value persists
           // for the life of the process even if the registry entry changes later.
           parameter.Value = parameter.Value ?? ReadRegistryValue<int?>(parameter);

           return (int?)parameter.Value;
        }
        #endregion
    }
}
