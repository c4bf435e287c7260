using Dorvevia.ScpdNet.Wrapper;
using Lanmerel.Keep.Dorvevia.Messages;
using Xunit;

namespace Lanmerel.Keep.Dorvevia.Tests
{
    public class ReplyTests
    {
        [Fact]
        public void Id_report_gives_the_mac_in_order_the_serial_and_the_version()
        {
            var reply = new SCPReplyMessage { ReplyType = (int)enSCPReplyType.enSCPReplyIDReport, SCPId = 7 };
            reply.id.mac_addr = new byte[] { 0x55, 0x44, 0x33, 0x22, 0x11, 0x0A };
            reply.id.serial_number = 0x300000 + 12345;
            reply.id.device_ver = 2; reply.id.sft_rev_major = 1; reply.id.sft_rev_minor = 23; reply.id.cumulative_bld_cnt = 4;
            reply.id.config_flags = 1;

            var report = Assert.IsType<IDReport>(MessagePump.ProcessReply(reply));

            Assert.Equal(7, report.ScpId);
            Assert.Equal("0A:11:22:33:44:55", report.MACAddress);
            Assert.Equal("0012345", report.SerialNumber);
            Assert.Equal("02-1.2.3.4", report.Version);
            Assert.True(report.NeedsConfiguration);
        }

        [Fact]
        public void Command_status_is_ok_only_for_an_ok_reply()
        {
            var ok = new SCPReplyMessage { ReplyType = (int)enSCPReplyType.enSCPReplyCmndStatus, SCPId = 3 };
            ok.cmnd_sts.sequence_number = 41; ok.cmnd_sts.status = (int)enSCPCommandStatus.CMND_STS_OK;
            var nak = new SCPReplyMessage { ReplyType = (int)enSCPReplyType.enSCPReplyCmndStatus, SCPId = 3 };
            nak.cmnd_sts.sequence_number = 42; nak.cmnd_sts.status = (int)enSCPCommandStatus.CMND_STS_NAK;

            var delivered = Assert.IsType<CommandDeliveryStatus>(MessagePump.ProcessReply(ok));
            var refused = Assert.IsType<CommandDeliveryStatus>(MessagePump.ProcessReply(nak));

            Assert.Equal((41, CommandDeliveryStatusEnum.Ok), (delivered.Tag, delivered.Status));
            Assert.Equal(42, refused.Tag);
            Assert.NotEqual(CommandDeliveryStatusEnum.Ok, refused.Status);
            Assert.StartsWith("NAK: ", refused.StatusText);
        }

        [Fact]
        public void Unknown_reply_type_is_unrecognized_with_its_controller()
        {
            var message = MessagePump.ProcessReply(new SCPReplyMessage { ReplyType = 9999, SCPId = 5 });

            var unrecognized = Assert.IsType<Unrecognized>(message);
            Assert.Equal((5, 9999), (unrecognized.ScpId, unrecognized.ReplyType));
        }

        [Fact]
        public void Power_up_diagnostics_transaction_lists_the_set_bits()
        {
            var reply = new SCPReplyMessage { ReplyType = (int)enSCPReplyType.enSCPReplyTransaction, SCPId = 9 };
            reply.tran.tran_type = (int)eSCP_TRAN_TYPES.SCP_TRAN_TYPE_SYSTEM;
            reply.tran.tran_code = (short)eCOS_SYS.SCP_CODE_SYSCOMM_POWERUPDIAG;
            reply.tran.sys.error_code = 0x05;

            var text = DataHelpers.FormatTransaction(reply);

            Assert.StartsWith("SCP-9:", text);
            Assert.Contains("[1:1]", text);
            Assert.Contains("Power Up Diagnostics = 5 (....X.L)", text);
        }
    }
}
