using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace EcViewModel
{
    /// <summary>
    /// Turns encoded image data (ESI and EMI icons) into images and back; each distinct image is
    /// decoded once.
    /// </summary>
    public class EcIconCache
    {
        private static EcIconCache _instance;
        private readonly Dictionary<string, BitmapImage> _images = new Dictionary<string, BitmapImage>();

        public static EcIconCache Instance
        {
            get { return _instance ?? (_instance = new EcIconCache()); }
        }

        private EcIconCache()
        {
        }

        /// <summary>
        /// Null for missing or undecodable data.
        /// </summary>
        public BitmapImage ArrayToImage(byte[] encodedImgData)
        {
            if (encodedImgData == null || encodedImgData.Length == 0)
                return null;

            // The Base64 text of the bytes is the key, so equal data in different arrays shares
            // one image. Entries are never removed.
            string key = Convert.ToBase64String(encodedImgData);
            BitmapImage image;
            // The lock is not held while decoding, so two threads may decode the same data; the
            // later one overwrites the entry.
            lock (_images)
            {
                if (_images.TryGetValue(key, out image))
                    return image;
            }

            try
            {
                using (var stream = new MemoryStream(encodedImgData))
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the stream can be disposed
                    // right after.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    // Frozen images can be used from any thread, which a shared cache needs.
                    image.Freeze();
                }
            }
            catch (NotSupportedException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }

            lock (_images)
            {
                _images[key] = image;
            }
            return image;
        }

        /// <summary>
        /// The image encoded as PNG; null for no image.
        /// </summary>
        public byte[] ArrayFromImage(BitmapImage imageSource)
        {
            if (imageSource == null)
                return null;

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(imageSource));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
