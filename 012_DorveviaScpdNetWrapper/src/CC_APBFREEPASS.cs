using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_APBFREEPASS, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_APBFREEPASS : IConfigCommand
    {
        public int scp_number;

        public int cardholder_id;

        public int apb_area;
    }
}
