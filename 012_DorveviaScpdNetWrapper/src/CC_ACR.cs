using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ACR, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ACR : IConfigCommand
    {
        public short scp_number;
        public int lastModified;
        public short acr_number;
        public short access_cfg;
        public short rdr_sio;
        public short rdr_number;
        public short strk_sio;
        public short strk_number;
        public short strike_t_min;
        public short strike_t_max;
        public short strike_mode;
        public short door_sio;
        public short door_number;
        public short dc_held;
        public short dc_held2;
        public short rex0_sio;
        public short rex0_number;
        public short apb_mode;
        public short apb_delay;
        public short apb_in;
        public short apb_to;
        public short offline_mode;
        public short default_mode;
    }
}
