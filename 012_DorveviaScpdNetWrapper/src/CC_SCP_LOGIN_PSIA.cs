using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_LOGIN_PSIA, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_LOGIN_PSIA : IConfigCommand
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public char[] cName = new char[17];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public char[] cPassword = new char[17];
    }
}
