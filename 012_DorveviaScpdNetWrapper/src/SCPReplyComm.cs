using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyComm, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyComm
    {
        public int status;

        public int error_code;
    }
}
