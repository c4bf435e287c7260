using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranCFulli64, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranCFulli64
    {
        public int format_number;

        public long cardholder_id;

        public int facility_code;

        public int issue_code;

        public int floor_number;
    }
}
