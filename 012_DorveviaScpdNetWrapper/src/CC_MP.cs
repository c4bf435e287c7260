using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_MP, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_MP : IConfigCommand
    {
        public short scp_number;
        public int lastModified;
        public short mp_number;
        public short sio_number;
        public short ip_number;
        public short mode;
        public short entry_delay;
        public short exit_delay;
    }
}
