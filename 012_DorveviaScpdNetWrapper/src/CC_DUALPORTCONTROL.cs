using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_DUALPORTCONTROL, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_DUALPORTCONTROL : IConfigCommand
    {
        public short scp_number;

        public int nHcpDriver;

        public int command;
    }
}
