using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranMpgIpsIpsPtSet, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranMpgIpsIpsPtSet
    {
        public int nIpsSourceType;

        public int nIpsSourceNumber;

        public int nIpsPointType;

        public int nIpsPointNumber;

        public int nPointModeCurrent;

        public int nPointModePrior;
    }
}
