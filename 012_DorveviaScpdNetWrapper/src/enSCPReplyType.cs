/*
 * Names reply type codes: a gap-free run from 0, then explicitly pinned values, many of which
 * equal command codes in enCfgCmnd.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Implicit values run from 0 to 40 (FileInfo); the later members are pinned explicitly.
    /// </summary>
    public enum enSCPReplyType
    {
        enSCPReplyUnknown = 0,

        enSCPReplyACK,

        enSCPReplyCommStatus,

        enSCPReplyNAK,

        enSCPReplyIDReport,

        enSCPReplyUTAGReport,

        enSCPReplyTranStatus,

        enSCPReplyTransaction,

        enSCPReplySrMsp1Drvr,

        enSCPReplySrSio,

        enSCPReplySrMp,

        enSCPReplySrCp,

        enSCPReplySrAcr,

        enSCPReplySrTz,

        enSCPReplySrTv,

        enSCPReplyCmndStatus,

        enSCPReplySrMpg,

        enSCPReplySrArea,

        enSCPReplyDualPort,

        enSCPReplyBioAddResult,

        enSCPReplyStrStatus,

        enSCPReplySrIps,

        enSCPReplySrIpsPts,

        enSCPReplyCmndStatusExt,

        enSCPReplyLoginInfo,

        enSCPReplyPkgInfo,

        enSCPReplyWebConfigNotes,

        enSCPReplyWebConfigNetwork,

        enSCPReplyWebConfigHostCommPrim,

        enSCPReplyWebConfigHostCommAlt,

        enSCPReplyWebConfigSessionTmr,

        enSCPReplyWebConfigWebConn,

        enSCPReplyWebConfigAutoSave,

        enSCPReplyWebConfigNetDiag,

        enSCPReplyWebConfigTimeServer,

        enSCPReplyWebConfigCentralStation,

        enSCPReplyWebConfigCardDBSize,

        enSCPReplyWebConfigDiagnostics,

        enSCPReplyCertInfo,

        enSCPReplyElevRelayInfo,

        enSCPReplyFileInfo,

        /// <summary>
        /// 41 to 49 have no member; 50, 51 and 52 are each pinned.
        /// </summary>
        enSCPReplyOsdpPassthrough = 50,

        enSCPReplySioRelayCounts = 51,

        enSCPHidMfgInfo = 52,

        /// <summary>
        /// 601 is also the value of enCfgCmnd.enCcSioCommand.
        /// </summary>
        enCcSioReply = 601,

        /// <summary>
        /// The explicit values here must stay above the implicit run ending at 40, or two members
        /// would share a value.
        /// </summary>
        enSCPReplyAdbs = 1105,

        /// <summary>
        /// 1220 equals enCfgCmnd.enCcAccException, as 1105 above equals enCcScpAdbSpec.
        /// </summary>
        enSCPReplyAccException = 1220,

        /// <summary>
        /// 113 to 117 here equal enCcMP, enCcCP, enCcACR, enCcAlvl and enCcTrgr, and 1103, 1104 and
        /// 1117 equal enCcScpTimezone, enCcScpHoliday and enCcTrgr128.
        /// </summary>
        enSCPReplyMP = 113,

        enSCPReplyCP = 114,

        enSCPReplyACR = 115,

        enSCPReplyTimezone = 1103,

        enSCPReplyHoliday = 1104,

        enSCPReplyTrgr = 117,

        enSCPReplyTrgr128 = 1117,

        /// <summary>
        /// 5304 equals enCfgCmnd.enCcAdbCardI64DTic32; 8304, 3133 and 1851 below equal
        /// enCcAdbCardI64DTic32A255FF, enCcScpBioDbAddBin and enCcMemRead.
        /// </summary>
        enSCPReplyCard = 5304,

        enSCPReplyAlvl = 116,

        enSCPReplyCard255FF = 8304,

        enSCPReplyBioTemplate = 3133,

        /// <summary>
        /// Declaration order is not numeric order here; Enum.GetValues still returns the members
        /// sorted by value.
        /// </summary>
        enSCPReplyMemRead = 1851,
    };
}
