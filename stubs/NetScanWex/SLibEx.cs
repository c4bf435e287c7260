// Stand-in for the ID-scanner SDK's COM class NetScanWex.SLibEx (library start/stop per owner).
namespace NetScanWex
{
    public class SLibEx
    {
        /// <summary>Accepts no licence key: always -1.</summary>
        public int InitLibraryEx(string license, int OwnerId, string OwnerName) => -1;

        public int UnInitEx(int OwnerId) => 0;
    }
}
