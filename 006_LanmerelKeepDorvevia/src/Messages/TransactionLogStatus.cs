/*
 * Wraps a transaction-log status reply: the constructor copies the reply's controller id and log
 * counters into plain settable properties.
 */
using Dorvevia.ScpdNet.Wrapper;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class TransactionLogStatus : Message
    {
        /// <summary>
        /// Reads the tran_sts fields directly and copies them with no range checks or conversion.
        /// </summary>
        public TransactionLogStatus(SCPReplyMessage replyMessage)
        {
            ScpId = replyMessage.SCPId;
            Capacity = replyMessage.tran_sts.capacity;
            Oldest = replyMessage.tran_sts.oldest;
            LastReported = replyMessage.tran_sts.last_rprtd;
            LastLogged = replyMessage.tran_sts.last_loggd;
            Disabled = replyMessage.tran_sts.disabled;
        }

        public int Capacity { get; set; }
        public int Oldest { get; set; }
        public int LastReported { get; set; }
        public int LastLogged { get; set; }
        public short Disabled { get; set; }
    }
}
