using System;
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// One reply from the driver. GetMessage takes the next reply off the driver's queue: a header
    /// of three ints (reply type, controller number or -1, body length) followed by the body, which
    /// is read into the record that the reply type names. The other records keep their last values.
    /// </summary>
    public class SCPReplyMessage
    {
        private const int HeaderSize = 12;

        private const int BufferSize = 4096;

        private IntPtr buffer;

        public SCPReplyTran tran = new SCPReplyTran();

        public int SCPId;

        public int ReplyType;

        public SCPReplyComm comm = new SCPReplyComm();

        public SCPReplyNak nak = new SCPReplyNak();

        public SCPReplyId id = new SCPReplyId();

        public SCPReplyCmndSts cmnd_sts = new SCPReplyCmndSts();

        public SCPReplyPkgInfo pkg_info = new SCPReplyPkgInfo();

        public SCPReplyOsdpPassthrough osdp_passthrough = new SCPReplyOsdpPassthrough();

        public SCPReplyStsAcr sts_acr = new SCPReplyStsAcr();

        public SCPReplyStsCp sts_cp = new SCPReplyStsCp();

        public SCPReplyStsMp sts_mp = new SCPReplyStsMp();

        public SCPReplyStsSio sts_sio = new SCPReplyStsSio();

        public SCPReplyStsTz sts_tz = new SCPReplyStsTz();

        public SCPReplyTranSts tran_sts = new SCPReplyTranSts();

        public bool GetMessage()
        {
            if (buffer == IntPtr.Zero)
                buffer = Marshal.AllocHGlobal(BufferSize);
            if (!SCPDLL.scpGetMessage(buffer, BufferSize))
                return false;
            ReplyType = Marshal.ReadInt32(buffer);
            SCPId = Marshal.ReadInt32(buffer, 4);
            IntPtr body = IntPtr.Add(buffer, HeaderSize);
            object record = null;
            switch ((enSCPReplyType)ReplyType)
            {
                case enSCPReplyType.enSCPReplyCommStatus: record = comm; break;
                case enSCPReplyType.enSCPReplyNAK: record = nak; break;
                case enSCPReplyType.enSCPReplyIDReport: record = id; break;
                case enSCPReplyType.enSCPReplyTranStatus: record = tran_sts; break;
                case enSCPReplyType.enSCPReplyTransaction: record = tran; break;
                case enSCPReplyType.enSCPReplySrSio: record = sts_sio; break;
                case enSCPReplyType.enSCPReplySrMp: record = sts_mp; break;
                case enSCPReplyType.enSCPReplySrCp: record = sts_cp; break;
                case enSCPReplyType.enSCPReplySrAcr: record = sts_acr; break;
                case enSCPReplyType.enSCPReplySrTz: record = sts_tz; break;
                case enSCPReplyType.enSCPReplyCmndStatus: record = cmnd_sts; break;
                case enSCPReplyType.enSCPReplyPkgInfo: record = pkg_info; break;
                case enSCPReplyType.enSCPReplyOsdpPassthrough: record = osdp_passthrough; break;
            }
            if (record != null)
                Marshal.PtrToStructure(body, record);
            return true;
        }
    }
}
