/*
 * Wraps a control point status reply as a range: a first index, a count and the raw status array,
 * copied from the reply's sts_cp block in the constructor. A static helper renders the same reply
 * as a diagnostic line. The line shows the count, the first index and the first eight status
 * values in hex.
 */
using System;
using System.Text;
using Dorvevia.ScpdNet.Wrapper;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class ControlPointStatus : Message
    {
        public int First { get; set; }

        public int Count { get; set; }

        public string TransactionText { get; set; }

        public short[] Statuses { get; set; }

        public ControlPointStatus(SCPReplyMessage replyMessage)
        {
            ScpId = replyMessage.SCPId;
            Count = replyMessage.sts_cp.count;
            First = replyMessage.sts_cp.first;
            Statuses = replyMessage.sts_cp.status;
        }

        /// <summary>
        /// Returns text only for the control point status reply type, and an empty string for any
        /// other type.
        /// </summary>
        public static string FormatControlPointStatus(SCPReplyMessage reply)
        {
            var buffer = new StringBuilder();

            try
            {
                if (reply.ReplyType == (int) enSCPReplyType.enSCPReplySrCp)
                {
                    buffer = buffer.AppendFormat("SCP-{0} ", reply.SCPId);
                    buffer = buffer.AppendFormat(" (SCPReplySrCp) CP status: count {0}, first {1} = ",
                        reply.sts_cp.count, reply.sts_cp.first);
                    // Always prints exactly eight entries, whatever the count says, each masked to
                    // its low byte. A status array shorter than eight throws and ends in the
                    // exception text below.
                    buffer = buffer.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2} ...",
                        (reply.sts_cp.status[0] & 0xFF),
                        (reply.sts_cp.status[1] & 0xFF),
                        (reply.sts_cp.status[2] & 0xFF),
                        (reply.sts_cp.status[3] & 0xFF),
                        (reply.sts_cp.status[4] & 0xFF),
                        (reply.sts_cp.status[5] & 0xFF),
                        (reply.sts_cp.status[6] & 0xFF),
                        (reply.sts_cp.status[7] & 0xFF));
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
