/*
 * Carries a reply's numeric type together with the whole raw reply.
 */
using Dorvevia.ScpdNet.Wrapper;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class Unrecognized : Message
    {
        public int ReplyType { get; set; }
        public SCPReplyMessage RawData { get; set; }
    }
}
