using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ADBC_I64DTIC32A255FF, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ADBC_I64DTIC32A255FF : IConfigCommand
    {
        public short scp_number;

        public int lastModified;

        public short flags;

        public long card_number;

        public int issue_code;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] pin = new char[16];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public short[] alvl = new short[255];

        public int apb_loc;

        public short use_count;

        public int act_time;

        public int dact_time;

        public int vac_date;

        public int vac_days;

        public int tmp_date;

        public int tmp_days;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] user_level = new short[8];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public short[] alvl_prec = new short[64];

        public int asset_group;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 * 16)]
        public byte[,] freeform = new byte[16, 16];
    }
}
