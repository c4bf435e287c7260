using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_RLED_TMP, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_RLED_TMP : IConfigCommand
    {
        public int scp_number;

        public short acr_number;

        public int color_on;

        public int color_off;

        public int ticks_on;

        public int ticks_off;

        public int beeps;

        public int repeat;
    }
}
