using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_AREA_SPC, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_AREA_SPC : IConfigCommand
    {
        public short scp_number;

        public short area_number;

        public short multi_occupancy;

        public short access_control;

        public int occ_control;

        public int occ_set;

        public short occ_max;

        public short occ_up;

        public short occ_down;

        public short area_flags;
    }
}
