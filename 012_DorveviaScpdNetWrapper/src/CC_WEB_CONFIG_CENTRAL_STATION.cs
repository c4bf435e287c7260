using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_WEB_CONFIG_CENTRAL_STATION, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_WEB_CONFIG_CENTRAL_STATION : IConfigCommand
    {
        public int cType;

        public int rs232;

        public int modem;
    }
}
