using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyStsMp, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyStsMp
    {
        public int first;

        public int count;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public short[] status = new short[32];
    }
}
