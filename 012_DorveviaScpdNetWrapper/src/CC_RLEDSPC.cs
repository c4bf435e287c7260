using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_RLEDSPC, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_RLEDSPC : IConfigCommand
    {
        public short scp_number;
        public short led_mode;
        public short grnOnTime;
        public short grnOffTime;
    }
}
