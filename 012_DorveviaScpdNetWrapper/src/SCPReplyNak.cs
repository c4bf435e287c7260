using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyNak, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyNak
    {
        public int reason;

        public int data;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] command = new byte[20];

        public int description_code;
    }
}
