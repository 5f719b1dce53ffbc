using System.Collections.Generic;

namespace ECResources
{
    /// <summary>
    /// ECNotifier のリソース文字列（レジストリ名、アプリ名、通知リスト URL、メッセージ）
    /// </summary>
    public class ECResources
    {
        /// <summary>
        /// Each key is a resource name. A value with {0} or {1} needs that many arguments in
        /// GetString, or string.Format throws a FormatException.
        /// </summary>
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>
        {
            { "AppName", "ECNotifier" },
            { "NotifyForm_NotifyListUrl", ECNotifier.Constants.URL_APP_ABOUT },
            { "Registry_RootHKLM", @"SOFTWARE\ECNotifier" },
            { "Registry_RootHKCU", @"SOFTWARE\ECNotifier" },
            { "Registry_KeyDefaultConfig", "DefaultConfig" },
            { "Registry_KeyOption", "Option" },
            { "Registry_KeyNotifyControl", "NotifyControl" },
            { "Registry_KeyControl", "Control" },
            { "Registry_KeyTarget", "Target" },
            { "Registry_ValueOrganic", "Organic" },
            { "Registry_ValueNoNotifier", "NoNotifier" },
            { "Registry_ValueNoRecommend", "NoRecommend" },
            { "Registry_ValueOptionRecommend", "OptionRecommend" },
            { "Registry_ValueOptionAutoUpdate", "OptionAutoUpdate" },
            { "Registry_ValueNextNotifyTiming", "NextNotifyTiming" },
            { "Registry_ValueNotifyCount", "NotifyCount" },
            { "Registry_ValueLastRoutine", "LastRoutine" },
            { "Registry_ValueLastCheck", "LastCheck" },
            { "Registry_ValueLastUpdate", "LastUpdate" },
            { "Registry_ValueLastNotify", "LastNotify" },
            { "Registry_ValueRoutineInterval", "RoutineInterval" },
            { "Registry_ValueCheckInterval", "CheckInterval" },
            { "Registry_ValueUpdateInterval", "UpdateInterval" },
            { "Registry_ValueNotifyInterval", "NotifyInterval" },
            { "Message_UpdateCheckerStarted", "Message_UpdateCheckerStarted {0}" },
            { "Message_UpdateCheckerStopped", "Message_UpdateCheckerStopped" },
            { "Message_ManualUpdateCheckStarted", "Message_ManualUpdateCheckStarted" },
            { "Message_CheckingUpdates", "Message_CheckingUpdates" },
            { "Message_ChromeRelatedCheckStarted", "Message_ChromeRelatedCheckStarted" },
            { "Message_ChromeCheckCompleted", "Message_ChromeCheckCompleted {0} {1}" },
            { "Message_ChromeNotInstalled", "Message_ChromeNotInstalled" },
            { "Message_UpdateRoutineStarted", "Message_UpdateRoutineStarted" },
            { "Message_UpdateRoutineStopped", "Message_UpdateRoutineStopped" },
            { "Message_UpdatesFound", "Message_UpdatesFound {0}" },
            { "Message_NoUpdatesAvailable", "Message_NoUpdatesAvailable" },
            { "Error_UpdateCheckerStartFailed", "Error_UpdateCheckerStartFailed {0}" },
            { "Error_UpdateCheckerStopFailed", "Error_UpdateCheckerStopFailed {0}" },
            { "Error_ManualUpdateCheckFailed", "Error_ManualUpdateCheckFailed {0}" },
            { "Error_UpdateRoutineStartFailed", "Error_UpdateRoutineStartFailed {0}" },
            { "Error_UpdateRoutineStopFailed", "Error_UpdateRoutineStopFailed {0}" },
            { "Error_UpdateCheckFailed", "Error_UpdateCheckFailed {0}" },
            { "Error_ChromeRelatedCheckFailed", "Error_ChromeRelatedCheckFailed {0}" }
        };

        /// <summary>
        /// One shared instance. Values is static, so every instance reads the same table anyway.
        /// </summary>
        public static ECResources ResourceManager { get; } = new ECResources();

        /// <summary>
        /// 名前の文字列を書式引数で整形して返す（無い名前は null）
        /// </summary>
        public string GetString(string name, params object[] args)
        {
            // An unknown name gives null, not an exception. Example:
            // GetString("Message_UpdatesFound", 3) gives "Message_UpdatesFound 3", but calling it
            // without arguments throws, because "{0}" has nothing to fill it.
            return Values.TryGetValue(name, out string format) ? string.Format(format, args) : null;
        }

        /// <summary>
        /// Each property looks up its own name through nameof. Renaming a property without renaming
        /// its key makes the property return null.
        /// </summary>
        public static class Strings
        {
            /// <summary>
            /// No arguments are passed, which works only while these values have no placeholders.
            /// </summary>
            public static string Registry_RootHKLM => ResourceManager.GetString(nameof(Registry_RootHKLM));
            public static string Registry_RootHKCU => ResourceManager.GetString(nameof(Registry_RootHKCU));
            public static string NotifyForm_NotifyListUrl => ResourceManager.GetString(nameof(NotifyForm_NotifyListUrl));
        }
    }
}
