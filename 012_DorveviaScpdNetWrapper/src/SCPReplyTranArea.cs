using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranArea, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranArea
    {
        public int status;

        public int prior_status;

        public int occupancy;

        public int occ_spc;
    }
}
