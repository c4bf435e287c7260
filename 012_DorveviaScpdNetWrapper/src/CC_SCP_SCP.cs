using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_SCP (command 1107, the controller's device specification), laid out as the
    /// driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_SCP : IConfigCommand
    {
        public short number;
        public short nMsp1Port;
        public int nTransactions;
        public short nSio;
        public short nMp;
        public short nCp;
        public short nAcr;
        public short nAlvl;
        public short nTrgr;
        public short nProc;
        public short nTz;
        public short nHol;
        public short nArea;
        public int gmt_offset;
    }
}
