using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_TZ, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_TZ : IConfigCommand
    {
        public short nScpID;

        public int lastModified;

        public short number;

        public int mode;

        public int intervals;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public tz_int[] i = new tz_int[12];
    }
}
