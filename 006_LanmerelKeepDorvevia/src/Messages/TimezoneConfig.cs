/*
 * Wraps a time zone status reply as a first index, a count and the raw status array, taken from
 * the reply's sts_tz block in the constructor. A static helper renders the same reply for
 * diagnostics.
 */
using System;
using System.Text;
using Dorvevia.ScpdNet.Wrapper;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class TimezoneConfig : Message
    {
        public int First { get; set; }

        public int Count { get; set; }

        public string TransactionText { get; set; }

        public short[] Statuses { get; set; }

        public TimezoneConfig(SCPReplyMessage replyMessage)
        {
            ScpId = replyMessage.SCPId;
            Count = replyMessage.sts_tz.count;
            First = replyMessage.sts_tz.first;
            Statuses = replyMessage.sts_tz.status;
        }

        /// <summary>
        /// Produces text only for the time zone status reply type, and an empty string for anything
        /// else.
        /// </summary>
        public static string FormatTimeZoneStatus(SCPReplyMessage reply)
        {
            var buffer = new StringBuilder();

            try
            {
                if (reply.ReplyType == (int) enSCPReplyType.enSCPReplySrTz)
                {
                    buffer = buffer.AppendFormat("SCP-{0} ", reply.SCPId);
                    buffer = buffer.AppendFormat(" (SCPReplySrTz) Tz status: count {0}, first {1} = ",
                        reply.sts_tz.count, reply.sts_tz.first);
                    // Always prints eight entries, each masked to its low byte and shown as two
                    // hex digits. An array with fewer than eight entries throws, and the catch
                    // then appends the exception after the "SCP-n" prefix and the count text
                    // already written.
                    buffer = buffer.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2} ...",
                        (reply.sts_tz.status[0] & 0xFF),
                        (reply.sts_tz.status[1] & 0xFF),
                        (reply.sts_tz.status[2] & 0xFF),
                        (reply.sts_tz.status[3] & 0xFF),
                        (reply.sts_tz.status[4] & 0xFF),
                        (reply.sts_tz.status[5] & 0xFF),
                        (reply.sts_tz.status[6] & 0xFF),
                        (reply.sts_tz.status[7] & 0xFF));
                }

                return buffer.ToString();
            }
            catch (Exception e)
            {
                buffer.AppendFormat("Unexpected exception in Format of Transaction: {0}", e);
                return buffer.ToString();
            }
        }
    }
}
