using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranCIddbl, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranCIddbl
    {
        public int format_number;

        public ulong cardholder_id;

        public int floor_number;

        public int elev_cab;
    }
}
