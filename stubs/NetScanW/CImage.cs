// Stand-in for the ID-scanner SDK's COM class NetScanW.CImage.
namespace NetScanW
{
    public class CImage
    {
        /// <summary>Accepts no licence key.</summary>
        public int InitLibrary(string license) => -1;
    }
}
