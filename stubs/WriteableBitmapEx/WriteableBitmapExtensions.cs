// Stand-in for WriteableBitmapEx (WriteableBitmapEx.Wpf): the Crop and Resize extensions the photo and signature capture call.
namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        public enum Interpolation { NearestNeighbor, Bilinear }

        private static int[] Pixels(BitmapSource bmp)
        {
            var src = bmp.Format == PixelFormats.Pbgra32 ? bmp : new FormatConvertedBitmap(bmp, PixelFormats.Pbgra32, null, 0);
            var pixels = new int[src.PixelWidth * src.PixelHeight];
            src.CopyPixels(pixels, src.PixelWidth * 4, 0);
            return pixels;
        }

        private static WriteableBitmap Create(int width, int height, int[] pixels, double dpiX, double dpiY)
        {
            var result = new WriteableBitmap(width, height, dpiX, dpiY, PixelFormats.Pbgra32, null);
            result.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
            return result;
        }

        // The rectangle is clipped to the bitmap; a rectangle wholly outside it is refused.
        public static WriteableBitmap Crop(this WriteableBitmap bmp, int x, int y, int width, int height)
        {
            int srcWidth = bmp.PixelWidth, srcHeight = bmp.PixelHeight;
            if (x < 0) { width += x; x = 0; }
            if (y < 0) { height += y; y = 0; }
            width = Math.Min(width, srcWidth - x);
            height = Math.Min(height, srcHeight - y);
            if (width <= 0 || height <= 0) throw new ArgumentException("The crop rectangle lies outside the bitmap.");
            var src = Pixels(bmp);
            var dst = new int[width * height];
            for (int row = 0; row < height; row++)
                Array.Copy(src, (y + row) * srcWidth + x, dst, row * width, width);
            return Create(width, height, dst, bmp.DpiX, bmp.DpiY);
        }

        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            int srcWidth = bmp.PixelWidth, srcHeight = bmp.PixelHeight;
            var src = Pixels(bmp);
            var dst = new int[width * height];
            double xs = (double)srcWidth / width, ys = (double)srcHeight / height;
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    if (interpolation == Interpolation.NearestNeighbor)
                    {
                        dst[j * width + i] = src[Math.Min((int)(j * ys), srcHeight - 1) * srcWidth + Math.Min((int)(i * xs), srcWidth - 1)];
                        continue;
                    }
                    double fx = Math.Max(0, (i + 0.5) * xs - 0.5), fy = Math.Max(0, (j + 0.5) * ys - 0.5);
                    int x0 = Math.Min((int)fx, srcWidth - 1), y0 = Math.Min((int)fy, srcHeight - 1);
                    int x1 = Math.Min(x0 + 1, srcWidth - 1), y1 = Math.Min(y0 + 1, srcHeight - 1);
                    double dx = fx - x0, dy = fy - y0;
                    int c00 = src[y0 * srcWidth + x0], c10 = src[y0 * srcWidth + x1], c01 = src[y1 * srcWidth + x0], c11 = src[y1 * srcWidth + x1];
                    int value = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        double top = ((c00 >> shift) & 0xFF) * (1 - dx) + ((c10 >> shift) & 0xFF) * dx;
                        double bottom = ((c01 >> shift) & 0xFF) * (1 - dx) + ((c11 >> shift) & 0xFF) * dx;
                        value |= ((int)Math.Round(top * (1 - dy) + bottom * dy) & 0xFF) << shift;
                    }
                    dst[j * width + i] = value;
                }
            }
            return Create(width, height, dst, bmp.DpiX, bmp.DpiY);
        }
    }
}
