/*
 * Stamps an outgoing configuration command with this state machine's controller number. It finds
 * the command's concrete type and writes ScpId into that type's number field. The one method here
 * is a chain of type tests tried from top to bottom: the first type that matches does its single
 * assignment and the later tests are skipped. It reads the instance's ScpId, and on failure also
 * AssignedToClient and MacAddress for the log line, so these must be set before commands are
 * stamped. Any exception inside the chain is caught and logged, and the method then returns
 * normally, leaving the command as it was at the point of failure.
 */
using System;
using Dorvevia.ScpdNet.Wrapper;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        /// <summary>
        /// Writes this panel's controller number into the command's own number field in place, so
        /// the command is stamped just before it goes out. Each command type names that field its
        /// own way (scp_number, nScpId, nSCPId, nScpID, nScp), so there is one branch per
        /// type. A type not listed here matches no branch and is passed on with whatever number it
        /// already carried, with no log entry. A null commandData also matches no branch, so the
        /// method returns without touching anything and without logging.
        /// </summary>
        private void FixScpIdInCommandData(IConfigCommand commandData)
        {
            // The try covers the whole chain, so a failing assignment is logged instead of
            // escaping into the caller. The caller gets no return value or exception telling it
            // that stamping failed.
            try
            {
                // Each test is a declaration pattern, which is false for null. A null command
                // therefore falls through every branch. Because the branches form an else-if
                // chain, at most one assignment runs per call, even if an object could match
                // several tests.
                if (commandData is CC_ACCEXCEPTION ccAccexception)
                {
                    // The cast narrows ScpId to short before storing it. A value in -32768..32767
                    // keeps its value, so 12 is stored as 12. If ScpId is a wider integer and the
                    // code runs unchecked, a value such as 40000 wraps to -25536 instead of
                    // throwing.
                    ccAccexception.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ACR ccAcr)
                {
                    ccAcr.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ACRLEDMODE ccAcrledmode)
                {
                    ccAcrledmode.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ACRLOGDENY ccAcrlogdeny)
                {
                    ccAcrlogdeny.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ACRMODE ccAcrmode)
                {
                    ccAcrmode.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ACRSRQ ccAcrsrq)
                {
                    // The ACR command family (access exception, reader, LED mode, log deny, mode,
                    // status request) all keep the number in scp_number. Each still needs its own
                    // branch, because the field is reached through the concrete type, not through
                    // IConfigCommand.
                    ccAcrsrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ACTN ccActn)
                {
                    // The header is checked for null before it is written. A CC_ACTN with no
                    // header gets no controller number, and no error is logged, because no
                    // exception is raised.
                    if (ccActn.hdr != null)
                        ccActn.hdr.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ACTN_HDR ccActnHdr)
                {
                    // The standalone header type gets the same field. A header is therefore
                    // stamped whether it arrives on its own or nested inside a CC_ACTN.
                    ccActnHdr.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ACTNREM ccActnrem)
                {
                    ccActnrem.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_FILE ccAdbcFile)
                {
                    // Each ADBC size or layout variant is a separate type with its own branch,
                    // down to CC_ADBC_RECORD32. A new variant that is not added to this chain
                    // passes through unstamped, with no log entry.
                    ccAdbcFile.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_I64 ccAdbcI64)
                {
                    ccAdbcI64.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_I64DT ccAdbcI64Dt)
                {
                    ccAdbcI64Dt.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_I64DTIC32 ccAdbcI64Dtic32)
                {
                    ccAdbcI64Dtic32.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_I64DTIC32A128 ccAdbcI64Dtic32A128)
                {
                    ccAdbcI64Dtic32A128.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_I64DTIC32A128FF ccAdbcI64Dtic32A128Ff)
                {
                    ccAdbcI64Dtic32A128Ff.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_I64DTIC32A255FF ccAdbcI64Dtic32A255Ff)
                {
                    ccAdbcI64Dtic32A255Ff.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_R32DBL ccAdbcR32Dbl)
                {
                    ccAdbcR32Dbl.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_RECORD ccAdbcRecord)
                {
                    ccAdbcRecord.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ADBC_RECORD32 ccAdbcRecord32)
                {
                    ccAdbcRecord32.scp_number = (short) ScpId;
                }
                else if (commandData is CC_AESCTL ccAesctl)
                {
                    // This is the first branch that writes nScpId rather than scp_number. The
                    // compiler checks every field name against its concrete type, so using the
                    // wrong spelling for a type fails to build instead of failing at run time.
                    ccAesctl.nScpId = (short) ScpId;
                }
                else if (commandData is CC_AESTEST ccAestest)
                {
                    ccAestest.nScpId = (short) ScpId;
                }
                else if (commandData is CC_ALVL ccAlvl)
                {
                    ccAlvl.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ALVL_SPC ccAlvlSpc)
                {
                    // CC_ALVL_SPC writes nScpNumber, a sixth spelling, while its neighbour CC_ALVL
                    // uses scp_number. When adding a type, look up the field on that type rather
                    // than copying the line above it.
                    ccAlvlSpc.nScpNumber = (short) ScpId;
                }
                else if (commandData is CC_APBFREEPASS ccApbfreepass)
                {
                    ccApbfreepass.scp_number = (short) ScpId;
                }
                else if (commandData is CC_APBFREEPASSDBL ccApbfreepassdbl)
                {
                    ccApbfreepassdbl.scp_number = (short) ScpId;
                }
                else if (commandData is CC_APBFREEPASSI64 ccApbfreepassi64)
                {
                    ccApbfreepassi64.scp_number = (short) ScpId;
                }
                else if (commandData is CC_AREA ccArea)
                {
                    ccArea.scp_number = (short) ScpId;
                }
                else if (commandData is CC_AREA_SPC ccAreaSpc)
                {
                    ccAreaSpc.scp_number = (short) ScpId;
                }
                else if (commandData is CC_AREASET ccAreaset)
                {
                    ccAreaset.scp_number = (short) ScpId;
                }
                else if (commandData is CC_AREASRQ ccAreasrq)
                {
                    ccAreasrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ASDBS ccAsdbs)
                {
                    // The asset commands, from CC_ASDBS through CC_ASSETI64, all use nScpId. The
                    // delete, group and 64-bit variants each still need their own branch.
                    ccAsdbs.nScpId = (short) ScpId;
                }
                else if (commandData is CC_ASSET ccAsset)
                {
                    ccAsset.nScpId = (short) ScpId;
                }
                else if (commandData is CC_ASSET_DEL ccAssetDel)
                {
                    ccAssetDel.nScpId = (short) ScpId;
                }
                else if (commandData is CC_ASSET_GROUP ccAssetGroup)
                {
                    ccAssetGroup.nScpId = (short) ScpId;
                }
                else if (commandData is CC_ASSETI64 ccAssetI64)
                {
                    ccAssetI64.nScpId = (short) ScpId;
                }
                else if (commandData is CC_ATTACHSCP ccAttachscp)
                {
                    // This field is nSCPId with upper-case SCP. C# names are case-sensitive, so
                    // nScpId would not bind here. The same spelling returns for the two
                    // new-controller commands further down.
                    ccAttachscp.nSCPId = (short) ScpId;
                }
                else if (commandData is CC_CARD_SIM ccCardSim)
                {
                    // The card simulation command uses the short name nScp. The key simulation
                    // command near the end of the chain uses the same spelling.
                    ccCardSim.nScp = (short) ScpId;
                }
                else if (commandData is CC_CARDDELETE ccCarddelete)
                {
                    ccCarddelete.scp_number = (short) ScpId;
                }
                else if (commandData is CC_CARDDELETEDBL ccCarddeletedbl)
                {
                    ccCarddeletedbl.scp_number = (short) ScpId;
                }
                else if (commandData is CC_CARDDELETEI64 ccCarddeletei64)
                {
                    ccCarddeletei64.scp_number = (short) ScpId;
                }
                else if (commandData is CC_CONFIGSAVE ccConfigsave)
                {
                    // The save-configuration command carries its own controller number. When this
                    // branch matches, the save is stamped with this panel's ScpId.
                    ccConfigsave.nScpId = (short) ScpId;
                }
                else if (commandData is CC_CP ccCp)
                {
                    ccCp.scp_number = (short) ScpId;
                }
                else if (commandData is CC_CPCTL ccCpctl)
                {
                    ccCpctl.scp_number = (short) ScpId;
                }
                else if (commandData is CC_CPSRQ ccCpsrq)
                {
                    ccCpsrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_DIAG ccDiag)
                {
                    // The diagnostic command is stamped like any configuration command, using
                    // nScpId.
                    ccDiag.nScpId = (short) ScpId;
                }
                else if (commandData is CC_DUALPORTCONTROL ccDualportcontrol)
                {
                    ccDualportcontrol.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ELALVL ccElalvl)
                {
                    ccElalvl.scp_number = (short) ScpId;
                }
                else if (commandData is CC_ELALVLSPC ccElalvlspc)
                {
                    ccElalvlspc.scp_number = (short) ScpId;
                }
                else if (commandData is CC_FILETRANSFER ccFiletransfer)
                {
                    ccFiletransfer.scp_number = (short) ScpId;
                }
                else if (commandData is CC_FIRMWARE ccFirmware)
                {
                    ccFirmware.scp_number = (short) ScpId;
                }
                else if (commandData is CC_FOMASK ccFomask)
                {
                    ccFomask.scp_number = (short) ScpId;
                }
                else if (commandData is CC_HEXOUT ccHexout)
                {
                    ccHexout.scp_number = (short) ScpId;
                }
                else if (commandData is CC_HOMASK ccHomask)
                {
                    ccHomask.scp_number = (short) ScpId;
                }
                else if (commandData is CC_HOSTRESPONSE ccHostresponse)
                {
                    ccHostresponse.scp_number = (short) ScpId;
                }
                else if (commandData is CC_IDREQUEST ccIdrequest)
                {
                    ccIdrequest.scp_number = (short) ScpId;
                }
                else if (commandData is CC_IP ccIp)
                {
                    ccIp.scp_number = (short) ScpId;
                }
                else if (commandData is CC_IPS_ALLOC ccIpsAlloc)
                {
                    // The IPS allocation, configuration, points and set commands all use nScpId.
                    // The IPS status request two branches below breaks this pattern.
                    ccIpsAlloc.nScpId = (short) ScpId;
                }
                else if (commandData is CC_IPS_CONFIG ccIpsConfig)
                {
                    ccIpsConfig.nScpId = (short) ScpId;
                }
                else if (commandData is CC_IPS_POINTS ccIpsPoints)
                {
                    ccIpsPoints.nScpId = (short) ScpId;
                }
                else if (commandData is CC_IPS_POINTS_SIA ccIpsPointsSia)
                {
                    ccIpsPointsSia.nScpId = (short) ScpId;
                }
                else if (commandData is CC_IPS_SET ccIpsSet)
                {
                    ccIpsSet.nScpId = (short) ScpId;
                }
                else if (commandData is CC_IPSSRQ ccIpssrq)
                {
                    // CC_IPSSRQ uses scp_number, while the very next type, CC_IPSSRQPTS, uses
                    // nScpId. Related types are not consistent, so each field name must be checked
                    // on its own.
                    ccIpssrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_IPSSRQPTS ccIpssrqpts)
                {
                    ccIpssrqpts.nScpId = (short) ScpId;
                }
                else if (commandData is CC_LCDTEXT ccLcdtext)
                {
                    ccLcdtext.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MP ccMp)
                {
                    ccMp.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MPG ccMpg)
                {
                    ccMpg.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MPGSET ccMpgset)
                {
                    ccMpgset.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MPGSRQ ccMpgsrq)
                {
                    ccMpgsrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MPGTESTACTIVE ccMpgtestactive)
                {
                    ccMpgtestactive.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MPGTESTMASK ccMpgtestmask)
                {
                    ccMpgtestmask.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MPMASK ccMpmask)
                {
                    ccMpmask.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MPSRQ ccMpsrq)
                {
                    ccMpsrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MSP1 ccMsp1)
                {
                    ccMsp1.scp_number = (short) ScpId;
                }
                else if (commandData is CC_MSP1SRQ ccMsp1Srq)
                {
                    ccMsp1Srq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_NEWSCP ccNewscp)
                {
                    // Both new-controller commands use nSCPId, matching CC_ATTACHSCP. In each of
                    // these, the controller number given to the new controller is overwritten with
                    // this panel's ScpId.
                    ccNewscp.nSCPId = (short) ScpId;
                }
                else if (commandData is CC_NEWSCP_LN ccNewscpLn)
                {
                    ccNewscpLn.nSCPId = (short) ScpId;
                }
                else if (commandData is CC_NV_ARG_SET ccNvArgSet)
                {
                    ccNvArgSet.nScpId = (short) ScpId;
                }
                else if (commandData is CC_OEMCODE ccOemcode)
                {
                    ccOemcode.scp_number = (short) ScpId;
                }
                else if (commandData is CC_OFFLINETIME ccOfflinetime)
                {
                    ccOfflinetime.scp_number = (short) ScpId;
                }
                else if (commandData is CC_OP ccOp)
                {
                    ccOp.scp_number = (short) ScpId;
                }
                else if (commandData is CC_PASSWORD ccPassword)
                {
                    // The password command is stamped like the others. Only its number field is
                    // touched; its other contents are not read or changed.
                    ccPassword.scp_number = (short) ScpId;
                }
                else if (commandData is CC_POINT_NAME ccPointName)
                {
                    ccPointName.nScpId = (short) ScpId;
                }
                else if (commandData is CC_POLLMODE ccPollmode)
                {
                    ccPollmode.nScpId = (short) ScpId;
                }
                else if (commandData is CC_PROCEDURE ccProcedure)
                {
                    ccProcedure.scp_number = (short) ScpId;
                }
                else if (commandData is CC_RDR ccRdr)
                {
                    ccRdr.scp_number = (short) ScpId;
                }
                else if (commandData is CC_READ ccRead)
                {
                    // nScpID ends in upper-case ID. Together with scp_number, nScpId, nSCPId, nScp
                    // and nScpNumber, that makes six different field spellings in this chain.
                    ccRead.nScpID = (short) ScpId;
                }
                else if (commandData is CC_RESET ccReset)
                {
                    ccReset.scp_number = (short) ScpId;
                }
                else if (commandData is CC_RLED_TMP ccRledTmp)
                {
                    ccRledTmp.scp_number = (short) ScpId;
                }
                else if (commandData is CC_RLEDSPC ccRledspc)
                {
                    ccRledspc.scp_number = (short) ScpId;
                }
                else if (commandData is CC_RMS ccRms)
                {
                    ccRms.nScpID = (short) ScpId;
                }
                else if (commandData is CC_RTXTSPC ccRtxtspc)
                {
                    ccRtxtspc.scp_number = (short) ScpId;
                }
                else if (commandData is CC_SCP_ADBS ccScpAdbs)
                {
                    // Most CC_SCP_* commands (ADBS, CFMT, DAYLIGHT, HOL, ICVT, TZ, TZEX) use
                    // nScpID. The biometric database ones use scp_number or nScpId, and the login
                    // ones use nScpId.
                    ccScpAdbs.nScpID = (short) ScpId;
                }
                else if (commandData is CC_SCP_BIODBADD1 ccScpBiodbadd1)
                {
                    ccScpBiodbadd1.scp_number = (short) ScpId;
                }
                else if (commandData is CC_SCP_BIODBADD1I64 ccScpBiodbadd1i64)
                {
                    ccScpBiodbadd1i64.scp_number = (short) ScpId;
                }
                else if (commandData is CC_SCP_BIODBSPEC1 ccScpBiodbspec1)
                {
                    // The biometric database spec command uses nScpId, while the two biometric add
                    // commands just above use scp_number.
                    ccScpBiodbspec1.nScpId = (short) ScpId;
                }
                else if (commandData is CC_SCP_CFMT ccScpCfmt)
                {
                    ccScpCfmt.nScpID = (short) ScpId;
                }
                else if (commandData is CC_SCP_DAYLIGHT ccScpDaylight)
                {
                    ccScpDaylight.nScpID = (short) ScpId;
                }
                else if (commandData is CC_SCP_HOL ccScpHol)
                {
                    ccScpHol.nScpID = (short) ScpId;
                }
                else if (commandData is CC_SCP_ICVT ccScpIcvt)
                {
                    ccScpIcvt.nScpID = (short) ScpId;
                }
                else if (commandData is CC_SCP_LOGIN ccScpLogin)
                {
                    // Unlike CC_ACTN, this nested header is written without a null check. If hdr
                    // is null, the access throws a NullReferenceException. The catch below then
                    // logs CC_SCP_LOGIN as the command name, and the command stays unstamped.
                    ccScpLogin.hdr.nScpId = (short) ScpId;
                }
                else if (commandData is CC_SCP_LOGIN_HDR ccScpLoginHdr)
                {
                    // The login header alone, and the login resources command below, are both
                    // stamped directly through nScpId. A header can therefore be stamped with or
                    // without its enclosing login command.
                    ccScpLoginHdr.nScpId = (short) ScpId;
                }
                else if (commandData is CC_SCP_LOGIN_RESOURCES ccScpLoginResources)
                {
                    ccScpLoginResources.nScpId = (short) ScpId;
                }
                else if (commandData is CC_SCP_TZ ccScpTz)
                {
                    ccScpTz.nScpID = (short) ScpId;
                }
                else if (commandData is CC_SCP_TZEX ccScpTzex)
                {
                    ccScpTzex.nScpID = (short) ScpId;
                }
                else if (commandData is CC_SCPID ccScpid)
                {
                    // A command whose type name refers to the controller number still follows the
                    // same rule as the others: scp_number is overwritten with ScpId.
                    ccScpid.scp_number = (short) ScpId;
                }
                else if (commandData is CC_SIO ccSio)
                {
                    ccSio.scp_number = (short) ScpId;
                }
                else if (commandData is CC_SIO_NETWORK ccSioNetwork)
                {
                    ccSioNetwork.nScpId = (short) ScpId;
                }
                else if (commandData is CC_SIOAESCTL ccSioaesctl)
                {
                    ccSioaesctl.nScpId = (short) ScpId;
                }
                else if (commandData is CC_SIOCOMMAND_HDR ccSiocommandHdr)
                {
                    // The SIO command header is stamped here. Only this header type is matched;
                    // SIO commands that wrap a header elsewhere are matched by their own types.
                    ccSiocommandHdr.nScpId = (short) ScpId;
                }
                else if (commandData is CC_SIODC ccSiodc)
                {
                    ccSiodc.scp_number = (short) ScpId;
                }
                else if (commandData is CC_SIOHEX ccSiohex)
                {
                    ccSiohex.scp_number = (short) ScpId;
                }
                else if (commandData is CC_SIOSRQ ccSiosrq)
                {
                    ccSiosrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_STRSRQ ccStrsrq)
                {
                    // The string status request uses nScpID, like the CC_SCP_* group, rather than
                    // scp_number, which the other *SRQ status requests use.
                    ccStrsrq.nScpID = (short) ScpId;
                }
                else if (commandData is CC_SYS)
                {
                    // nScps is the controller count, not a controller number, so it is left as
                    // given.
                }
                else if (commandData is CC_TEMP_ACR_MODE ccTempAcrMode)
                {
                    // The empty CC_SYS branch above still counts as a match. A CC_SYS command
                    // therefore stops the chain there and never reaches this or any later test.
                    ccTempAcrMode.scp_number = (short) ScpId;
                }
                else if (commandData is CC_TIME ccTime)
                {
                    ccTime.scp_number = (short) ScpId;
                }
                else if (commandData is CC_TRANINDEX ccTranindex)
                {
                    ccTranindex.scp_number = (short) ScpId;
                }
                else if (commandData is CC_TRANSRQ ccTransrq)
                {
                    ccTransrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_TRGR ccTrgr)
                {
                    // Both trigger variants, standard and 128, use scp_number. Each needs its own
                    // branch because neither type is matched through the other.
                    ccTrgr.scp_number = (short) ScpId;
                }
                else if (commandData is CC_TRGR_128 ccTrgr128)
                {
                    ccTrgr128.scp_number = (short) ScpId;
                }
                else if (commandData is CC_TVCOMMAND ccTvcommand)
                {
                    ccTvcommand.scp_number = (short) ScpId;
                }
                else if (commandData is CC_TVSRQ ccTvsrq)
                {
                    ccTvsrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_TZCOMMAND ccTzcommand)
                {
                    ccTzcommand.scp_number = (short) ScpId;
                }
                else if (commandData is CC_TZSRQ ccTzsrq)
                {
                    ccTzsrq.scp_number = (short) ScpId;
                }
                else if (commandData is CC_UCMND ccUcmnd)
                {
                    // The plain user command uses scp_number, while its background, BURGX and
                    // macro variants just below use nScpId.
                    ccUcmnd.scp_number = (short) ScpId;
                }
                else if (commandData is CC_UCMND_BKGD ccUcmndBkgd)
                {
                    ccUcmndBkgd.nScpId = (short) ScpId;
                }
                else if (commandData is CC_UCMND_BURGX ccUcmndBurgx)
                {
                    ccUcmndBurgx.nScpId = (short) ScpId;
                }
                else if (commandData is CC_UCMND_MACRO ccUcmndMacro)
                {
                    ccUcmndMacro.nScpId = (short) ScpId;
                }
                else if (commandData is CC_UNLOCK ccUnlock)
                {
                    ccUnlock.scp_number = (short) ScpId;
                }
                else if (commandData is CC_UNLOCK_EL ccUnlockEl)
                {
                    ccUnlockEl.scp_number = (short) ScpId;
                }
                else if (commandData is CC_USELIMIT ccUselimit)
                {
                    // The use-limit command and its double and 64-bit variants all use scp_number,
                    // the same split into variants as the card delete and free-pass commands.
                    ccUselimit.scp_number = (short) ScpId;
                }
                else if (commandData is CC_USELIMITDBL ccUselimitdbl)
                {
                    ccUselimitdbl.scp_number = (short) ScpId;
                }
                else if (commandData is CC_USELIMITI64 ccUselimiti64)
                {
                    ccUselimiti64.scp_number = (short) ScpId;
                }
                else if (commandData is CC_UTAGREQUEST ccUtagrequest)
                {
                    ccUtagrequest.scp_number = (short) ScpId;
                }
                else if (commandData is CC_SIO_RDR_HEX ccSioRdrHex)
                {
                    // The SIO reader hex, elevator floor and cab access commands sit out of
                    // alphabetical order at the end. Like every branch, they are reached only if
                    // no earlier test matched.
                    ccSioRdrHex.scp_number = (short) ScpId;
                }
                else if (commandData is CC_EL_FLOOR_CONFIG ccElFloorConfig)
                {
                    ccElFloorConfig.scp_number = (short) ScpId;
                }
                else if (commandData is CC_EL_CAB_ACCESS ccElCabAccess)
                {
                    ccElCabAccess.scp_number = (short) ScpId;
                }
                else if (commandData is CC_KEYS_SIM ccKeysSim)
                {
                    // nScp matches the spelling used by CC_CARD_SIM. Both simulation commands
                    // therefore use this short field name.
                    ccKeysSim.nScp = (short) ScpId;
                }
                else if (commandData is CC_PKG_INFO ccPkgInfo)
                {
                    // This is the last branch. Any command type not matched by this point leaves
                    // the chain with its original number and no log entry.
                    ccPkgInfo.nScpID = (short) ScpId;
                }
            }
            catch (Exception e)
            {
                // The exception is passed first, so Serilog records it with its stack trace.
                // AssignedToClient?.CommonName gives null when no client is assigned, rather than
                // throwing inside the catch. The three named properties identify the instance, the
                // MAC address and the command type that failed.
                Log.Error(e, "{instance}/{macAddress} Couldn't change SCPId for command {commandName}",
                    AssignedToClient?.CommonName, MacAddress, commandData.GetType().Name);
            }
        }
    }
}
