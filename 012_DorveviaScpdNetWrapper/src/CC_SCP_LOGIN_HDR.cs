using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_LOGIN_HDR, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_LOGIN_HDR : IConfigCommand
    {
        public short nScpId;

        public int nLoginNumber;

        public int nLoginType;

        /// <summary>
        /// The login block selected by nLoginType starts 2 bytes past here.
        /// </summary>
        public int uLoginInfo;
    }
}
