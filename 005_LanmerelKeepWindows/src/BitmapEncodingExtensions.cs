using System.IO;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Encodes a cropped photo (PNG) or signature (JPEG) into the bytes that are stored.
    /// </summary>
    public static class BitmapEncodingExtensions
    {
        public static byte[] ToPngBytes(this BitmapSource bitmap) => Encode(new PngBitmapEncoder(), bitmap);

        public static byte[] ToJpegBytes(this BitmapSource bitmap) => Encode(new JpegBitmapEncoder(), bitmap);

        private static byte[] Encode(BitmapEncoder encoder, BitmapSource bitmap)
        {
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
