using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranBio1i64, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranBio1i64
    {
        public int card_number;

        public int nScore;

        public int nTemplateSize;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] cBioTemplate = new byte[32];
    }
}
