/*
 * Turns scanner image data into Base64 by way of a temporary file. GetImageFromBuffer decodes a
 * string buffer as an image and saves it to the working directory under a UTC file-time name, and
 * ImageToBase64 reads that file, deletes it and returns its Base64 text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Lanmerel.Keep.Scanner.Helpers
{
    public static class ImageHelper
    {
        public static string GetImageFromBuffer(string imagebuffer)
        {
            if (imagebuffer != null)
            {
                char[] chArr = imagebuffer.ToCharArray();
                byte[] numArray = new byte[chArr.Length];
                for (int index = 0; index < chArr.Length; index++)
                {
                    // The cast keeps only each char's low 8 bits, so the buffer must carry one
                    // byte per char for the image to decode.
                    numArray[index] = (byte)chArr[index];
                }
                using (var memoryStream = new MemoryStream(numArray))
                {
                    var image = Image.FromStream(memoryStream);
                    var f = $"{DateTime.UtcNow.ToFileTimeUtc()}.jpg";
                    image.Save(f);
                    return f;
                }

            }
            return null;
        }
        public static string ImageToBase64(string file, ImageFormat format)
        {
            var imgb64 = Convert.ToBase64String(File.ReadAllBytes(file));
            File.Delete(file);
            return imgb64;
        }
    }
}
