/*
 * Runs update checks in the background by driving an UpdateController on a schedule. The
 * constructor subscribes to the controller's log and pending-update events and re-raises them as
 * LogMessage and UpdateAvailable, with this object as the sender. Start queues one check at once
 * on the thread pool, and a Threading.Timer then repeats it every interval. Each check starts the
 * controller's update routine and waits five seconds; Stop disposes the timer and stops the
 * routine. LogMessage handlers can therefore run on thread-pool threads, with level 1 for progress
 * and -1 for failures.
 */
using System;
using System.Threading.Tasks;
using System.IO;

namespace ECNotifier
{
    using ECResources = global::ECResources.ECResources;

    /// <summary>
    /// バックグラウンドで更新をチェックするクラス
    /// </summary>
    public class UpdateChecker
    {
        /// <summary>
        /// Start creates this and Stop nulls it. It is the reference that keeps the periodic timer
        /// from being collected.
        /// </summary>
        private System.Threading.Timer _timer;
        private readonly UpdateController _updateController;
        private readonly int _checkIntervalMinutes;

        /// <summary>
        /// 更新が利用可能になった時に発生するイベント
        /// </summary>
        public event EventHandler<UpdateEventArgs> UpdateAvailable;

        /// <summary>
        /// ログメッセージが発生した時のイベント
        /// </summary>
        public event EventHandler<LogEventArgs> LogMessage;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="checkIntervalMinutes">チェック間隔（分）</param>
        public UpdateChecker(int checkIntervalMinutes = 60)
        {
            _checkIntervalMinutes = checkIntervalMinutes;
            _updateController = new UpdateController();
            // Subscribing before any check runs means the controller's messages from the very
            // first check are already forwarded.
            _updateController.LogEvent += OnLogEvent;
            _updateController.TargetUpdatePending += OnUpdateAvailable;
        }

        /// <summary>
        /// バックグラウンドでの更新チェックを開始
        /// </summary>
        public void Start()
        {
            try
            {
                // The interval is passed to GetString as a format value, so it is inserted into
                // the message text.
                OnLogMessage(1, ECResources.ResourceManager.GetString("Message_UpdateCheckerStarted", _checkIntervalMinutes));
                
                // 初回チェックを開始
                _ = Task.Run(CheckForUpdatesAsync);

                // タイマーを設定してバックグラウンドチェック
                var interval = TimeSpan.FromMinutes(_checkIntervalMinutes);
                // The first tick comes one full interval after Start, because the check queued
                // just above covers time zero. With the default of 60 minutes, checks run at 0,
                // 60, 120 minutes and so on. A zero interval makes the timer fire only once. A
                // negative interval throws here and is logged as a start failure, after the first
                // check has already been queued.
                _timer = new System.Threading.Timer(TimerCallback, null, interval, interval);
            }
            catch (Exception ex)
            {
                OnLogMessage(-1, ECResources.ResourceManager.GetString("Error_UpdateCheckerStartFailed", ex.Message));
            }
        }

        /// <summary>
        /// バックグラウンドでの更新チェックを停止
        /// </summary>
        public void Stop()
        {
            try
            {
                // Disposing stops future ticks, but a check already queued with Task.Run still
                // runs to the end.
                _timer?.Dispose();
                _timer = null;
                _updateController?.StopUpdateRoutine();
                OnLogMessage(1, ECResources.ResourceManager.GetString("Message_UpdateCheckerStopped"));
            }
            catch (Exception ex)
            {
                OnLogMessage(-1, ECResources.ResourceManager.GetString("Error_UpdateCheckerStopFailed", ex.Message));
            }
        }

        /// <summary>
        /// 手動で更新チェックを実行
        /// </summary>
        /// <returns>更新チェック開始が成功したかどうか</returns>
        public async Task<bool> CheckNowAsync()
        {
            try
            {
                OnLogMessage(1, ECResources.ResourceManager.GetString("Message_ManualUpdateCheckStarted"));
                // The result is whether the routine started, so a successful call waits at least
                // the five-second delay before it returns true.
                return await CheckForUpdatesAsync();
            }
            catch (Exception ex)
            {
                OnLogMessage(-1, ECResources.ResourceManager.GetString("Error_ManualUpdateCheckFailed", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// タイマーコールバック
        /// </summary>
        /// <param name="state">状態</param>
        private void TimerCallback(object? state)
        {
            // Each tick hands the check to the thread pool and returns at once, so the five-second
            // wait never holds the timer thread.
            _ = Task.Run(CheckForUpdatesAsync);
        }

        /// <summary>
        /// 更新をチェックする
        /// </summary>
        /// <returns>更新チェック開始が成功したかどうか</returns>
        private async Task<bool> CheckForUpdatesAsync()
        {
            try
            {
                OnLogMessage(1, ECResources.ResourceManager.GetString("Message_CheckingUpdates"));
                
                // Only whether the routine started is checked here. A pending update is signalled
                // separately through TargetUpdatePending, which is forwarded as UpdateAvailable.
                bool success = _updateController.StartUpdateRoutine();
                
                if (!success)
                {
                    // An empty string is passed as the format value.
                    OnLogMessage(-1, ECResources.ResourceManager.GetString("Error_UpdateRoutineStartFailed", ""));
                    return false;
                }

                // 5秒待機
                await Task.Delay(5000);
                
                // True means the routine was started, not that an update was found or installed.
                return true;
            }
            catch (Exception ex)
            {
                OnLogMessage(-1, ECResources.ResourceManager.GetString("Error_UpdateCheckFailed", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Chrome関連の状態をチェック
        /// </summary>
        public async Task<bool> CheckChromeRelatedAsync()
        {
            // Returns true whenever no exception escapes, whether or not Chrome is present. The
            // two flags are only logged.
            try
            {
                OnLogMessage(1, ECResources.ResourceManager.GetString("Message_ChromeRelatedCheckStarted"));
                
                // Chrome が存在するかチェック
                if (await CheckChromeExistsAsync())
                {
                    // Chrome拡張機能チェック
                    bool extensionExists = await CheckChromeExtensionAsync();
                    
                    // Chrome ホームページチェック
                    bool homePage = await CheckChromeHomePageAsync();
                    
                    // The two flags go in as format values, so they appear in the text. Both
                    // helper checks currently always return false.
                    OnLogMessage(1, ECResources.ResourceManager.GetString("Message_ChromeCheckCompleted", extensionExists, homePage));
                }
                else
                {
                    OnLogMessage(1, ECResources.ResourceManager.GetString("Message_ChromeNotInstalled"));
                }

                return true; // Chrome チェック処理が完了
            }
            catch (Exception ex)
            {
                OnLogMessage(-1, ECResources.ResourceManager.GetString("Error_ChromeRelatedCheckFailed", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Chrome が インストールされているかチェック
        /// </summary>
        private async Task<bool> CheckChromeExistsAsync()
        {
            await Task.Delay(100); // 非同期処理のシミュレーション

            try
            {
                // 一般的なChromeインストールパスをチェック
                string chromePath1 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + 
                    "\\Google\\Chrome\\Application\\chrome.exe";
                string chromePath2 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + 
                    "\\Google\\Chrome\\Application\\chrome.exe";
                
                // Only these two machine-wide install folders are probed, and a chrome.exe in
                // either one counts as installed.
                return File.Exists(chromePath1) || File.Exists(chromePath2);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Chrome拡張機能配置をチェック
        /// </summary>
        private async Task<bool> CheckChromeExtensionAsync()
        {
            await Task.Delay(100); // 非同期処理のシミュレーション

            return false;
        }

        /// <summary>
        /// Chrome ホームページチェック
        /// </summary>
        private async Task<bool> CheckChromeHomePageAsync()
        {
            await Task.Delay(100); // 非同期処理のシミュレーション

            return false;
        }

        /// <summary>
        /// ログイベントをハンドルして外部に送信
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">ログイベント引数</param>
        private void OnLogEvent(object? sender, LogEventArgs e)
        {
            // The controller's level and text are forwarded unchanged.
            OnLogMessage(e.LogEvent, e.LogText);
        }

        /// <summary>
        /// 更新可能イベントをハンドルして外部に送信
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">更新イベント引数</param>
        private void OnUpdateAvailable(object? sender, UpdateEventArgs e)
        {
            // The controller's event arguments are passed on as they are, but the sender becomes
            // this UpdateChecker.
            UpdateAvailable?.Invoke(this, e);
        }

        /// <summary>
        /// ログメッセージを発生させる
        /// </summary>
        /// <param name="logEvent">ログイベントタイプ</param>
        /// <param name="message">メッセージ</param>
        private void OnLogMessage(int logEvent, string message)
        {
            // With no subscribers, the message is dropped. The null-conditional reads the delegate
            // once, so a handler removed at the same moment cannot cause a call on null.
            LogMessage?.Invoke(this, new LogEventArgs
            {
                LogEvent = logEvent,
                LogText = message
            });
        }

        /// <summary>
        /// リソースを解放する
        /// </summary>
        public void Dispose()
        {
            // Does the same as Stop. The timer part tolerates repeated calls, because the timer
            // reference is null-checked and then cleared.
            Stop();
        }
    }
}
