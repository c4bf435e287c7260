using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyOsdpPassthrough, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyOsdpPassthrough
    {
        public int acr_number;

        public int sequence_num;

        public int reader_role;

        public int msg_type;

        public int data_len;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] data = new byte[128];
    }
}
