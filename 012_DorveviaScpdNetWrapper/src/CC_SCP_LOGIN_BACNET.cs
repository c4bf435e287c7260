using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_LOGIN_BACNET, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_LOGIN_BACNET : IConfigCommand
    {
        public int iDevInstance;

        public short wBACnetPort;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] cFDBBMDAddress = new char[16];

        public short wFDLifetime;
    }
}
