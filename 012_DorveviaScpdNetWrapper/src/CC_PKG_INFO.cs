using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_PKG_INFO, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_PKG_INFO : IConfigCommand
    {
        public short nScpID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] pkgName = new char[32];
    }
}
