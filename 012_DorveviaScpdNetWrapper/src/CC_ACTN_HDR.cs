using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ACTN_HDR, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ACTN_HDR : IConfigCommand
    {
        public short scp_number;

        public int action_type;

        public short proc_number;

        public int lastModified;

        /// <summary>
        /// The action payload selected by action_type starts here.
        /// </summary>
        public int arg;
    }
}
