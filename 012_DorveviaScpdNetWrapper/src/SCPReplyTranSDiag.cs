using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranSDiag, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranSDiag
    {
        public int length;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] bfr = new byte[32];
    }
}
