using System.IO;
using System.Windows.Media.Imaging;

namespace DalnoDex.Common.Utils
{
    public static class BitmapImageExtension
    {
        /// <summary>
        /// Decodes image bytes (PNG, JPEG, ...) into a frozen BitmapImage.
        /// </summary>
        public static BitmapImage ToBitmapImage(this byte[] bytes)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the stream can be disposed
                // right after.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            // Freezing makes the image read-only and usable from threads other than the one that
            // created it.
            image.Freeze();
            return image;
        }
    }
}
