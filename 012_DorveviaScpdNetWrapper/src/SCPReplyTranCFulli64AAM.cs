using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranCFulli64AAM, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranCFulli64AAM
    {
        public int format_number;

        public long cardholder_id;

        public int floor_number;

        public int nAuthModType;

        public short nAuthDataLen;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] nAuthData = new byte[32];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] encoded_card = new byte[32];

        public int facility_code;
    }
}
