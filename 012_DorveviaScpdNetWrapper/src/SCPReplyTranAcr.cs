using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranAcr, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranAcr
    {
        public int prior_mode;

        public int actl_flags_e;

        public int actl_flags;

        public int prior_flags_e;

        public int prior_flags;
    }
}
