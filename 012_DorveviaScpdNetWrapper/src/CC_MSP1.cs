using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_MSP1, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_MSP1 : IConfigCommand
    {
        public short scp_number;
        public short msp1_number;
        public short port_number;
        public int baud_rate;
        public short reply_time;
        public short nProtocol;
    }
}
