using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyCmndStsNak, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyCmndStsNak
    {
        public int reason;

        public int data;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public short[] command = new short[20];
    }
}
