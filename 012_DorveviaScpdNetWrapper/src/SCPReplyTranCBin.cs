using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranCBin, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranCBin
    {
        public short bit_count;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] bit_array = new byte[32];
    }
}
