/*
 * Wraps a monitor point status reply as a first index, a count and the raw status array, all taken
 * from the reply's sts_mp block in the constructor. A static helper renders the same reply as a
 * diagnostic line. The line shows the count, the first index and the first eight statuses.
 */
using System;
using System.Text;
using Dorvevia.ScpdNet.Wrapper;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class MonitorPointStatus : Message
    {
        public int First { get; set; }

        public int Count { get; set; }

        public string TransactionText { get; set; }

        public short[] Statuses { get; set; }

        public MonitorPointStatus(SCPReplyMessage replyMessage)
        {
            ScpId = replyMessage.SCPId;
            First = replyMessage.sts_mp.first;
            Count = replyMessage.sts_mp.count;
            Statuses = replyMessage.sts_mp.status;
        }

        /// <summary>
        /// Returns text only for the monitor point status reply type, and an empty string
        /// otherwise.
        /// </summary>
        public static string FormatMonitorPointStatus(SCPReplyMessage reply)
        {
            var buffer = new StringBuilder();

            try
            {
                if (reply.ReplyType == (int) enSCPReplyType.enSCPReplySrMp)
                {
                    buffer = buffer.AppendFormat("SCP-{0} ", reply.SCPId);
                    buffer = buffer.AppendFormat(" (SCPReplySrMp) MP status: count {0}, first {1} = ",
                        reply.sts_mp.count, reply.sts_mp.first);
                    // Exactly eight entries are printed, and unlike the sibling formatters they
                    // are not masked to a byte. A short status of 0x1234 therefore prints as 1234,
                    // not 34. Fewer than eight entries throws into the catch below.
                    buffer = buffer.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2} ...",
                        reply.sts_mp.status[0],
                        reply.sts_mp.status[1],
                        reply.sts_mp.status[2],
                        reply.sts_mp.status[3],
                        reply.sts_mp.status[4],
                        reply.sts_mp.status[5],
                        reply.sts_mp.status[6],
                        reply.sts_mp.status[7]);
                }

                return buffer.ToString();
            }
            catch (Exception e)
            {
                buffer.AppendFormat("Unexpected exception in Format of Transaction: {0}", e.ToString());
                return buffer.ToString();
            }
        }
    }
}
