using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranCFulldbl, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranCFulldbl
    {
        public int format_number;

        public ulong cardholder_id;

        public int facility_code;

        public int issue_code;

        public int floor_number;
    }
}
