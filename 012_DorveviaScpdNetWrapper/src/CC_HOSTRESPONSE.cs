using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_HOSTRESPONSE, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_HOSTRESPONSE : IConfigCommand
    {
        public short scp_number;

        public short acr_number;

        public short grant;

        public long cardholder_id;
    }
}
