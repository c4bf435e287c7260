using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_IP, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_IP : IConfigCommand
    {
        public short scp_number;

        public int lastModified;

        public short sio_number;

        public short input;

        public short icvt_num;

        public short debounce;

        public short hold_time;
    }
}
