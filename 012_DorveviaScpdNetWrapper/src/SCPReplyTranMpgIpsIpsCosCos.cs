using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranMpgIpsIpsCosCos, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranMpgIpsIpsCosCos
    {
        public int nIpsCosSourceType;

        public int nIpsCosSourceNumber;

        public int nIpsCosSourceStateCurrent;

        public int nIpsCosSourceStatePrior;
    }
}
