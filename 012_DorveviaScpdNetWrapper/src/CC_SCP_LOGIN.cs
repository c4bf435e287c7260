using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_LOGIN, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_LOGIN : IConfigCommand
    {
        public CC_SCP_LOGIN_HDR hdr = new CC_SCP_LOGIN_HDR();

        public CC_SCP_LOGIN_PSIA sPSIA = new CC_SCP_LOGIN_PSIA();

        public CC_SCP_LOGIN_BACNET sBACnet = new CC_SCP_LOGIN_BACNET();

        public int sWebConfig;

        public int sSnmp;

        public int sMQTT;
    }
}
