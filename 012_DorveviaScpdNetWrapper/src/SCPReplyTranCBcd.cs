using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranCBcd, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranCBcd
    {
        public short digit_count;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] bcd_array = new byte[32];
    }
}
