/*
 * Builds a reader status message from a controller reply by copying the fields of its sts_acr
 * block into typed properties, with the SCP id taken from the reply itself. All values are set
 * once in the constructor and are not recomputed later. A private static helper turns the same
 * reply into a one-line diagnostic string. It maps the numeric mode to a label and prints the raw
 * status bytes and flags in hex.
 */
using System;
using System.Text;
using Dorvevia.ScpdNet.Wrapper;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class AccessControlReaderStatus : Message
    {
        public int ControllerIndex { get; set; }

        public string TransactionText { get; set; }

        public int DoorContactStatus { get; set; }

        public int REX1Status { get; set; }

        public int REX2Status { get; set; }

        public int StrikeStatus { get; set; }

        public int HardwareType { get; set; }

        public int ExtendedFeatureType { get; set; }

        public byte[] ExtendedFeatureStatus { get; set; }

        public bool IsLinkingMode { get; set; }

        public int TamperStatus { get; set; }

        public int AccessPointStatus { get; set; }

        public string Mode { get; set; }

        /// <summary>
        /// Both REX properties come from the reply's two rex_status slots. The mode goes through an
        /// extension conversion rather than being stored as a number.
        /// </summary>
        public AccessControlReaderStatus(SCPReplyMessage replyMessage)
        {
            ScpId = replyMessage.SCPId;

            Mode = replyMessage.sts_acr.mode.ToDorveviaReaderAccessMethods();
            ControllerIndex = replyMessage.sts_acr.number;
            StrikeStatus = replyMessage.sts_acr.strk_status;
            DoorContactStatus = replyMessage.sts_acr.door_status;
            REX1Status = replyMessage.sts_acr.rex_status0;
            REX2Status = replyMessage.sts_acr.rex_status1;
            HardwareType = replyMessage.sts_acr.nHardwareType;
            ExtendedFeatureType = replyMessage.sts_acr.nExtFeatureType;
            ExtendedFeatureStatus = replyMessage.sts_acr.nExtFeatureStatus;
            // Linking mode is bit 7 of the extended flags. For example, 0x0084 & 0x80 gives 0x80,
            // so the result is true, while 0x0004 gives 0, so it is false.
            IsLinkingMode = ((replyMessage.sts_acr.actl_flags_extd & 0x80)) != 0;
            TamperStatus = replyMessage.sts_acr.rdr_status;
            AccessPointStatus = replyMessage.sts_acr.ap_status;
        }

        /// <summary>
        /// Produces text only for replies whose type is the ACR status reply. Any other reply type
        /// returns an empty string after the mode switch has run.
        /// </summary>
        private static string FormatAccessControlReaderStatus(SCPReplyMessage reply)
        {
            var accessReaderMode = string.Empty;
            // Modes 1 to 8 map to fixed labels. Any other value, including 0, gets the unknown
            // label.
            switch (reply.sts_acr.mode)
            {
                case 1:
                    accessReaderMode = "Disabled, No REX";
                    break;
                case 2:
                    accessReaderMode = "Unlocked";
                    break;
                case 3:
                    accessReaderMode = "Locked Down";
                    break;
                case 4:
                    accessReaderMode = "Facility Code Only";
                    break;
                case 5:
                    accessReaderMode = "Card Only";
                    break;
                case 6:
                    accessReaderMode = "PIN Only";
                    break;
                case 7:
                    accessReaderMode = "Card and PIN";
                    break;
                case 8:
                    accessReaderMode = "Card or PIN";
                    break;
                default:
                    accessReaderMode = "Unknown Transaction Code";
                    break;
            }

            var buffer = new StringBuilder();

            try
            {
                if (reply.ReplyType == (int) enSCPReplyType.enSCPReplySrAcr)
                {
                    buffer = buffer.AppendFormat("SCP-{0} ", reply.SCPId);
                    buffer = buffer.AppendFormat(
                        " (SCPReplySrAcr) ACR-{0}: mode={1}, tmpr={2:X2}, strk={3:X2}, doorStat={4:X2}, apStat={5:X2}, rex={6:X2}, actl_flags={7:X4}, alt_rdr = {8:X2}, actl_flags_extd={9:X4}, nExtFeatureType={10}, nHardwareType={11}, nExtFeatureStatus[0]={12:X2}, nExtFeatureStatus[1]={13:X2}",
                        reply.sts_acr.number,
                        accessReaderMode,
                        (reply.sts_acr.rdr_status & 0xFF),
                        (reply.sts_acr.strk_status & 0xFF),
                        (reply.sts_acr.door_status & 0xFF),
                        (reply.sts_acr.ap_status & 0xFF),
                        (reply.sts_acr.rex_status0 & 0xFF),
                        (reply.sts_acr.actl_flags & 0xFFFF),
                        (reply.sts_acr.altrdr_status & 0xFF),
                        (reply.sts_acr.actl_flags_extd & 0xFFFF),
                        (reply.sts_acr.nExtFeatureType),
                        (reply.sts_acr.nHardwareType),
                        (reply.sts_acr.nExtFeatureStatus[0] & 0xFF),
                        (reply.sts_acr.nExtFeatureStatus[1] & 0xFF)
                    );
                    // Appends the low three bits of the fifth extended feature byte. A feature
                    // array shorter than five entries throws here.
                    buffer.Append(string.Format(" OSDP secure channel: {0}",
                        (reply.sts_acr.nExtFeatureStatus[4] & 0x7)));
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
