using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_DAYLIGHT, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_DAYLIGHT : IConfigCommand
    {
        public short nScpID;

        public short nSYear;

        public short nSMonth;

        public short nSDay;

        public short nSHh;

        public short nSMm;

        public short nSSs;

        public short nEYear;

        public short nEMonth;

        public short nEDay;

        public short nEHh;

        public short nEMm;

        public short nESs;
    }
}
