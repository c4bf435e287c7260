using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_CPCTL, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_CPCTL : IConfigCommand
    {
        public int scp_number;

        public short cp_number;

        public int command;

        public int on_time;

        public int off_time;

        public int repeat;
    }
}
