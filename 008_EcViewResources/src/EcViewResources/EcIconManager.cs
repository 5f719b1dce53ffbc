/*
 * Loads WPF images by file name and keeps them in a lazily created single instance. Each name is
 * looked up first as a file in the OEM directory and otherwise as an embedded resource under the
 * namespace plus ".Icons.". Results are cached per name. The constructor converts three
 * System.Drawing system icons (question, warning, error) to PNG-backed BitmapImages once and keeps
 * them in a second cache, which GetSystemIcon reads. After ClearCache the system cache is not
 * refilled, so GetSystemIcon returns null from then on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using EcResources;
using DrawingIcon = System.Drawing.Icon;

namespace EcViewResources
{
    /// <summary>
    /// EcIconManagerクラス
    /// </summary>
    public class EcIconManager
    {

        //--------------------------------
        // Singleton
        //--------------------------------

        private static EcIconManager _instance;

        /// <summary>
        /// EcIconManagerの単一インスタンスを返します。
        /// </summary>
        public static EcIconManager Instance
        {
            get {
                // Created on first access, and that first access also pays for converting the
                // three system icons in the constructor.
                return _instance ?? (_instance = new EcIconManager());
            }
        }

        private EcIconManager() {
            IconCache = new Dictionary<string, BitmapImage>();
            // システムアイコンはキャッシュしておく
            SystemIconCache = new Dictionary<DrawingIcon, BitmapImage>();
            // Keyed by these Icon objects, so GetSystemIcon finds an entry only for a matching
            // key.
            SystemIconCache.Add(System.Drawing.SystemIcons.Question, GetIconBitmapImage(System.Drawing.SystemIcons.Question));
            SystemIconCache.Add(System.Drawing.SystemIcons.Warning, GetIconBitmapImage(System.Drawing.SystemIcons.Warning));
            SystemIconCache.Add(System.Drawing.SystemIcons.Error, GetIconBitmapImage(System.Drawing.SystemIcons.Error));
        }

        //--------------------------------
        // Properties
        //--------------------------------

        private Dictionary<string, BitmapImage> IconCache {
            get;
            set;
        }

        private Dictionary<DrawingIcon, BitmapImage> SystemIconCache {
            get;
            set;
        }

        /// <summary>
        /// A null name throws at Replace, before GetBitmapImage's null check is reached.
        /// </summary>
        public BitmapImage this[string name] {
            get {
                // '@'が含まれている場合は'.'に置き換え
                name = name.Replace('@', '.');

                if (!IconCache.ContainsKey(name)) {
                    // Caches the result even when it is null, so an unknown name still gets an
                    // entry.
                    IconCache.Add(name, GetBitmapImage(name));
                }
                return IconCache[name] ?? (IconCache[name] = GetBitmapImage(name));
            }
        }

        /// <summary>
        /// BitmapImageを取得します。
        /// </summary>
        /// <param name="imageName">ファイル名</param>
        /// <returns>BitmapImage</returns>
        public static BitmapImage GetBitmapImage(string imageName) {
            // nullまたは空の場合
            if (string.IsNullOrEmpty(imageName)) {
                // Null here is cached by the indexer like a missing image.
                return null;
            }

            // OEM用から探す
            if (Directory.Exists(EcOemDataManager.OemDirectory) &&
                File.Exists(EcOemDataManager.OemDirectory + imageName)) {
                // The name is appended to OemDirectory with no separator. For example, "close.png"
                // is found only as OemDirectory + "close.png", so that value must already end with
                // a path separator.
                return new BitmapImage(new Uri(EcOemDataManager.OemDirectory + imageName));
            }

            // 埋め込みリソースから探す
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(EcIconManager).Namespace + ".Icons." + imageName);
            if (stream == null) {
                return null;
            }

            // Icon
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            // The stream stays assigned as the image's source and is not closed here.
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Turns the icon's handle into a BitmapSource, encodes it as PNG into memory, and decodes
        /// that back into a BitmapImage.
        /// </summary>
        public static BitmapImage GetIconBitmapImage(DrawingIcon icon) {
            // Transform System.Drawing.Icon to System.Windows.Media.ImageSource (BitmapFrame)
            BitmapSource iconImage = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            // Transform BitmapFrame to BitmapImage
            BitmapImage bitmapImage = new BitmapImage();
            using (MemoryStream memoryStream = new MemoryStream()) {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(iconImage));
                encoder.Save(memoryStream);

                // The encoder leaves the position at the end, so rewind before the decoder reads.
                memoryStream.Position = 0;

                bitmapImage.BeginInit();
                // OnLoad decodes fully inside EndInit. Without it, the image would still need the
                // memory stream after the using block disposes it.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
            }
            return bitmapImage;
        }

        public BitmapImage GetSystemIcon(DrawingIcon icon) {
            // Returns null for an icon that was never cached and for every icon after ClearCache.
            return SystemIconCache.ContainsKey(icon) ? SystemIconCache[icon] : null;
        }

        //--------------------------------
        // Methods
        //--------------------------------
        public void ClearCache() {
            // Copies the keys first, because removing entries while enumerating IconCache.Keys
            // would throw InvalidOperationException.
            List<string> key = new List<string>(IconCache.Keys);
            foreach (string s in key) {
                IconCache[s] = null;
                IconCache.Remove(s);
            }
            SystemIconCache.Clear();
        }
    }
}
