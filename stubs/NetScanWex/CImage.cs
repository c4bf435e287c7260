// Stand-in for the ID-scanner SDK's COM class NetScanWex.CImage (the scanned image as a buffer).
using NetScanW;

namespace NetScanWex
{
    public class CImage
    {
        public int GetImageBufferData(string sFileType, out string pBuf) => Device.ImageBuffer("Image", out pBuf);
    }
}
