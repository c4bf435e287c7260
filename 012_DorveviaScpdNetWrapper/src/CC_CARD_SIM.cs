using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_CARD_SIM, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_CARD_SIM : IConfigCommand
    {
        public short nScp;

        public int e_time;

        public short nAcr;

        public short nFmtNum;

        public int nFacilityCode;

        public long nCardholderId;

        public int nIssueCode;

        public int nCommand;
    }
}
