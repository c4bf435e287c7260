/*
 * Turns a controller's SIO status reply into a message with readable communication, tamper and
 * power states and a dotted firmware version. The constructor copies the SIO number and model,
 * decodes the packed application firmware word and maps com_status to text. Tamper and power are
 * filled in only when that text is Online. A static formatter builds a longer diagnostic line from
 * the same reply. It adds hardware, product and firmware versions and OSDP encryption details when
 * the reply marks its extended information as valid, plus a MAC address for model 87.
 */
using System;
using System.Text;
using Dorvevia.ScpdNet.Wrapper;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class SIOStatus : Message
    {
        public string TransactionText { get; set; }

        public int SioNumber { get; set; }

        public string VersionNumber { get; set; }

        public string Status { get; set; }

        public int Model { get; set; }

        public string TamperStatus { get; set; }

        public string PowerStatus { get; set; }

        public SIOStatus(SCPReplyMessage replyMessage)
        {
            ScpId = replyMessage.SCPId;
            SioNumber = replyMessage.sts_sio.number;
            // The firmware word packs major in bits 12 to 15, minor in bits 4 to 11 and build in
            // bits 0 to 3. For example, 0x1234 gives 1, then 0x23 (35), then 4, so the result is
            // "1.35.4".
            VersionNumber = string.Format("{0}.{1}.{2}",
                (replyMessage.sts_sio.nFirmwareApp >> 12) & 0xF,
                (replyMessage.sts_sio.nFirmwareApp >> 4) & 0xFF,
                (replyMessage.sts_sio.nFirmwareApp) & 0xF);

            Model = replyMessage.sts_sio.model;

            // Codes 1 to 6 map to fixed labels, and every other value becomes "Unknown".
            switch (replyMessage.sts_sio.com_status)
            {
                case 1:
                    Status = "Communication Disabled";
                    break;
                case 2:
                    Status = "Offline: Timeout";
                    break;
                case 3:
                    Status = "Offline: Invalid Identification";
                    break;
                case 4:
                    Status = "Offline: Command Too Long";
                    break;
                case 5:
                    Status = "Online";
                    break;
                case 6:
                    Status = "Downloading Firmware";
                    break;
                default:
                    Status = "Unknown";
                    break;
            }


            // Tamper and power stay null unless the SIO is online. A check for online must
            // therefore compare this exact label.
            if (Status == "Online")
            {
                // Only the low three bits count: any of them set means "Alarm", and all clear
                // means "Secure". For example, 0x08 is still "Secure".
                TamperStatus = (replyMessage.sts_sio.ct_stat & 0x07) == 0 ? "Secure" : "Alarm";
                PowerStatus = (replyMessage.sts_sio.pw_stat & 0x07) == 0 ? "Secure" : "Alarm";
            }
        }

        /// <summary>
        /// Returns text only for the SIO status reply type. Other types give an empty string.
        /// </summary>
        public static string FormatSIOStatus(SCPReplyMessage reply)
        {
            var buffer = new StringBuilder();

            try
            {
                if (reply.ReplyType == (int) enSCPReplyType.enSCPReplySrSio)
                {
                    var eType = new StringBuilder();
                    var eStatus = new StringBuilder();

                    buffer.AppendFormat("SCP-{0} ", reply.SCPId);
                    buffer.AppendFormat(
                        " (SCPReplySrSio) SIO-{0} status: comm {1}, (r={2}), tmpr-{3}, mdl:{4}-{5}, sn={6}, pw={7}",
                        reply.sts_sio.number,
                        reply.sts_sio.com_status,
                        reply.sts_sio.com_retries,
                        reply.sts_sio.ct_stat,
                        reply.sts_sio.model,
                        reply.sts_sio.revision,
                        reply.sts_sio.serial_number,
                        reply.sts_sio.pw_stat
                    );

                    // Everything about encryption and versions is skipped when the extended
                    // information flag is zero. That leaves eType empty, which later suppresses
                    // the encryption and MAC text too.
                    if (Convert.ToBoolean(reply.sts_sio.nExtendedInfoValid))
                    {
                        eType = eType.Append("Encryption Type:");
                        eStatus = eStatus.Append("Encryption Key Status:");
                        switch (reply.sts_sio.nEncConfig)
                        {
                            case (int) enOSDPEncType.SCPOSDPEncType_None:
                                eType = eType.Append("None");
                                break;
                            case (int) enOSDPEncType.SCPOSDPEncType_Default:
                                eType = eType.Append("Default Key");
                                break;
                            case (int) enOSDPEncType.SCPOSDPEncType_Secret:
                                eType = eType.Append("Master/Secret Key");
                                break;
                            case (int) enOSDPEncType.SCPOSDPEncType_PKI:
                                eType = eType.Append("PKI");
                                break;
                            default:
                                eType = eType.Append("Unknown");
                                break;
                        }

                        // Key status values 1 to 3 have fixed labels. Any other value is explained
                        // by the encryption type chosen above.
                        switch (reply.sts_sio.nEncKeyStatus)
                        {
                            case 1:
                                eStatus = eStatus.Append("Unverified");
                                break;
                            case 2:
                                eStatus = eStatus.Append("Conflict");
                                break;
                            case 3:
                                eStatus = eStatus.Append("Verified");
                                break;
                            default:
                                // An unrecognised key status reads as "no key loaded" only when
                                // the default key type is configured, and as "not loaded" for
                                // every other type.
                                if (reply.sts_sio.nEncConfig == (int) enOSDPEncType.SCPOSDPEncType_Default)
                                {
                                    eStatus = eStatus.Append("Using Default Key, no key loaded");
                                }
                                else
                                {
                                    eStatus = eStatus.Append("Not Loaded to EP");
                                }

                                break;
                        }

                        // Boot, loader and application words are decoded with the same 4/8/4-bit
                        // split as the constructor's version string.
                        buffer.AppendFormat(
                            ", h/w={0}.{1}, ProdId={2}.{3}, OEM={4}, Boot={5}.{6}.{7}, Ldr={8}.{9}.{10}, App={11}.{12}.{13}",
                            reply.sts_sio.nHardwareId,
                            reply.sts_sio.nHardwareRev,
                            reply.sts_sio.nProductId,
                            reply.sts_sio.nProductVer,
                            reply.sts_sio.nOemCode,
                            (reply.sts_sio.nFirmwareBoot >> 12) & 0xF,
                            (reply.sts_sio.nFirmwareBoot >> 4) & 0xFF,
                            (reply.sts_sio.nFirmwareBoot) & 0xF,
                            (reply.sts_sio.nFirmwareLdr >> 12) & 0xF,
                            (reply.sts_sio.nFirmwareLdr >> 4) & 0xFF,
                            (reply.sts_sio.nFirmwareLdr) & 0xF,
                            (reply.sts_sio.nFirmwareApp >> 12) & 0xF,
                            (reply.sts_sio.nFirmwareApp >> 4) & 0xFF,
                            (reply.sts_sio.nFirmwareApp) & 0xF
                        );
                    }

                    // eType is non-empty only when the extended block ran, because that block
                    // always appends its label first. The encryption text is appended directly
                    // after the versions, with no leading separator.
                    if (eType.Length != 0)
                    {
                        buffer.AppendFormat("{0}, {1}", eType, eStatus);
                        // Prints the six MAC bytes from index 5 down to 0, so they appear in
                        // reverse array order. This part requires at least six entries in
                        // mac_addr.
                        if (reply.sts_sio.model == 87)
                        {
                            buffer.AppendFormat(" MAC Address: ");
                            for (var i = 5; i >= 0; i--)
                                buffer.AppendFormat(" {0:X2}", reply.sts_sio.mac_addr[i] & 0xFF);
                        }
                    }
                }

                return buffer.ToString();
            }
            catch (Exception e)
            {
                // Any exception, such as a short array, appends its text after the partial line
                // already built.
                buffer.AppendFormat("Unexpected exception in Format of Transaction: {0}", e.ToString());
                return buffer.ToString();
            }
        }
    }
}
