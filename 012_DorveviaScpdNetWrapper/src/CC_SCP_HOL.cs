using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_HOL, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_HOL : IConfigCommand
    {
        public short nScpID;
        public int lastModified;
        public short number;
        public short year;
        public short month;
        public short day;
        public short extend;
        public short type_mask;
    }
}
