using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SIO_NETWORK, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SIO_NETWORK : IConfigCommand
    {
        public short nScpId;

        public int nMode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public char[] cMacAddr = new char[18];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] cIpAddr = new char[16];

        public short iPort;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] cHostname = new char[64];

        public short sio_number;
    }
}
