using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_AREASET, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_AREASET : IConfigCommand
    {
        public int scp_number;

        public short area_number;

        public int command;

        public int occ_set;
    }
}
