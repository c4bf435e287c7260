using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ALVL, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ALVL : IConfigCommand
    {
        public short scp_number;

        public int lastModified;

        public short alvl_number;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public short[] tz = new short[64];
    }
}
