using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SIO_RDR_HEX, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SIO_RDR_HEX : IConfigCommand
    {
        public short scp_number;

        public short sio_number;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
        public char[] file_name = new char[200];

        public int rdr_list;

        public short target_type;
    }
}
