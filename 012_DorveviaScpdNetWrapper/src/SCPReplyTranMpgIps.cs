using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranMpgIps, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranMpgIps
    {
        public int nIpsStateCurrent;

        public int nIpsStatePrior;

        public int nIpsCosReason;

        public SCPReplyTranMpgIpsIpsCosCos IpsCos_Cos = new SCPReplyTranMpgIpsIpsCosCos();

        public SCPReplyTranMpgIpsIpsCosAcr IpsCos_Acr = new SCPReplyTranMpgIpsIpsCosAcr();

        public SCPReplyTranMpgIpsIpsPtSet IpsPtSet = new SCPReplyTranMpgIpsIpsPtSet();
    }
}
