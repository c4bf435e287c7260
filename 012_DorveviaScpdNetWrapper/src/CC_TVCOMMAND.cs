using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_TVCOMMAND, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_TVCOMMAND : IConfigCommand
    {
        public short scp_number;

        public short tv_number;

        public short set_clear;
    }
}
