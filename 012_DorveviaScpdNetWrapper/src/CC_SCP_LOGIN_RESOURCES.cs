using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_LOGIN_RESOURCES, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_LOGIN_RESOURCES : IConfigCommand
    {
        public short nScpId;

        public short nLoginNumber;

        public int nCommand;

        public short nResourceCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public LOGIN_RESOURCE_SPEC[] sResourceSpec = new LOGIN_RESOURCE_SPEC[64];
    }
}
