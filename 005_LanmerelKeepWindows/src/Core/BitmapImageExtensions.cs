using System.IO;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public static class BitmapImageExtensions
    {
        /// <summary>
        /// An image from its file bytes (PNG, JPEG, ...), loaded at once so the stream can go; null for no bytes.
        /// </summary>
        public static BitmapImage ToBitmapImage(this byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            var image = new BitmapImage();
            using (var stream = new MemoryStream(data))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// A drawing bitmap (e.g. a QR code) as a WPF image, through its PNG bytes.
        /// </summary>
        public static BitmapImage ToImageSource(this System.Drawing.Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray().ToBitmapImage();
            }
        }
    }
}
