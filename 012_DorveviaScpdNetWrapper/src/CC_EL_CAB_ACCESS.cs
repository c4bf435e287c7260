using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_EL_CAB_ACCESS, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_EL_CAB_ACCESS : IConfigCommand
    {
        public short scp_number;

        public short el_cbc_num;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public short[] el_cab_access = new short[64];
    }
}
