/*
 * Defines the selectable themes and maps each one, through a single lazily created ThemeManager,
 * to a description and an ordered list of XAML file names. The ThemeHelper extension methods read
 * that map. LoadTheme replaces the application's merged resource dictionaries. It loads each
 * listed file from the embedded resources under the namespace plus ".Themes.", then Main.xaml
 * last. Because later merged dictionaries take precedence on key lookup, Main.xaml overrides the
 * theme files and the order of each list matters. LoadTheme needs a running WPF Application, since
 * it uses Application.Current.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using EcResources;
using Logger = EcResources.Logger;

namespace EcViewResources
{
    /// <summary>
    /// アプリケーションで利用される可能性のあるテーマです。
    /// </summary>
    public enum Theme
    {
        /// <summary>
        /// IG風のテーマです。
        /// </summary>
     
        EIgTheme  = 0,

        /// <summary>
        /// Office 2010 Blue 風のテーマです。
        /// </summary>
      
        EOffice2010Blue  = 1,


        /// <summary>
        /// Windows XP 風のテーマです。
        /// </summary>
        
        ELunaNormal  = 2,

        /// <summary>
        /// Office 2007 黒風のテーマです。
        /// </summary>
        
        EOffice2K7Black  = 3,

        /// <summary>
        /// Office 2007 銀風のテーマです。
        /// </summary>
       
        EOffice2K7Silver  = 4,

        /// <summary>
        /// テーマの数を表します。
        /// </summary>
        ENumberOfThemes
    }

    /// <summary>
    /// テーマの情報を格納するクラスです。
    /// </summary>
    public class ThemeDescriptor
    {
        /// <summary>
        /// テーマの説明文です。
        /// </summary>
        public string Description;

        /// <summary>
        /// テーマに含まれるリソースのジェネリックリストです。
        /// </summary>
        public IList<string> ThemeFileNames = new List<string>();

    }

    /// <summary>
    /// テーマの拡張機能を表すstatic クラスです。
    /// </summary>
    public static class ThemeHelper
    {
        /// <summary>
        /// テーマのデスクリプタを取得します。
        /// </summary>
        /// <param name="theme">説明を取得したい テーマ@要素</param>
        /// <returns>ThemeDescriptor</returns>
        public static ThemeDescriptor GetDescriptor(this Theme theme)
        {
            // Throws KeyNotFoundException for ENumberOfThemes, or for any cast value that has no
            // entry in AllThemes.
            return ThemeManager.Instance.AllThemes[theme];
        }

        /// <summary>
        /// テーマの説明を取得します。
        /// </summary>
        /// <param name="theme">説明を取得したい テーマ@要素</param>
        /// <returns>テーマの説明文</returns>
        public static string GetDescription(this Theme theme)
        {
            // Throws the same exceptions as GetDescriptor for themes that have no entry.
            return GetDescriptor(theme).Description;
        }
    }

    /// <summary>
    /// Xamlをもとに、テーマを作成するクラスです。
    /// </summary>
    public class ThemeManager
    {
        private static ThemeManager _instance;
        /// <summary> 本クラスのインスタンスを取得します。 </summary>
        public static ThemeManager Instance
        {
            get
            {
                // Lazily created on first use, which also fills AllThemes.
                return _instance ?? (_instance = new ThemeManager());
            }
        }

        /// <summary>
        /// 使用する可能性のあるテーマのディクショナリです。
        /// </summary>
        public readonly Dictionary<Theme, ThemeDescriptor> AllThemes = new Dictionary<Theme, ThemeDescriptor>();

        /// <summary>
        /// Static field initializers run before the first instance is built, so the descriptor
        /// fields below are already set here even though they appear later in the file. Five
        /// entries are added and ENumberOfThemes gets none.
        /// </summary>
        private ThemeManager()
        {
            AllThemes.Add(Theme.EIgTheme, IgTheme);
            AllThemes.Add(Theme.ELunaNormal, LunaTheme);
            AllThemes.Add(Theme.EOffice2K7Black, Office2K7BlackTheme);
            AllThemes.Add(Theme.EOffice2K7Silver, Office2K7SilverTheme);
            AllThemes.Add(Theme.EOffice2010Blue, Office2010BlueTheme);
        }

        /// <summary>
        /// The list order is the merge order in LoadTheme, so a file later in the list overrides
        /// earlier keys.
        /// </summary>
        private static readonly ThemeDescriptor Office2010BlueTheme = new ThemeDescriptor
            {
                Description = "Office 2010 Blue Theme",
                ThemeFileNames = new List<string>
                {
                    "Theme_Office2010Blue.xaml",
                    "Office2010Blue.xamMenu.xaml",
                    "Office2010Blue.xamDataTree.xaml",
                    "Office2010Blue.xamGrid.xaml"
                }
            };

        private static readonly ThemeDescriptor IgTheme = new ThemeDescriptor
            {
                Description = "IG Theme",
                ThemeFileNames = new List<string>
                {
                    "Theme_IGTheme.xaml",
                    "IG.xamMenu.xaml",
                    "IG.xamDataTree.xaml",
                    "IG.xamGrid.xaml"
                },
            };

        /// <summary>
        /// Only one resource file is loaded for this theme, followed by Main.xaml.
        /// </summary>
        private static readonly ThemeDescriptor Office2K7BlackTheme =
            new ThemeDescriptor
            {
                Description = "Office 2007 Black Theme",
                ThemeFileNames = new List<string> { "Theme_Office2k7BlackBrushes.xaml" },
              
            };

        private static readonly ThemeDescriptor Office2K7SilverTheme =
            new ThemeDescriptor
            {
                Description = "Office 2007 Silver Theme",
                ThemeFileNames = new List<string> { "Theme_Office2k7Silver.xaml" },
            };

        private static readonly ThemeDescriptor LunaTheme = new ThemeDescriptor
            {
                Description = "Luna Theme",
                ThemeFileNames = new List<string> { "Theme_LunaNormal.xaml" },
            };

        /// <summary>
        /// xamlファイルを読み込みます。
        /// </summary>
        /// <param name="fileName">読み込むファイルのパス</param>
        private void LoadThemeFile(string fileName)
        {
            // Example: "Main.xaml" resolves to "EcViewResources.Themes.Main.xaml".
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(ThemeManager).Namespace + ".Themes." + fileName);
            // The file is skipped whenever AssertArgument returns true, while the files already
            // merged stay in place. Its result for a null stream is decided inside Logger.
            if (Logger.InternalError.AssertArgument(stream != null, "ThemeManager: stream is null.")) {
                return;
            }

            // Throws InvalidCastException if the XAML root is not a ResourceDictionary.
            ResourceDictionary themeResourceDictionary = (ResourceDictionary)XamlReader.Load(stream);
            // Appended after the dictionaries already merged, so its keys take precedence over
            // theirs.
            Application.Current.Resources.MergedDictionaries.Add(themeResourceDictionary);
        }

        /// <summary>
        ///  テーマを読み込みます。
        /// </summary>
        /// <param name="theme">適用したいテーマ</param>
        public void LoadTheme(Theme theme)
        {

            #region Main.xamlと個別のテーマファイルを読み込む

            // Removes every merged dictionary, including the previous theme and Main.xaml, before
            // the new set is loaded.
            Application.Current.Resources.MergedDictionaries.Clear();
            foreach (string fileName in theme.GetDescriptor().ThemeFileNames) {
                LoadThemeFile(fileName);
            }
            // Loaded last so its resources win over any same-named keys in the theme files.
            LoadThemeFile("Main.xaml");

            #endregion

        }


    }
}
