using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ELALVL, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ELALVL : IConfigCommand
    {
        public short scp_number;

        public short el_number;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public short[] tz = new short[128];
    }
}
