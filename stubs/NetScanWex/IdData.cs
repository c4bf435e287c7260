// Stand-in for the ID-scanner SDK's COM class NetScanWex.IdData (region, country and face of a scanned card).
using NetScanW;

namespace NetScanWex
{
    public class IdData
    {
        public int RegionSet(int RegionId) => RegionId < 0 ? -1 : RegionId;

        public string CountryShort => Device.Field("CountryShort");
        public string CountryISO2 => Device.Field("CountryISO2");
        public string CountryISO3 => Device.Field("CountryISO3");

        public int GetFaceImageBuffer(string sSource, out string pBuf, string sFileType, int nStateID) =>
            Device.ImageBuffer("Face", out pBuf);
    }
}
