using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranSts, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranSts
    {
        public int capacity;

        public int oldest;

        public int last_rprtd;

        public int last_loggd;

        public short disabled;
    }
}
