using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyPkgInfo, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyPkgInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] pkgName = new char[32];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] pkgVersion = new char[16];

        public long installDate;
    }
}
