/*
 * Holds the fixed values the notifier shares: default intervals, notification window sizes and
 * timings, timer and event IDs, option codes, UI colours, and registry key and value names.
 * Numbers and plain strings are compile-time const. Every registry name and the application name
 * are properties that look up a resource string on each access. So they follow the current UI
 * culture, and they cannot be used where a constant expression is required, such as a switch label
 * or an attribute argument. The colours are static readonly because System.Drawing.Color cannot be
 * const.
 */
using System.Text;

namespace ECNotifier
{
    using ECResources = global::ECResources.ECResources;

    /// <summary>
    /// ECNotifier アプリケーションで使用される静的定数定義
    /// </summary>
    public static class Constants
    {
        // デフォルト値
        public const int DEFAULT_ROUTINE_INTERVAL = 60;
        /// <summary>
        /// These intervals, like the one above, are bare integers. Nothing here attaches a unit, so
        /// the code that reads them decides it.
        /// </summary>
        public const int DEFAULT_CHECK_INTERVAL = 1440;
        public const int DEFAULT_UPDATE_INTERVAL = 1440;
        public const int DEFAULT_NOTIFY_INTERVAL = 7200;
        public const string LNK_FILE_NAME = "ELNOVEX アップデートセンター.lnk";
        public const string URL_APP_ABOUT = "https://service.elnovex.example/update_center/";
        /// <summary>
        /// The list rectangle below is 375 − 5 = 370 pixels wide inside this 380-pixel width, which
        /// leaves 5 on each side. It is 200 − 95 = 105 pixels tall inside the 250-pixel dialog.
        /// </summary>
        public const int NOTIFY_DLG_HEIGHT = 250;
        public const int NOTIFY_DLG_WIDTH = 380;
        
        // 通知アニメーション設定
        public const int NOTIFY_TIME_SHOW = 500;     // 表示時間（ミリ秒）
        /// <summary>
        /// The show and hide phases take 500 ms each and the stay phase takes 30000 ms. A
        /// notification that goes through all three therefore lasts about 31 seconds.
        /// </summary>
        public const int NOTIFY_TIME_STAY = 30000;   // 滞在時間（ミリ秒）
        public const int NOTIFY_TIME_HIDE = 500;     // 非表示時間（ミリ秒）
        public const int NOTIFY_INCREACEMENT = 3;    // アニメーションステップ
        
        // 通知UI寸法
        public const int NOTIFY_TITLE_HEIGHT = 35;   // タイトルバー高さ
        public const int NOTIFY_TEXT_HEIGHT = 55;    // テキスト領域高さ
        public const int NOTIFY_BACK_MARGIN = 5;     // 背景マージン
        public const int NOTIFY_BUTTON_HEIGHT = 30;  // ボタン高さ
        public const int NOTIFY_BUTTON_MARGIN = 10;  // ボタンマージン
        public const int NOTIFY_LIST_LEFT = 5;       // リスト左端
        /// <summary>
        /// The numbers add up. List top = title height + text height + background margin = 35 + 55
        /// + 5 = 95. Below the list bottom at 200, the 50 pixels left in the 250-pixel dialog equal
        /// button margin + button height + button margin = 10 + 30 + 10.
        /// </summary>
        public const int NOTIFY_LIST_TOP = 95;       // リスト上端
        public const int NOTIFY_LIST_RIGHT = 375;    // リスト右端
        public const int NOTIFY_LIST_BOTTOM = 200;   // リスト下端

        // タイマー設定
        public const int TIMER_JUID_UPDATE = 3600000;     // 1時間（ミリ秒）
        public const int IDT_JUID = 0;                    // タイマーID

        // イベントID
        public const int NOTIFIER_EVENT_ID_UPDATE = 1;    // ECNotifierアップデートイベントID  
        public const int NOTIFIER_EVENT_ID_INSTALL = 2;   // ECNotifierインストールイベントID  

        // DLL名
        public const string EUC_UI_HELPER_DLL = "EUCUIHelper.dll";        // ELNOVEX アップデートセンター UI ヘルパー

        // レジストリ値
        public static string REG_KEY_ORGANIC => ECResources.ResourceManager.GetString("Registry_RootHKCU");
        public static string REG_VALUE_ORGANIC => ECResources.ResourceManager.GetString("Registry_ValueOrganic");

        // ログ設定
        public const int LOG_EVENT_INFO = 0;              // ログイベント

        // RECOMMEND Option Constants
        public const int OPTION_RECOMMEND_ALL = 0;
        public const int OPTION_RECOMMEND_MANUAL = 1;
        /// <summary>
        /// The default is the same code as OPTION_RECOMMEND_ALL (0).
        /// </summary>
        public const int DEFAULT_OPTION_RECOMMEND = 0;

        // AUTOUPDATE Option Constants
        public const int OPTION_AUTOUPDATE_AUTO = 0;
        public const int OPTION_AUTOUPDATE_NOTIFY = 1;
        public const int OPTION_AUTOUPDATE_NONE = 2;
        /// <summary>
        /// The default is the same code as OPTION_AUTOUPDATE_AUTO (0). The defined codes run from 0
        /// to 2.
        /// </summary>
        public const int DEFAULT_OPTION_AUTOUPDATE = 0;


        // デフォルト設定
        public static string REG_KEY_DEFAULTCONFIG => ECResources.ResourceManager.GetString("Registry_KeyDefaultConfig");
        public static string REG_KEY_DEFAULTCONFIG_NONOTIFIER => ECResources.ResourceManager.GetString("Registry_ValueNoNotifier");
        public static string REG_KEY_DEFAULTCONFIG_NORECOMMEND => ECResources.ResourceManager.GetString("Registry_ValueNoRecommend");

        // サブキー
        public static string REG_KEY_OPTION => ECResources.ResourceManager.GetString("Registry_KeyOption");
        public static string REG_VAL_OPTION_RECOMMEND => ECResources.ResourceManager.GetString("Registry_ValueOptionRecommend");
        public static string REG_VAL_OPTION_AUTOUPDATE => ECResources.ResourceManager.GetString("Registry_ValueOptionAutoUpdate");
        public static string REG_KEY_NOTIFYCONTROL => ECResources.ResourceManager.GetString("Registry_KeyNotifyControl");
        public static string REG_VALUE_NEXTNOTIFYTIMING => ECResources.ResourceManager.GetString("Registry_ValueNextNotifyTiming");
        public static string REG_VALUE_NOTIFYCOUNT => ECResources.ResourceManager.GetString("Registry_ValueNotifyCount");
        public static string REG_KEY_CONTROL => ECResources.ResourceManager.GetString("Registry_KeyControl");
        public static string REG_KEY_TARGET => ECResources.ResourceManager.GetString("Registry_KeyTarget");
        public static string REG_VAL_LAST_ROUTINE => ECResources.ResourceManager.GetString("Registry_ValueLastRoutine");
        public static string REG_VAL_LAST_CHECK => ECResources.ResourceManager.GetString("Registry_ValueLastCheck");
        public static string REG_VAL_LAST_UPDATE => ECResources.ResourceManager.GetString("Registry_ValueLastUpdate");
        public static string REG_VAL_LAST_NOTIFY => ECResources.ResourceManager.GetString("Registry_ValueLastNotify");
        public static string REG_VAL_ROUTINE_INTERVAL => ECResources.ResourceManager.GetString("Registry_ValueRoutineInterval");
        public static string REG_VAL_CHECK_INTERVAL => ECResources.ResourceManager.GetString("Registry_ValueCheckInterval");
        public static string REG_VAL_UPDATE_INTERVAL => ECResources.ResourceManager.GetString("Registry_ValueUpdateInterval");
        public static string REG_VAL_NOTIFY_INTERVAL => ECResources.ResourceManager.GetString("Registry_ValueNotifyInterval");
        public static string APP_NAME => ECResources.ResourceManager.GetString("AppName");


        // カラー定義 (Windows.UI.Color ではなく System.Drawing.Color)
        public static readonly System.Drawing.Color COLOR_UI_BASE = System.Drawing.Color.FromArgb(7, 178, 231);      // ブランド基本色
        public static readonly System.Drawing.Color COLOR_NOTIFY_TITLE = System.Drawing.Color.White;                 // 通知タイトル背景
        public static readonly System.Drawing.Color COLOR_NOTIFY_HEADER = System.Drawing.Color.FromArgb(236, 105, 65);   // 通知ヘッダーテキスト
        public static readonly System.Drawing.Color COLOR_NOTIFY_TEXT = System.Drawing.Color.FromArgb(98, 98, 98);      // 通知本文テキスト
        public static readonly System.Drawing.Color COLOR_NOTIFY_LIST = System.Drawing.Color.FromArgb(229, 229, 229);    // 通知リスト背景
        public static readonly System.Drawing.Color COLOR_NOTIFY_BACK = System.Drawing.Color.FromArgb(238, 238, 238);    // 通知背景
    }
}
