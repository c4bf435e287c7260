using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_CP, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_CP : IConfigCommand
    {
        public short scp_number;

        public int lastModified;

        public short cp_number;

        public short sio_number;

        public short op_number;

        public short dflt_pulse;
    }
}
