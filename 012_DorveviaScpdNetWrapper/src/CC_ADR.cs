using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ADR, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ADR : IConfigCommand
    {
        public short scp_number;

        public SCPWrap.DatabaseDownload.IntendedModule intended_module;

        public int lastModified;

        public short delete_cards;
    }
}
