using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranMpg, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranMpg
    {
        public int mask_count;

        public int nActiveMps;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public short[] nMpList = new short[32];
    }
}
