using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SIOCOMMAND_HDR, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SIOCOMMAND_HDR : IConfigCommand
    {
        public short nScpId;

        public int nSioCommand;

        /// <summary>
        /// The SIO command payload selected by nSioCommand starts here.
        /// </summary>
        public int arg;
    }
}
