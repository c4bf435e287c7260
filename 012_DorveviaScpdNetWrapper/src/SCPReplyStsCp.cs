using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyStsCp, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyStsCp
    {
        public int count;

        public int first;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public short[] status = new short[32];
    }
}
