using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranExtfeatCos, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranExtfeatCos
    {
        public short nExtFeatureType;

        public short nHardwareType;

        public short nExtFeaturePoint;

        public short nStatus;

        public short nStatusPrior;
    }
}
