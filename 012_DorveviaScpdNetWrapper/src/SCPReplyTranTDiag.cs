using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranTDiag, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranTDiag
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] bfr = new char[32];
    }
}
