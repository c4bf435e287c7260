using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_TIME, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_TIME : IConfigCommand
    {
        public short scp_number;

        /// <summary>
        /// Seconds since 1970 (UTC) to set the clock to.
        /// </summary>
        public int custom_time;
    }
}
