using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyCmndSts, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyCmndSts
    {
        public int sequence_number;

        public int status;

        public SCPReplyCmndStsNak nak = new SCPReplyCmndStsNak();
    }
}
