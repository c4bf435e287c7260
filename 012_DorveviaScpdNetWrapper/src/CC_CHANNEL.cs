using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_CHANNEL, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_CHANNEL : IConfigCommand
    {
        public int nChannelId;

        public int cType;

        public int cPort;

        public int baud_rate;

        public int timer1;

        public int timer2;
    }
}
