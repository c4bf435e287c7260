using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranUsrcmd, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranUsrcmd
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] keys = new char[32];

        public int nKeys;
    }
}
