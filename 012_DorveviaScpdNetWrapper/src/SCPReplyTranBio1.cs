using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranBio1, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranBio1
    {
        public int card_number;

        public int nScore;

        public int nTemplateSize;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] cBioTemplate = new byte[32];
    }
}
