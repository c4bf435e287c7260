using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_FIRMWARE, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_FIRMWARE : IConfigCommand
    {
        public short scp_number;
    }
}
