using Mileria.Ec.Resources;
/// 
/// 本プロジェクトで使用するバージョン設定
/// 
namespace Mileria.Version
{
    /// <summary>
    /// Each member is const, so callers compile its value directly into their own code; a changed
    /// value only takes effect where those callers are rebuilt.
    /// </summary>
    static class AppVersion
    {
        /// <summary>タイトル</summary>
        internal const string Title = AppResources.EmptyTitle;
        /// <summary>会社名</summary>
        internal const string Company = "Example Industries Ltd.";
        /// <summary>製品名</summary>
        internal const string Product = "EtherCAT Configuration";
        /// <summary>著作権情報</summary>
        internal const string Copyright = "Copyright(C) 2024 Example Industries Ltd.";
        /// <summary>製品バージョン</summary>
        internal const string Version = "1.2.0.1";
        /// <summary>ファイルバージョン</summary>
        internal const string FileVersion = "1.02.0.1";
    }
};
