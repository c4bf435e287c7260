using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_EL_FLOOR_CONFIG, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_EL_FLOOR_CONFIG : IConfigCommand
    {
        public short scp_number;

        public int elev_config;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public short[] elev_data = new short[128];
    }
}
