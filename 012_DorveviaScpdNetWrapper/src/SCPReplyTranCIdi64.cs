using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranCIdi64, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranCIdi64
    {
        public int format_number;

        public long cardholder_id;

        public int floor_number;

        public int elev_cab;
    }
}
