using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ALVL_SPC, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ALVL_SPC : IConfigCommand
    {
        public short nScpNumber;

        public short nAlvlNumber;

        public short nActYear;

        public short nActMonth;

        public short nActDay;

        public short nActHh;

        public short nActMm;

        public short nActSs;

        public short nDactYear;

        public short nDactMonth;

        public short nDactDay;

        public short nDactHh;

        public short nDactMm;

        public short nDactSs;

        public short nEscortCode;
    }
}
