using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_RDR, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_RDR : IConfigCommand
    {
        public short scp_number;

        public int osdp_flags;

        public int lastModified;

        public short sio_number;

        public short reader;

        public short dt_fmt;

        public int keypad_mode;

        public short led_drive_mode;
    }
}
