using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_OSDP_PASSTHROUGH (337): one OSDP message for a reader.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_OSDP_PASSTHROUGH : IConfigCommand
    {
        public short nScpID;

        public short acr_number;

        public short sequence_num;

        public short msg_type;

        public short data_len;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] data = new byte[128];
    }
}
