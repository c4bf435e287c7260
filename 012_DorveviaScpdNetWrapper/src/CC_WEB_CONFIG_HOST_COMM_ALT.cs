using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_WEB_CONFIG_HOST_COMM_ALT, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_WEB_CONFIG_HOST_COMM_ALT : IConfigCommand
    {
        public int cType;

        public int ipserver;

        public int ipclient;

        public int rs232;

        public int rs485;

        public int modem;

        public int adapter;
    }
}
