using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranSysComm, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranSysComm
    {
        public int error_code;

        public int current_primary_comm;

        public int current_alternate_comm;

        public int previous_primary_comm;

        public int previous_alternate_comm;
    }
}
