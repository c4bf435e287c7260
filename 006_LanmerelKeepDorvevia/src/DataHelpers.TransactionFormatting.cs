/*
 * Turns one controller transaction reply into a single readable log line and also holds a few
 * code-to-text lookups. FormatTransaction first writes a common header from the reply's SCP id,
 * serial number, source, type and code. It then switches on the transaction type to choose which
 * view of the transaction payload to read and appends type-specific detail, calling the private
 * lookups for feature, feature-point and label text. It ends with a local timestamp. Any exception
 * is caught, and its text is added to whatever was built so far, so the caller always gets a
 * string. Two static fields, a time-zone cache and a pooled memory-stream manager, are shared
 * state of the wider partial class.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using Lanmerel.Keep.WebApi.Model;
using Microsoft.IO;
using Dorvevia.ScpdNet.Wrapper;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Dorvevia
{
    static partial class DataHelpers
    {
        /// <summary>
        /// Builds the line in a fixed order: header, then type-specific detail, then timestamp.
        /// Most payload bytes are masked with 0xff and printed as two hex digits, so a
        /// sign-extended value still prints as one byte. For example, status -1 prints as FF.
        /// Card-format numbers are split the same way in every card case: the low seven bits are
        /// the format and bit 7 adds "(r)". For example, 0x85 prints "Cfmt: 5" followed by "(r)".
        /// </summary>
        public static string FormatTransaction(SCPReplyMessage reply)
        {
            // Created outside the try block so that the catch block can return the text built
            // before the failure, followed by the exception message.
            StringBuilder sb = new StringBuilder();
            try
            {
                // SCPId is cast to short before it goes to the wrapper, so only its low 16 bits
                // are passed. The converted DateTime is used only for the trailing timestamp and
                // for the extra "SCP Message" stamp in the STAT branch.
                int tranTime = SCPDLL.GetScpLocalTime((short)reply.SCPId, reply.tran.time);
                DateTime dateTime = ConvertSCPTimeToDateTime(tranTime);
                // The header always reaches the builder before any type-specific code runs. The
                // result looks like "SCP-<id>:<serial> <source name>-<source number>,
                // [<type>:<code>] <info> ". Because of this, the builder is never empty when the
                // final timestamp check runs.
                sb = sb.AppendFormat("SCP-{0}:{1} ", reply.SCPId, reply.tran.ser_num);
                sb = sb.AppendFormat(
                    "{0}-{1}, ",
                    GetTranSrcName(reply.tran.source_type),
                    reply.tran.source_number);
                sb = sb.AppendFormat(
                    "[{0}:{1}] ",
                    reply.tran.tran_type,
                    reply.tran.tran_code);
                sb = sb.AppendFormat(
                    "{0} ",
                    GetTranInfo(
                        reply.tran.tran_type,
                        reply.tran.tran_code));
                // Each case reads a different member of reply.tran, because the transaction type
                // decides how the payload is laid out. Reading the member that belongs to another
                // type would print unrelated bytes. Any type not listed falls to the default
                // branch, which prints a raw hex dump.
                switch (reply.tran.tran_type)
                {
                    // System transactions have four outcomes. Online and offline print error and
                    // comm-path detail. Power-up diagnostics prints a flag string. Ping request
                    // and reply add nothing. Every other system code prints only the error code.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_SYSTEM:
                        if (reply.tran.tran_code == ((byte)eCOS_SYS.SCP_CODE_SYSCOMM_ONLINE)
                            || reply.tran.tran_code == ((byte)eCOS_SYS.SCP_CODE_SYSCOMM_OFFLINE))
                        {
                            // The current and previous comm states are each printed as
                            // primary/alternate pairs, so a change of link shows both the old pair
                            // and the new pair.
                            sb = sb.AppendFormat(
                                " error code = {0}, " + " current: {1}/{2}" + ", previous: {3}/{4} ",
                                reply.tran.sys_comm.error_code,
                                reply.tran.sys_comm.current_primary_comm,
                                reply.tran.sys_comm.current_alternate_comm,
                                reply.tran.sys_comm.previous_primary_comm,
                                reply.tran.sys_comm.previous_alternate_comm);
                        }
                        else if (reply.tran.tran_code == ((byte)eCOS_SYS.SCP_CODE_SYSCOMM_POWERUPDIAG))
                        {
                            // The numeric code comes first. Then seven characters follow, one per
                            // bit from bit 6 down to bit 0, each a letter when the bit is set or
                            // "." when it is clear. Shift binds tighter than &, so each test is
                            // error_code & (1 << n). For example, 0x41 sets bits 6 and 0 and gives
                            // "(V.....L)".
                            sb = sb.AppendFormat("Power Up Diagnostics = {0} (", reply.tran.sys.error_code);
                            sb = sb.AppendFormat(
                                "{0}",
                                Convert.ToBoolean(reply.tran.sys.error_code & 1 << 6) ? "V" : ".");
                            sb = sb.AppendFormat(
                                "{0}",
                                Convert.ToBoolean(reply.tran.sys.error_code & 1 << 5) ? "S" : ".");
                            sb = sb.AppendFormat(
                                "{0}",
                                Convert.ToBoolean(reply.tran.sys.error_code & 1 << 4) ? "W" : ".");
                            sb = sb.AppendFormat(
                                "{0}",
                                Convert.ToBoolean(reply.tran.sys.error_code & 1 << 3) ? "P" : ".");
                            sb = sb.AppendFormat(
                                "{0}",
                                Convert.ToBoolean(reply.tran.sys.error_code & 1 << 2) ? "X" : ".");
                            sb = sb.AppendFormat(
                                "{0}",
                                Convert.ToBoolean(reply.tran.sys.error_code & 1 << 1) ? "C" : ".");
                            sb = sb.AppendFormat(
                                "{0}",
                                Convert.ToBoolean(reply.tran.sys.error_code & 1 << 0) ? "L" : ".");
                            sb = sb.AppendFormat(")");
                        }
                        else if (reply.tran.tran_code == (byte)eCOS_SYS.SCP_CODE_SYSCOMM_PINGREPLY
                            || reply.tran.tran_code == (byte)eCOS_SYS.SCP_CODE_SYSCOMM_PINGREQUEST)
                        {
                        }
                        else
                        {
                            // This is the fallback for system codes not handled above. Only the
                            // sys view's error code is shown.
                            sb = sb.AppendFormat("Error Code = {0}", reply.tran.sys.error_code);
                        }
                        break;
                    // The two builders stay empty unless extended info is flagged valid. Their
                    // length later tells whether the encryption summary should be printed.
                    case ((byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_STAT):
                        StringBuilder encryptionType = new StringBuilder();
                        StringBuilder encryptionKeyStatus = new StringBuilder();
                        // The offline text is written directly in front of the status fields with
                        // no separator. The status byte is still printed as hex in the next step.
                        if (reply.tran.s_comm.comm_sts == ((byte)eCOMM_STAT.SCP_CODE_OFFLINE))
                        {
                            sb.AppendFormat("SIO Comm Offline");
                        }
                        sb = sb.AppendFormat(
                            "Sts={0:X2}, Mdl={1}.{2}, sn={3}",
                            reply.tran.s_comm.comm_sts,
                            reply.tran.s_comm.model,
                            reply.tran.s_comm.revision,
                            reply.tran.s_comm.ser_num);
                        // The wrapper flag is numeric, so any nonzero value counts as valid. Only
                        // then are the hardware, product and firmware fields read and the
                        // encryption labels filled.
                        if (Convert.ToBoolean(reply.tran.s_comm.nExtendedInfoValid))
                        {
                            encryptionType = encryptionType.Append("Encryption Type:");
                            encryptionKeyStatus = encryptionKeyStatus.Append("Encryption Key Status:");
                            switch (reply.tran.s_comm.nEncConfig)
                            {
                                case ((byte)SCP_ENCRYPTION_TYPES.SCP_ENCRYPT_TYPE_NONE):
                                    encryptionType = encryptionType.Append("None");
                                    break;
                                case ((byte)SCP_ENCRYPTION_TYPES.SCP_ENCRYPT_TYPE_DEFAULT_KEY):
                                    encryptionType = encryptionType.Append("Default Key");
                                    break;
                                case ((byte)SCP_ENCRYPTION_TYPES.SCP_ENCRYPT_TYPE_MASTER_SECRET_KEY):
                                    encryptionType = encryptionType.Append("Master/Secret Key");
                                    break;
                                case ((byte)SCP_ENCRYPTION_TYPES.SCP_ENCRYPT_TYPE_PKI):
                                    encryptionType = encryptionType.Append("PKI");
                                    break;
                                default:
                                    encryptionType = encryptionType.Append("Unknown");
                                    break;
                            }
                            switch (reply.tran.s_comm.nEncKeyStatus)
                            {
                                case ((byte) keyStatus_t.SCP_ENCRYPT_KEY_STATUS_UNVERIFIED):
                                    encryptionKeyStatus = encryptionKeyStatus.Append("Unverified");
                                    break;
                                case ((byte) keyStatus_t.SCP_ENCRYPT_KEY_STATUS_CONFLICT):
                                    encryptionKeyStatus = encryptionKeyStatus.Append("Conflict");
                                    break;
                                case ((byte) keyStatus_t.SCP_ENCRYPT_KEY_STATUS_VERIFIED):
                                    encryptionKeyStatus = encryptionKeyStatus.Append("Verified");
                                    break;
                                default:
                                    encryptionKeyStatus = encryptionKeyStatus.Append("Not Loaded to EP");
                                    break;
                            }
                            // Each 16-bit firmware word is split into three parts: the top 4 bits,
                            // the middle 8 bits and the low 4 bits. For example, nFirmwareBoot
                            // 0x1234 gives (0x1234 >> 12) & 0xf = 1, (0x1234 >> 4) & 0xff = 0x23 =
                            // 35 and 0x1234 & 0xf = 4, printed as "1.35.4".
                            sb = sb.AppendFormat(
                                ", h/w={0}.{1}, ProdId={2}.{3}, OEM={4}, Boot={5}.{6}.{7}, Ldr={8}.{9}.{10}, App={11}.{12}.{13}",
                                reply.tran.s_comm.nHardwareId,
                                reply.tran.s_comm.nHardwareRev,
                                reply.tran.s_comm.nProductId,
                                reply.tran.s_comm.nProductVer,
                                reply.tran.s_comm.nOemCode,
                                ((reply.tran.s_comm.nFirmwareBoot >> 12) & 0xf),
                                ((reply.tran.s_comm.nFirmwareBoot >> 4) & 0xff),
                                (reply.tran.s_comm.nFirmwareBoot & 0xf),
                                ((reply.tran.s_comm.nFirmwareLdr >> 12) & 0xf),
                                ((reply.tran.s_comm.nFirmwareLdr >> 4) & 0xff),
                                (reply.tran.s_comm.nFirmwareLdr & 0xf),
                                ((reply.tran.s_comm.nFirmwareApp >> 12) & 0xf),
                                ((reply.tran.s_comm.nFirmwareApp >> 4) & 0xff),
                                (reply.tran.s_comm.nFirmwareApp & 0xf));
                        }
                        // This is true only when the extended-info branch ran, because that branch
                        // is the only place the labels get text. It adds a second copy of the
                        // timestamp, then the encryption type and key status.
                        if (encryptionType.Length > 0)
                        {
                            sb.AppendFormat("SCP Message {0}", dateTime.ToString("MM/dd HH:mm:ss"));
                            sb = sb.AppendFormat(
                                "         {0}, {1}",
                                encryptionType,
                                encryptionKeyStatus);
                            // MAC bytes are printed only for this one model value. They are read
                            // from index 5 down to 0, so the last stored byte appears first. Each
                            // byte is two hex digits with a leading space.
                            if (reply.tran.s_comm.model == 0x57)
                            {
                                sb = sb.AppendFormat(" MAC Address: ");
                                for (var i = 5; i >= 0; i--)
                                {
                                    sb = sb.AppendFormat(" {0:X2}", reply.tran.s_comm.mac_addr[i] & 0xff);
                                }
                            }
                        }
                        // This download-status text is appended for every STAT transaction. A
                        // firmware code with ser_num 0 gives the start text, and a firmware code
                        // with a positive ser_num prints that number as a record. A non-firmware
                        // code with ser_num not above zero gives the finished text, and any other
                        // combination gives the last message.
                        if (reply.tran.s_comm.ser_num == 0 && reply.tran.tran_code == (int)eCOMM_STAT.SCP_CODE_FIRMWARE)
                        {
                            sb.AppendFormat("Firmward download just started");
                        }
                        else if (reply.tran.s_comm.ser_num > 0 && reply.tran.tran_code == (int)eCOMM_STAT.SCP_CODE_FIRMWARE)
                        {
                            sb.AppendFormat("record: {0}", reply.tran.s_comm.ser_num);
                        }
                        else if (!(reply.tran.s_comm.ser_num > 0))
                        {
                            sb.AppendFormat("download finished");
                        }
                        else
                        {
                            sb.AppendFormat("IT's not a download??");
                        }
                        break;
                    // The byte count rounds the bit count up to whole bytes. For example, 26 bits
                    // gives (26 + 7) / 8 = 4 bytes. At most 20 bytes are dumped, so a longer bit
                    // array is cut short in the output.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_BINARY:
                        var cByteCtr = (reply.tran.c_bin.bit_count + 7) / 8;
                        sb = sb.AppendFormat($"{reply.tran.c_bin.bit_count} bits: ");
                        for (var j = 0; ((j < 20) && (j < cByteCtr)); j++)
                        {
                            sb = sb.AppendFormat("{0:X2}", reply.tran.c_bin.bit_array[j] & 0xff);
                        }
                        break;
                    // Each BCD entry uses only its low nibble, which is added to the character
                    // code of '0' to make a digit character. For example, entries 1, 2, 3 print
                    // "123". The count comes from digit_count, with no upper limit here.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_DIGITS:
                        var byteCtr = reply.tran.c_bcd.digit_count;
                        sb = sb.AppendFormat($"{byteCtr}: ");
                        for (var j = 0; j < byteCtr; j++)
                        {
                            sb = sb.AppendFormat(
                                "{0}",
                                (char)((reply.tran.c_bcd.bcd_array[j] & 0xf)
                                       + Convert.ToInt32('0')));
                        }
                        break;
                    // The format number is masked to seven bits for display. The high bit appears
                    // only as the "(r)" marker and is not part of the printed number.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_FULL:
                        sb = sb.AppendFormat($"Cfmt: {reply.tran.c_full.format_number & 0x7f},");
                        if (Convert.ToBoolean(reply.tran.c_full.format_number & 0x80))
                        {
                            sb = sb.Append("(r)");
                        }
                        // Both branches print the same text. A cardholder id of exactly -1 prints
                        // signed as "-1". Any other value is cast to uint, so it prints as an
                        // unsigned 32-bit number.
                        if (reply.tran.c_full.cardholder_id == -1)
                        {
                            sb = sb.AppendFormat(
                                " Facility Code:{0}; Card ID:{1}; Issue Code:{2}; floor:{3}",
                                reply.tran.c_full.facility_code,
                                reply.tran.c_full.cardholder_id,
                                reply.tran.c_full.issue_code,
                                reply.tran.c_full.floor_number);
                        }
                        else
                        {
                            sb = sb.AppendFormat(
                                " Facility Code:{0}; Card ID:{1}; Issue Code:{2}; floor:{3}",
                                reply.tran.c_full.facility_code,
                                (uint)reply.tran.c_full.cardholder_id,
                                reply.tran.c_full.issue_code,
                                reply.tran.c_full.floor_number);
                        }
                        break;
                    // The cardholder id is always printed as uint, so this branch has no special
                    // case for -1, unlike the full-card branch above.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_ID:
                        sb = sb.AppendFormat($"Cfmt: {reply.tran.c_id.format_number & 0x7f},");
                        if (Convert.ToBoolean(reply.tran.c_id.format_number & 0x80))
                        {
                            sb = sb.Append("(r)");
                        }
                        sb = sb.AppendFormat(
                            " ID = {0}, floor = {1}, elevator cab = {2}",
                            (uint)reply.tran.c_id.cardholder_id,
                            reply.tran.c_id.floor_number,
                            reply.tran.c_id.elev_cab);
                        break;
                    // The new and old status bytes are shown side by side as two-digit hex, for
                    // example "Status = 05 (was 04)".
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_COS:
                        sb = sb.AppendFormat(
                            " Status = {0:X2} (was {1:X2})",
                            reply.tran.cos.status & 0xff,
                            reply.tran.cos.old_sts & 0xff);
                        break;
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_REX:
                        sb = sb.AppendFormat($" Rex-{reply.tran.rex.rex_number}");
                        break;
                    // Door and access-point status are each shown with their prior value, all four
                    // masked to one byte in hex.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_DOOR:
                        sb = sb.AppendFormat(
                            " Door: {0:X2} (was {1:X2}), AccPt: {2:X2} (was {3:X2})",
                            reply.tran.door.door_status & 0xff,
                            reply.tran.door.door_prior & 0xff,
                            reply.tran.door.ap_status & 0xff,
                            reply.tran.door.ap_prior & 0xff);
                        break;
                    // Function-key transactions add nothing after the header, so their line holds
                    // only the header and the timestamp.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_FUNCTION_KEYS:
                        break;
                    // The key buffer is a char array turned into a string. Trailing NUL padding is
                    // trimmed so that only the entered keys show. The count is printed separately
                    // from nKeys.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_SC_USERCMD:
                        var Keys = new String(reply.tran.usrcmd.keys);
                        sb = sb.AppendFormat(
                            " {0} keys: {1}",
                            reply.tran.usrcmd.nKeys,
                            Keys.TrimEnd('\0'));
                        break;
                    // All four argument slots are always printed. nArgCount, shown last, tells the
                    // reader how many of them carry meaning.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_USERCMD_EXT:
                        sb = sb.AppendFormat(
                            "CommandId={0}, by Cardholder={1}, Args[]=({2},{3},{4},{5}), ({6} valid)",
                            reply.tran.usrcmdx.nUserCmndId,
                            reply.tran.usrcmdx.nUserId,
                            reply.tran.usrcmdx.nArgs[0],
                            reply.tran.usrcmdx.nArgs[1],
                            reply.tran.usrcmdx.nArgs[2],
                            reply.tran.usrcmdx.nArgs[3],
                            reply.tran.usrcmdx.nArgCount);
                        break;
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_SC_USELIMIT:
                        sb = sb.AppendFormat(
                            "ID = {0}, use count ={1}",
                            reply.tran.c_uselimit.cardholder_id,
                            reply.tran.c_uselimit.use_count);
                        break;
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_FUNCTION_KEYS_EXT:
                        break;
                    // Copies the diagnostic char buffer up to its first NUL. If there is no NUL,
                    // IndexOf returns -1 and the whole buffer is used.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_DIAG:
                        var pos = Array.IndexOf(reply.tran.t_diag.bfr, '\0');
                        sb.Append(reply.tran.t_diag.bfr, 0, pos < 0 ? reply.tran.t_diag.bfr.Length : pos);
                        break;
                    // Each flag value is built from an extension word shifted left 16 and the low
                    // 16 bits of the base word, then printed as eight hex digits. For example,
                    // extension 0x0001 and base 0x0203 give 00010203. The current flags come
                    // first, and the prior flags follow in parentheses.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_ACCESS:
                        sb = sb.AppendFormat(
                            "({0}), actl_flags = {1:X8}({2:X8})",
                            reply.tran.acr.prior_mode,
                            (ulong)(reply.tran.acr.actl_flags_e << 16)
                            + (uint)(reply.tran.acr.actl_flags & 0xffff),
                            (ulong)(reply.tran.acr.prior_flags_e << 16)
                            + (uint)(reply.tran.acr.prior_flags & 0xffff));
                        break;
                    // Dumps the status diagnostic bytes as hex without separators. The dump stops
                    // at the reported length or at 50 bytes, whichever comes first.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_STATDIAG:
                        for (var i = 0; i < reply.tran.s_diag.length && i < 50; i++)
                        {
                            sb = sb.AppendFormat("{0:X2}", reply.tran.s_diag.bfr[i] & 0xff);
                        }
                        break;
                    // The mask count and number of active entries are printed first. Then one pair
                    // per active entry is printed from nMpList.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_MAPGROUP:
                        sb = sb.AppendFormat(
                            "MaskCount ={0}, Active = {1}",
                            reply.tran.mpg.mask_count,
                            reply.tran.mpg.nActiveMps);
                        // Entry i uses list slots 2i and 2i+1. At most 10 pairs are printed, so
                        // slots 0 to 19 are the most that are read.
                        for (var i = 0; i < reply.tran.mpg.nActiveMps && i < 10; i++)
                        {
                            sb = sb.AppendFormat(
                                " {0}-{1}",
                                reply.tran.mpg.nMpList[i * 2],
                                reply.tran.mpg.nMpList[i * 2 + 1]);
                        }
                        break;
                    // Current and prior state and the raw reason are always printed. The reason
                    // then picks which view of the payload supplies the extra detail.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_MPG_IPS:
                        sb = sb.AppendFormat(
                            "STATE={0}({1}), Reason={2}, ",
                            reply.tran.mpg_ips.nIpsStateCurrent,
                            reply.tran.mpg_ips.nIpsStatePrior,
                            reply.tran.mpg_ips.nIpsCosReason);
                        // Each reason reads its own view. COS prints source and state bytes. The
                        // four ACR reasons share one view, and an input-point reason prints
                        // source, point and mode. Any other reason only prints a short notice.
                        switch (reply.tran.mpg_ips.nIpsCosReason)
                        {
                            case (byte)eIPS_REASONS.SCP_IPS_REASON_COS:
                                sb = sb.AppendFormat(
                                    "Source={0}-{1}, State=0x{2:X2}(0x{3:X2})",
                                    reply.tran.mpg_ips.IpsCos_Cos.nIpsCosSourceType,
                                    reply.tran.mpg_ips.IpsCos_Cos.nIpsCosSourceNumber,
                                    reply.tran.mpg_ips.IpsCos_Cos.nIpsCosSourceStateCurrent,
                                    reply.tran.mpg_ips.IpsCos_Cos.nIpsCosSourceStatePrior);
                                break;
                            // All four ACR-related reasons print action and source from the shared
                            // view. The check below adds a cardholder id only for the plain ACR
                            // reason, not for its acknowledgement or auxiliary-input forms.
                            case (byte)eIPS_REASONS.SCP_IPS_REASON_ACR:
                            case (byte)eIPS_REASONS.SCP_IPS_REASON_ACR_ACK:
                            case (byte)eIPS_REASONS.SCP_IPS_REASON_ACR_AUXIN:
                            case (byte)eIPS_REASONS.SCP_IPS_REASON_ACR_AUXIN_ACK:
                                sb = sb.AppendFormat(
                                    " Action=0x{0:X2} Source={1}-{2}",
                                    reply.tran.mpg_ips.IpsCos_Acr.nIpsCosAction & 0xff & 0xff,
                                    reply.tran.mpg_ips.IpsCos_Acr.nIpsCosActionSrcType,
                                    reply.tran.mpg_ips.IpsCos_Acr.nIpsCosActionSrcNumber);
                                if (reply.tran.mpg_ips.nIpsCosReason
                                    == (byte)eIPS_REASONS.SCP_IPS_REASON_ACR)
                                {
                                    sb = sb.AppendFormat(
                                        " CardholderId = {0}",
                                        reply.tran.mpg_ips.IpsCos_Acr.nCardholderId);
                                }
                                break;
                            case (byte)eIPS_REASONS.SCP_IPS_REASON_ISPOINT:
                                sb = sb.AppendFormat(
                                    " Source={0}-{1}, Point={2}-{3}, PtMode={4}({5})",
                                    reply.tran.mpg_ips.IpsPtSet.nIpsSourceType,
                                    reply.tran.mpg_ips.IpsPtSet.nIpsSourceNumber,
                                    reply.tran.mpg_ips.IpsPtSet.nIpsPointType,
                                    reply.tran.mpg_ips.IpsPtSet.nIpsPointNumber,
                                    reply.tran.mpg_ips.IpsPtSet.nPointModeCurrent,
                                    reply.tran.mpg_ips.IpsPtSet.nPointModePrior);
                                break;
                            default:
                                sb = sb.Append(" unimplemented nIpsCosReason");
                                break;
                        }
                        break;
                    // Area status is shown as current and prior hex bytes, followed by the
                    // occupancy count and the occ_spc value.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_AREA:
                        sb = sb.AppendFormat(
                            "Status: 0x{0:X2}(0x{1:X2}), Occupancy = {2}, MxM_TeamMembers = {3}",
                            reply.tran.area.status & 0xff,
                            reply.tran.area.prior_status & 0xff,
                            reply.tran.area.occupancy,
                            reply.tran.area.occ_spc);
                        break;
                    // Unlike the 32-bit full-card case, this case has no -1 branch. The cardholder
                    // id is always converted to UInt64.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_FULL_DBL:
                        sb = sb.AppendFormat($"Cfmt: {reply.tran.c_fulldbl.format_number & 0x7f}");
                        if (Convert.ToBoolean(reply.tran.c_fulldbl.format_number & 0x80))
                        {
                            sb = sb.Append("(r)");
                        }

                        // Converting a negative id to UInt64 wraps it. For example, -1 becomes
                        // 18446744073709551615.
                        var card64Id64 = (UInt64)reply.tran.c_fulldbl.cardholder_id;
                        sb = sb.AppendFormat(
                            ", Facility Code:{0}; Card ID:{1}; Issue Code:{2}; floor:{3}",
                            reply.tran.c_fulldbl.facility_code,
                            card64Id64,
                            reply.tran.c_fulldbl.issue_code,
                            reply.tran.c_fulldbl.floor_number);
                        break;
                    // As in the 32-bit full-card case, only the value -1 is printed signed. Every
                    // other id goes through UInt64 in the else branch.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_FULLI64:
                        sb = sb.AppendFormat($"Cfmt: {reply.tran.c_fulli64.format_number & 0x7f}");
                        if (Convert.ToBoolean(reply.tran.c_fulli64.format_number & 0x80))
                        {
                            sb = sb.Append("(r)");
                        }
                        if (reply.tran.c_fulli64.cardholder_id == -1)
                        {
                            sb = sb.AppendFormat(
                                ", Facility Code:{0}; Card ID:{1}; Issue Code:{2}; floor:{3}",
                                reply.tran.c_fulli64.facility_code,
                                reply.tran.c_fulli64.cardholder_id,
                                reply.tran.c_fulli64.issue_code,
                                reply.tran.c_fulli64.floor_number);
                        }
                        else
                        {
                            var card64CstId64 = (UInt64)reply.tran.c_fulli64.cardholder_id;
                            sb = sb.AppendFormat(
                                ", Facility Code:{0}; Card ID:{1}; Issue Code:{2}; floor:{3}",
                                reply.tran.c_fulli64.facility_code,
                                card64CstId64,
                                reply.tran.c_fulli64.issue_code,
                                reply.tran.c_fulli64.floor_number);
                        }
                        break;
                    // Handles the mixed 64/32-bit card layout with the same -1 rule and output
                    // text as the 64-bit full-card case just above.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_I64I32:
                        sb = sb.AppendFormat($"Cfmt: {reply.tran.c_fulli64i32.format_number & 0x7f}");
                        if (Convert.ToBoolean(reply.tran.c_fulli64i32.format_number & 0x80))
                        {
                            sb = sb.Append("(r)");
                        }
                        if (reply.tran.c_fulli64i32.cardholder_id == -1)
                        {
                            sb = sb.AppendFormat(
                                ", Facility Code:{0}; Card ID:{1}; Issue Code:{2}; floor:{3}",
                                reply.tran.c_fulli64i32.facility_code,
                                reply.tran.c_fulli64i32.cardholder_id,
                                reply.tran.c_fulli64i32.issue_code,
                                reply.tran.c_fulli64i32.floor_number);
                        }
                        else
                        {
                            var card64CstId64 = (UInt64)reply.tran.c_fulli64i32.cardholder_id;
                            sb = sb.AppendFormat(
                                ", Facility Code:{0}; Card ID:{1}; Issue Code:{2}; floor:{3}",
                                reply.tran.c_fulli64i32.facility_code,
                                card64CstId64,
                                reply.tran.c_fulli64i32.issue_code,
                                reply.tran.c_fulli64i32.floor_number);
                        }
                        break;
                    // Prints the card id as UInt64 along with floor and elevator cab. There is no
                    // facility or issue code, because this id-only layout does not carry them.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_ID_DBL:
                        sb = sb.AppendFormat($"Cfmt: {reply.tran.c_iddbl.format_number & 0x7f}");
                        if (Convert.ToBoolean(reply.tran.c_iddbl.format_number & 0x80))
                        {
                            sb = sb.Append("(r)");
                        }
                        var card64 = (UInt64)reply.tran.c_iddbl.cardholder_id;
                        sb = sb.AppendFormat(
                            ",  Card ID:{0};  floor:{1} elevator cab = {2}",
                            card64,
                            reply.tran.c_iddbl.floor_number,
                            reply.tran.c_iddbl.elev_cab);
                        break;
                    // Same id-only output as the double layout above, read from the 64-bit id
                    // view.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_IDI64:
                        sb = sb.AppendFormat($"Cfmt: {reply.tran.c_idi64.format_number & 0x7f}");
                        if (Convert.ToBoolean(reply.tran.c_idi64.format_number & 0x80))
                        {
                            sb = sb.Append("(r)");
                        }
                        sb = sb.AppendFormat(
                            ", ID = {0}, floor = {1} elevator cab = {2}",
                            (UInt64)reply.tran.c_idi64.cardholder_id,
                            reply.tran.c_idi64.floor_number,
                            reply.tran.c_idi64.elev_cab);
                        break;
                    // The 16 asset-id bytes are printed as hex. A space follows every fourth byte,
                    // because (i & 3) == 3 holds for i = 3, 7, 11 and 15. The card transaction
                    // type, code and id that came with the asset follow.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_ASSET_ACCESS:
                        sb = sb.Append(" AssetId ");
                        for (var i = 0; i < 16; i++)
                        {
                            sb = sb.AppendFormat("{0:X2}", reply.tran.asset.cAssetId[i] & 0xff);
                            if ((i & 3) == 3)
                            {
                                sb = sb.Append(" ");
                            }
                        }
                        sb = sb.AppendFormat(
                            " CardTran = {0}:{1}, Card = {2}",
                            reply.tran.asset.cardholder_tran_type,
                            reply.tran.asset.cardholder_tran_code,
                            reply.tran.asset.cardholder_id);
                        break;
                    // Same asset-id dump and grouping as the case above, read from the 64-bit
                    // view.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_ASSET_ACCESS_I64:
                        sb = sb.Append(" AssetId64 ");
                        for (var i = 0; i < 16; i++)
                        {
                            sb = sb.AppendFormat("{0:X2}", reply.tran.asseti64.cAssetId[i] & 0xff);
                            if ((i & 3) == 3)
                            {
                                sb = sb.Append(" ");
                            }
                        }
                        sb = sb.AppendFormat(
                            " CardTran = {0}:{1}, Card = {2}",
                            reply.tran.asseti64.cardholder_tran_type,
                            reply.tran.asseti64.cardholder_tran_code,
                            reply.tran.asseti64.cardholder_id);
                        break;
                    // The template size is printed in full, but at most the first 9 template bytes
                    // are dumped as hex.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_BIO1:
                        sb = sb.AppendFormat(
                            " CardId = {0}, BioScore = {1}, TemplateSize = {2}, TemplateData =  ",
                            reply.tran.bio1.card_number,
                            reply.tran.bio1.nScore,
                            reply.tran.bio1.nTemplateSize);
                        for (var i = 0; i < reply.tran.bio1.nTemplateSize && i < 9; i++)
                        {
                            sb = sb.AppendFormat("{0:X2}", reply.tran.bio1.cBioTemplate[i] & 0xff);
                        }
                        break;
                    // Matches the case above for the 64-bit card number view. It then appends a
                    // line break, so this transaction's text is followed by a newline before the
                    // timestamp.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_BIO1i64:
                        sb = sb.AppendFormat(
                            " CardId = {0}, BioScore = {1}, TemplateSize = {2}, TemplateData =  ",
                            reply.tran.bio1i64.card_number,
                            reply.tran.bio1i64.nScore,
                            reply.tran.bio1i64.nTemplateSize);
                        for (var i = 0; i < reply.tran.bio1i64.nTemplateSize && i < 9; i++)
                        {
                            sb = sb.AppendFormat(
                                "{0:X2}",
                                reply.tran.bio1i64.cBioTemplate[i] & 0xff);
                        }
                        sb.AppendLine("");
                        break;
                    // nHardwareType 0 picks the first label and any other value picks the second.
                    // The serial number is the status bytes from index 16 onward, decoded as ASCII
                    // with leading NUL padding removed.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_EXT_FEATURE_STATUS:
                        sb = sb.AppendFormat(
                            "ExtendedFeatureType:{0}, HardwareType: {1}, SerialNumber: {2}",
                            GetFeatureType(reply.tran.extfeat_stls.nExtFeatureType),
                            reply.tran.extfeat_stls.nHardwareType == 0 ? "Dorvevia" : "Schlage",
                            Encoding.ASCII.GetString(
                                reply.tran.extfeat_stls.nExtFeatureStatus.Skip(16).ToArray()).TrimStart('\0'));
                        // The extra secure-channel, serial and firmware detail is decoded only for
                        // hardware type 0. Other hardware types stop after the common feature
                        // fields.
                        if (reply.tran.extfeat_stls.nHardwareType == 0)
                        {
                            // Only the low three bits of status byte 4 are used. For example, 0x0D
                            // & 0x07 = 5, which maps to the online-and-encrypted text. Values
                            // other than 0, 1, 3 and 5 print "Unknown".
                            var secureChannelStatus = reply.tran.extfeat_stls.nExtFeatureStatus[4] & 0x07;
                            sb.AppendFormat(
                                " Secure Channel Status: {0}",
                                secureChannelStatus == 0
                                    ? "Not Enabled"
                                    : secureChannelStatus == 1
                                        ? "Secure Channel enabled, but not online or encrypted"
                                        : secureChannelStatus == 3
                                            ? "Secure Channel enabled and in link mode"
                                            : secureChannelStatus == 5
                                                ? "Secure Channel online and encrypted"
                                                : "Unknown");
                            // Bytes 13 to 16 are taken and reversed, then printed as ASCII twice:
                            // first in reversed order, then in stored order. For example, stored
                            // "ABCD" gives "DCBA ABCD". Firmware is printed from bytes 17, 18 and
                            // 19 as three numbers.
                            var serialNumberBytes = reply.tran.extfeat_stls.nExtFeatureStatus.Skip(13).Take(4).Reverse().ToArray();
                            var serialNumberString = Encoding.ASCII.GetString(serialNumberBytes) + " " + Encoding.ASCII.GetString(serialNumberBytes.Reverse().ToArray());
                            sb.AppendFormat(
                                " OSDP SerialNumber: {0}, FW: {1}.{2}.{3}",
                                serialNumberString,
                                reply.tran.extfeat_stls.nExtFeatureStatus[17],
                                reply.tran.extfeat_stls.nExtFeatureStatus[18],
                                reply.tran.extfeat_stls.nExtFeatureStatus[19]);
                        }
                        break;
                    // Feature type and feature point go through their lookups, which return an
                    // empty string for unknown codes, so the label after the colon may be blank.
                    // The new and prior status follow as raw numbers.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_EXT_FEATURE_COS:
                        sb = sb.AppendFormat(
                            "ExtendedFeatureType:{0}, HardwareType: {1}, ExtendedFeaturePoint: {2}, Status: {3} was {4}",
                            GetFeatureType(reply.tran.extfeat_cos.nExtFeatureType),
                            reply.tran.extfeat_cos.nHardwareType == 0 ? "Dorvevia" : "Schlage",
                            GetExtFeaturePoint(reply.tran.extfeat_cos.nExtFeaturePoint),
                            reply.tran.extfeat_cos.nStatus,
                            reply.tran.extfeat_cos.nStatusPrior);
                        break;
                    // Floor number and previous status are cast to int so they print as numbers.
                    // The previous status is then also printed as text through
                    // ToElevatorFloorStatus. The current floor status is not printed.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_ELEVATOR_FLOOR_STATUS:
                        sb.AppendFormat(
                            "Floor Number: {0}, previous status ({1})-{2}",
                            (int)reply.tran.floor.floorNumber,
                            (int)reply.tran.floor.prevFloorStatus,
                            ToElevatorFloorStatus(reply.tran.floor.prevFloorStatus));
                        break;
                    // The encoded card bytes are printed with BitConverter.ToString, which gives
                    // hyphen-separated hex pairs such as "01-A2-FF". The authentication data goes
                    // through GetAuthData together with its stated length.
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_INTI64_AAM:
                        sb = sb.AppendFormat($"Cfmt: {reply.tran.c_fulli64AAM.format_number & 0x7f}");
                        if (Convert.ToBoolean(reply.tran.c_fulli64AAM.format_number & 0x80))
                        {
                            sb = sb.Append("(r)");
                        }
                        sb = sb.AppendFormat(
                            ", ID = {0}, floor = {1}, AuthModeType = {2}, AutModeData = {3}, EncodedCardNumber = {4}",
                            (UInt64)reply.tran.c_fulli64AAM.cardholder_id,
                            reply.tran.c_fulli64AAM.floor_number,
                            reply.tran.c_fulli64AAM.nAuthModType,
                            GetAuthData(reply.tran.c_fulli64AAM.nAuthData, reply.tran.c_fulli64AAM.nAuthDataLen),
                            BitConverter.ToString(reply.tran.c_fulli64AAM.encoded_card));
                        break;
                    case (byte)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_IDI64_AAM:
                        sb = sb.AppendFormat($"Cfmt: {reply.tran.c_idi64AAM.format_number & 0x7f}");
                        if (Convert.ToBoolean(reply.tran.c_idi64AAM.format_number & 0x80))
                        {
                            sb = sb.Append("(r)");
                        }
                        // The format string uses argument {4}, the elevator cab, before {2} and
                        // {3}. So the cab is shown right after the floor even though it is passed
                        // last.
                        sb = sb.AppendFormat(
                            ", ID = {0}, floor = {1}, elevator_cab = {4} AuthModeType = {2}, AutModeData = {3}",
                            (UInt64)reply.tran.c_idi64AAM.cardholder_id,
                            reply.tran.c_idi64AAM.floor_number,
                            reply.tran.c_idi64AAM.nAuthModType,
                            GetAuthData(reply.tran.c_idi64AAM.nAuthData, reply.tran.c_idi64AAM.nAuthDataLen),
                            reply.tran.c_idi64AAM.elev_cab);
                        break;
                    // Unknown types are printed as the first 50 entries of the diagnostic buffer
                    // view, each masked to a byte and shown as two hex digits with no separators.
                    default:
                        for (var i = 0; i < 50; i++)
                        {
                            sb = sb.AppendFormat("{0:X2}", (reply.tran.t_diag.bfr[i] & 0xff));
                        }
                        break;
                }

                // The header written earlier means this check passes whenever the switch
                // completed. The timestamp in MM/dd HH:mm:ss form is therefore the last thing on
                // the line.
                if (sb.Length > 0)
                {
                    sb.AppendFormat(" {0}", dateTime.ToString("MM/dd HH:mm:ss"));
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                // The exception's full ToString text, including its stack trace, is appended after
                // any partial output. So the returned line shows how far formatting got before it
                // failed.
                sb.AppendFormat("Unexpected exception in Format of Transaction: {0}", e);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Maps the feature point codes 0 to 9 to labels. Any other code returns an empty string
        /// rather than a placeholder. The return type is object, but only strings are returned, and
        /// AppendFormat prints them as they are.
        /// </summary>
        private static object GetExtFeaturePoint(short type)
        {
            switch (type)
            {
                case 0:
                    return "IPB";
                case 1:
                    return "Deadbolt";
                case 2:
                    return "Request to Enter";
                case 3:
                    return "Motor Stall";
                case 4:
                    return "Lock Clutch";
                case 5:
                    return "Low Battery";
                case 6:
                    return "Critical Battery";
                case 7:
                    return "Bezel Tamper";
                case 8:
                    return "Keyswitch";
                case 9:
                    return "RF Loss";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps the feature type codes 0 to 4 to labels. Any other code returns an empty string, so
        /// the formatted line shows nothing after the field name.
        /// </summary>
        private static string GetFeatureType(short type)
        {
            switch (type)
            {
                case 0:
                    return "None";
                case 1:
                    return "Classroom";
                case 2:
                    return "Office";
                case 3:
                    return "Privacy";
                case 4:
                    return "Apartment";
                default:
                    return "";
            }
        }

        /// <summary>
        /// An extension method on int that uses the same 0, 1, 3 and 5 status codes as the inline
        /// secure-channel text in FormatTransaction, with shorter wording. Any other value returns
        /// string.Empty rather than "Unknown".
        /// </summary>
        public static string GetSecureChannelStatus(this int status)
        {
            switch (status)
            {
                case 0:
                    return "Not Enabled";
                case 1:
                    return "Enabled but not Online or Encrypted";
                case 3:
                    return "Enabled and in Link Mode";
                case 5:
                    return "Online and Encrypted";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reads a two-byte error code from offsets 8 and 9 of the payload and maps it to a
        /// message. Codes are grouped by thousands, and any code not listed returns "Unknown".
        /// </summary>
        public static string GetPivAuthentivationErrorMessage(byte[] data)
        {
            // Skip and Take never throw for a short array; they just return fewer bytes. If fewer
            // than two bytes remain, the ToUInt16 call below throws instead. A null array throws
            // from Skip.
            var tempArray = data.Skip(8).Take(2).ToArray();
            // BitConverter uses the machine's byte order. On a little-endian machine byte 8 is the
            // low byte, so bytes E9 03 give 0x03E9 = 1001, the card-initialize failure.
            var errorCode=BitConverter.ToUInt16(tempArray, 0);

            switch (errorCode)
            {
                case 0:
                    return "None";
                case 1001:
                    return "Smart card failed to initialize";
                case 1002:
                    return "Smart card does not support the PIV applet";
                case 1003:
                    return "Failed to read CHUID from card";
                case 1004:
                    return "Failed to read certificate from card";
                case 1005:
                    return "Failed to read fingerprint template from card";
                case 1006:
                    return "Card does not contain the TWIC applet but the assurance profile requires it";
                case 2001:
                    return "Failed to decode CHUID";
                case 2002:
                    return "Failed to decode CHUID ber tlv data";
                case 2003:
                    return "Failed to decode CHUID signature";
                case 2004:
                    return "CHUID has expired";
                case 2005:
                    return "CHUID signature was not valid";
                case 3001:
                    return "Certificate was not valid";
                case 3002:
                    return "Certificate \"not before\" time has not been reached";
                case 3003:
                    return "Certificate \"not after\" time has passed";
                case 3004:
                    return "Certificate status is not valid";
                case 3005:
                    return "Cached certificate status has expired";
                case 3006:
                    return "Certificate status cannot be determined from cache or server";
                case 3007:
                    return "Error communicating with the PACS Service host";
                case 3008:
                    return "Error communicating with the SCPV server";
                case 4001:
                    return "PIN verification failed";
                case 4002:
                    return "PIN verification failed";
                case 5001:
                    return "Internal Authenticate process (cryptographic challenge/response) failed";
                case 6001:
                    return "Card ID numbers are not consistent across all analyzed data elements";
                case 7001:
                    return "Fingerprint template malformed";
                default:
                    return
                        "Unknown";
            }

        }

        /// <summary>
        /// Read-only reference to a thread-safe map from string keys to TimeZoneHelper instances.
        /// Threads can look up and add entries without taking a lock of their own.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TimeZoneHelper> TimeZonesDictionary = new ConcurrentDictionary<string, TimeZoneHelper>();
        /// <summary>
        /// One RecyclableMemoryStreamManager for the whole class. Streams taken from it reuse
        /// pooled buffers instead of allocating new ones. The field is not readonly, so the
        /// instance can be replaced.
        /// </summary>
        private static RecyclableMemoryStreamManager _memoryStreamManager = new RecyclableMemoryStreamManager();
    }
}
