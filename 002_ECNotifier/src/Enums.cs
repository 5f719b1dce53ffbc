namespace ECNotifier
{
    /// <summary>
    /// アップデートサービスの状態
    /// </summary>
    public enum UpdateServiceStatus
    {
        Stopped,
        Starting,
        Running,
        Stopping
    }

    /// <summary>
    /// 非同期処理の状態（InstallEventArgs）
    /// </summary>
    public enum AsyncOperationStatus
    {
    }

    /// <summary>
    /// ブラウザエンジン
    /// </summary>
    public enum WebBrowserEngine
    {
        Chromium,
        IE
    }
}
