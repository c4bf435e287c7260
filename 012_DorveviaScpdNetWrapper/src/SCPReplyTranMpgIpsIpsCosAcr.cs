using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranMpgIpsIpsCosAcr, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranMpgIpsIpsCosAcr
    {
        public int nIpsCosAction;

        public int nIpsCosActionSrcType;

        public int nIpsCosActionSrcNumber;

        public int nCardholderId;
    }
}
