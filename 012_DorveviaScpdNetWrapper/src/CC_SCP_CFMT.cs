using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_CFMT, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_CFMT : IConfigCommand
    {
        public short nScpID;

        public int lastModified;

        public short number;

        public int facility;

        public int offset;

        public short function_id;

        public SCP_CARD_FORMAT arg;
    }
}
