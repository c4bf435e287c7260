using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranCIdi64AAM, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranCIdi64AAM
    {
        public int format_number;

        public long cardholder_id;

        public int floor_number;

        public int nAuthModType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] nAuthData = new byte[32];

        public int elev_cab;

        public short nAuthDataLen;
    }
}
