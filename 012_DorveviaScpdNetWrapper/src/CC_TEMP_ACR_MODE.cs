using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_TEMP_ACR_MODE, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_TEMP_ACR_MODE : IConfigCommand
    {
        public int scp_number;

        public short acr_number;

        public int acr_mode;

        public int time;

        public int nAuthModFlags;
    }
}
