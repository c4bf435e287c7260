using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyId, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyId
    {
        public short device_ver;

        public int sft_rev_minor;

        public int cumulative_bld_cnt;

        public int sft_rev_major;

        public int serial_number;

        public short nOemCode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] mac_addr = new byte[6];

        public int config_flags;

        public short firmware_advisory;

        public int db_active;

        public short scp_in_1;

        public short scp_in_2;

        public int tls_status;

        public int oper_mode;

        public int db_max;

        public int ram_size;

        public int ram_free;

        public byte dip_switch_current;

        public byte dip_switch_pwrup;

        public int device_id;
    }
}
