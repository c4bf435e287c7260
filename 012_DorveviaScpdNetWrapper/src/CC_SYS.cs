using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SYS, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SYS : IConfigCommand
    {
        public short nScps;

        public int nTimezones;

        public int nHolidays;

        public int bDirectMode;

        public short nPorts;
    }
}
