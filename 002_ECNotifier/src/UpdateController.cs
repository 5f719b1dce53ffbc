/*
 * Runs a repeating background update check and reports what it finds through events.
 * StartUpdateRoutine sets a running flag and starts RunUpdateCheckLoop on the thread pool. Each
 * pass calls CheckForUpdates, which gets a list from GetAvailableUpdates and raises
 * TargetUpdatePending once per entry. The loop then waits an hour, or ten minutes after an error.
 * StopUpdateRoutine clears the flag and bumps a generation counter, and the loop reads both only
 * between passes.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ECNotifier
{
    using ECResources = global::ECResources.ECResources;

    /// <summary>
    /// アップデート通知イベント引数
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        /// <summary>
        /// GetAvailableUpdates fills this together with Detail and NotifyListUrl, and leaves
        /// Result, IsPending and UpdateInfoID at their defaults.
        /// </summary>
        public string TargetID { get; set; }
        public int Result { get; set; }
        public string Detail { get; set; }
        public bool IsPending { get; set; }
        public string NotifyListUrl { get; set; }
        public string UpdateInfoID { get; set; }
    }

    /// <summary>
    /// インストールイベント引数
    /// </summary>
    public class InstallEventArgs : EventArgs
    {
        public AsyncOperationStatus Status { get; set; }
        public string ID { get; set; }
        public bool Result { get; set; }
        public object Extra { get; set; }
    }

    /// <summary>
    /// ログイベント引数
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public int LogEvent { get; set; }
        public string LogText { get; set; }
    }

    /// <summary>
    /// ECアップデートコントローラークラス
    /// </summary>
    public class UpdateController
    {
        // アップデートサービスの状態
        private UpdateServiceStatus _status;
        /// <summary>
        /// StartUpdateRoutine sets this, so a second call returns true without starting another
        /// loop; StopUpdateRoutine clears it.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Each stop increments this, and a loop keeps the value it read when it began, so an older
        /// loop ends at its next check even after a new start has set _isRunning back to true.
        /// </summary>
        private int _generation;

        // イベント定義
        public event EventHandler<LogEventArgs> LogEvent;
        public event EventHandler<EventArgs> StatusChanged;
        public event EventHandler<UpdateEventArgs> TargetUpdated;
        public event EventHandler<InstallEventArgs> InstallEvent;
        public event EventHandler<UpdateEventArgs> TargetUpdatePending;
        public event EventHandler<UpdateEventArgs> TargetRecommendPending;

        /// <summary>
        /// アップデートサービスの状態
        /// </summary>
        public UpdateServiceStatus Status
        {
            get { return _status; }
            private set 
            { 
                // Every assignment raises StatusChanged, even if the value does not change, so a
                // stop raises it twice in a row: first Stopping, then Stopped.
                _status = value;
                OnStatusChanged();
            }
        }

        /// <summary>
        /// アップデートルーチンを開始する（非同期）
        /// </summary>
        /// <returns>アップデートルーチンが正常に開始したかどうか</returns>
        public bool StartUpdateRoutine()
        {
            try
            {
                if (_isRunning)
                    return true;

                _isRunning = true;
                Status = UpdateServiceStatus.Starting;

                // バックグラウンドタスクとして実行
                Task.Run(async () =>
                {
                    // Running is set inside the task, so this change and its StatusChanged event
                    // happen on a thread-pool thread, after Starting was raised on the caller's
                    // thread.
                    Status = UpdateServiceStatus.Running;
                    OnLogEvent(1, ECResources.ResourceManager.GetString("Message_UpdateRoutineStarted"));
                    
                    await RunUpdateCheckLoop();
                });

                // The task is not awaited, so failures inside the loop never reach the catch
                // below; that catch only sees exceptions thrown synchronously, such as one from a
                // StatusChanged handler when Starting is set.
                return true;
            }
            catch (Exception ex)
            {
                OnLogEvent(-1, ECResources.ResourceManager.GetString("Error_UpdateRoutineStartFailed", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// アップデートルーチンを停止する
        /// </summary>
        public void StopUpdateRoutine()
        {
            try
            {
                _isRunning = false;
                // After a stop followed by a new start, the flag is true again, and only the
                // changed generation makes the older loop exit.
                _generation++;
                Status = UpdateServiceStatus.Stopping;
                
                OnLogEvent(1, ECResources.ResourceManager.GetString("Message_UpdateRoutineStopped"));
                Status = UpdateServiceStatus.Stopped;
            }
            catch (Exception ex)
            {
                OnLogEvent(-1, ECResources.ResourceManager.GetString("Error_UpdateRoutineStopFailed", ex.Message));
            }
        }

        /// <summary>
        /// アップデートチェックの無限ループ
        /// </summary>
        private async Task RunUpdateCheckLoop()
        {
            int generation = _generation;
            // Both conditions are checked only after a pass and its wait, so a stopped loop may
            // sleep up to an hour before ending; for example, the loop captures 3, Stop makes it
            // 4, and the next check fails.
            while (_isRunning && generation == _generation)
            {
                try
                {
                    await CheckForUpdates();
                    
                    // 1時間待機
                    await Task.Delay(TimeSpan.FromHours(1));
                }
                catch (Exception ex)
                {
                    // CheckForUpdates logs its own errors, so this branch sees only exceptions
                    // that escape it, for instance one thrown by a LogEvent handler inside its
                    // catch.
                    OnLogEvent(-1, ECResources.ResourceManager.GetString("Error_UpdateCheckFailed", ex.Message));
                    
                    // エラーが発生した場合は10分後に再試行
                    await Task.Delay(TimeSpan.FromMinutes(10));
                }
            }
        }

        /// <summary>
        /// アップデートをチェックする
        /// </summary>
        private async Task CheckForUpdates()
        {
            try
            {
                OnLogEvent(1, ECResources.ResourceManager.GetString("Message_CheckingUpdates"));

                await Task.Delay(1000); // プレースホルダー
                
                // アップデート情報を取得
                var updates = await GetAvailableUpdates();
                // An empty list logs a no-updates message; otherwise the count is logged and each
                // entry is raised separately, in list order.
                if (updates.Count > 0)
                {
                    OnLogEvent(1, ECResources.ResourceManager.GetString("Message_UpdatesFound", updates.Count));
                    foreach (var update in updates)
                    {
                        OnTargetUpdatePending(update);
                    }
                }
                else
                {
                    OnLogEvent(1, ECResources.ResourceManager.GetString("Message_NoUpdatesAvailable"));
                }
            }
            catch (Exception ex)
            {
                OnLogEvent(-1, ECResources.ResourceManager.GetString("Error_UpdateCheckFailed", ex.Message));
            }
        }

        /// <summary>
        /// 利用可能なアップデートを取得する
        /// </summary>
        /// <returns>アップデート情報のリスト</returns>
        private async Task<List<UpdateEventArgs>> GetAvailableUpdates()
        {
            // サンプル実装
            await Task.Delay(500);
            
            // Every call builds and returns a new one-element list, so each pass raises
            // TargetUpdatePending for the same target.
            return new List<UpdateEventArgs>
            {
                // テスト用のサンプルデータ
                new UpdateEventArgs
                {
                    TargetID = "TestTarget1",
                    Detail = "テストアップデート1",
                    NotifyListUrl = ECResources.Strings.NotifyForm_NotifyListUrl
                }
            };
        }

        #region イベント発火メソッド

        /// <summary>
        /// Throughout this class, level 1 goes with the Message_ resource texts and -1 with the
        /// Error_ texts.
        /// </summary>
        protected virtual void OnLogEvent(int logEvent, string logText)
        {
            LogEvent?.Invoke(this, new LogEventArgs { LogEvent = logEvent, LogText = logText });
        }

        protected virtual void OnStatusChanged()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnTargetUpdated(UpdateEventArgs updateArgs)
        {
            TargetUpdated?.Invoke(this, updateArgs);
        }

        protected virtual void OnInstallEvent(InstallEventArgs installArgs)
        {
            InstallEvent?.Invoke(this, installArgs);
        }

        /// <summary>
        /// CheckForUpdates calls this once per entry and passes the list's own object to handlers.
        /// </summary>
        protected virtual void OnTargetUpdatePending(UpdateEventArgs updateArgs)
        {
            TargetUpdatePending?.Invoke(this, updateArgs);
        }

        protected virtual void OnTargetRecommendPending(UpdateEventArgs updateArgs)
        {
            TargetRecommendPending?.Invoke(this, updateArgs);
        }

        #endregion
    }
}
