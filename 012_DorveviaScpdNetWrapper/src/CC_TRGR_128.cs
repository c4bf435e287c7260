using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_TRGR_128, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_TRGR_128 : IConfigCommand
    {
        public short scp_number;

        public int lastModified;

        public short trgr_number;

        public int command;

        public short proc_num;

        public short src_type;

        public short src_number;

        public short tran_type;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public long[] code_map = new long[2];

        public short timezone;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public short[] arg = new short[4];
    }
}
