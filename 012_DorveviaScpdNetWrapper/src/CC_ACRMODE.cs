using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ACRMODE, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ACRMODE : IConfigCommand
    {
        public int scp_number;

        public short acr_number;

        public int acr_mode;

        public int nExtFeatureType;

        public EXT_FEATURE_INFO uExtFeatureInfo;
    }
}
