using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTran, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTran
    {
        public int tran_type;

        public short tran_code;

        public SCPReplyTranSComm s_comm = new SCPReplyTranSComm();

        public SCPReplyTranCBin c_bin = new SCPReplyTranCBin();

        public SCPReplyTranCBcd c_bcd = new SCPReplyTranCBcd();

        public SCPReplyTranCFull c_full = new SCPReplyTranCFull();

        public SCPReplyTranCId c_id = new SCPReplyTranCId();

        public int time;

        public SCPReplyTranCos cos = new SCPReplyTranCos();

        public SCPReplyTranRex rex = new SCPReplyTranRex();

        public SCPReplyTranDoor door = new SCPReplyTranDoor();

        public int ser_num;

        public SCPReplyTranUsrcmd usrcmd = new SCPReplyTranUsrcmd();

        public SCPReplyTranUsrcmdx usrcmdx = new SCPReplyTranUsrcmdx();

        public SCPReplyTranCUselimit c_uselimit = new SCPReplyTranCUselimit();

        public int source_type;

        public SCPReplyTranTDiag t_diag = new SCPReplyTranTDiag();

        public int source_number;

        public SCPReplyTranAcr acr = new SCPReplyTranAcr();

        public SCPReplyTranSDiag s_diag = new SCPReplyTranSDiag();

        public SCPReplyTranMpg mpg = new SCPReplyTranMpg();

        public SCPReplyTranMpgIps mpg_ips = new SCPReplyTranMpgIps();

        public SCPReplyTranArea area = new SCPReplyTranArea();

        public SCPReplyTranCFulldbl c_fulldbl = new SCPReplyTranCFulldbl();

        public SCPReplyTranCFulli64 c_fulli64 = new SCPReplyTranCFulli64();

        public SCPReplyTranCFulli64i32 c_fulli64i32 = new SCPReplyTranCFulli64i32();

        public SCPReplyTranCIddbl c_iddbl = new SCPReplyTranCIddbl();

        public SCPReplyTranCIdi64 c_idi64 = new SCPReplyTranCIdi64();

        public SCPReplyTranAsset asset = new SCPReplyTranAsset();

        public SCPReplyTranAsseti64 asseti64 = new SCPReplyTranAsseti64();

        public SCPReplyTranBio1 bio1 = new SCPReplyTranBio1();

        public SCPReplyTranSysComm sys_comm = new SCPReplyTranSysComm();

        public SCPReplyTranBio1i64 bio1i64 = new SCPReplyTranBio1i64();

        public SCPReplyTranExtfeatStls extfeat_stls = new SCPReplyTranExtfeatStls();

        public SCPReplyTranExtfeatCos extfeat_cos = new SCPReplyTranExtfeatCos();

        public SCPReplyTranFloor floor = new SCPReplyTranFloor();

        public SCPReplyTranCFulli64AAM c_fulli64AAM = new SCPReplyTranCFulli64AAM();

        public SCPReplyTranCIdi64AAM c_idi64AAM = new SCPReplyTranCIdi64AAM();

        public SCPReplyTranSys sys = new SCPReplyTranSys();
    }
}
