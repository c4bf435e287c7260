using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_ICVT, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_ICVT : IConfigCommand
    {
        public short nScpID;

        public short number;

        public short pri_5pr;

        public short sts_5pr;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public icvt_table[] table = new icvt_table[32];
    }
}
