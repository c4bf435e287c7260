using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ELALVLSPC, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ELALVLSPC : IConfigCommand
    {
        public short scp_number;

        public int lastModified;

        public short max_elalvl;

        public short max_floors;

        public short floor_flags;

        public short floor_offset;

        public short max_cab_access;
    }
}
