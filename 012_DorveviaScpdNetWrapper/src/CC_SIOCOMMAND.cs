using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SIOCOMMAND, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SIOCOMMAND : IConfigCommand
    {
        public CC_SIOCOMMAND_HDR hdr = new CC_SIOCOMMAND_HDR();

        public int rtime;

        public int icvt;

        public int icfg;

        public int ocfg;

        public int rcfg;

        public int cfmt;

        public int olrcfg;

        public int olrled;

        public int hexload;

        public int dircmnd;

        public int octl;

        public int rlctl;

        public int rbctl;

        public int rdtext;

        public int octl2;

        public int schover;

        public int loadkey;
    }
}
