using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_USELIMITI64, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_USELIMITI64 : IConfigCommand
    {
        public short scp_number;
        public long cardholder_id;
        public short use_limit;
    }
}
