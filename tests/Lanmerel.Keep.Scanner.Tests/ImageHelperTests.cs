using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Lanmerel.Keep.Scanner.Helpers;
using Xunit;

namespace Lanmerel.Keep.Scanner.Tests
{
    [Collection("scan files in the current folder")]
    public class ImageHelperTests
    {
        private static byte[] Jpeg(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        [Fact]
        public void A_scanner_buffer_of_one_char_per_byte_becomes_an_image_file_and_then_base64()
        {
            var jpeg = Jpeg(40, 25);
            // The SDK's BSTR buffer: each char carries one byte of the image.
            var buffer = new string(jpeg.Select(b => (char)b).ToArray());

            var file = ImageHelper.GetImageFromBuffer(buffer);

            Assert.EndsWith(".jpg", file);
            using (var image = Image.FromFile(file))
            {
                Assert.Equal(new Size(40, 25), image.Size);
            }
            var saved = File.ReadAllBytes(file);
            Assert.Equal(Convert.ToBase64String(saved), ImageHelper.ImageToBase64(file, ImageFormat.MemoryBmp));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void No_buffer_gives_no_file()
        {
            Assert.Null(ImageHelper.GetImageFromBuffer(null));
        }
    }
}
