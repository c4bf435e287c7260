using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_IP_CLIENT_DEFAULTS, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_IP_CLIENT_DEFAULTS : IConfigCommand
    {
        public int e_max;

        public int poll_delay;

        public int offline_time;
    }
}
