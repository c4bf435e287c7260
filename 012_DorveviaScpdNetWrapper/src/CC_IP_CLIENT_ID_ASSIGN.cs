using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_IP_CLIENT_ID_ASSIGN, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_IP_CLIENT_ID_ASSIGN : IConfigCommand
    {
        public int assignmentFlags;

        public int lowScpID;

        public int highScpID;
    }
}
