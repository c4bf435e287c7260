/*
 * Copies a state machine's controller number into the controller-number field of a command object
 * before the command is sent. The only method tests the command against a long chain of `is`
 * checks for the wrapper's command types, and the first match decides which field is written:
 * scp_number, nScpId, nSCPId, nScpID, nScp, nScpNumber, or a field on a nested hdr. The object is
 * changed in place and nothing is returned, so callers must run this before the command is handed
 * on. Any exception thrown while writing the field is caught and logged, and the command is left
 * as it is.
 */
using Polly;
using Serilog;
using System;

namespace Lanmerel.Keep.Dorvevia.Commands
{
    /// <summary>
    /// Static class with no state of its own; everything the method needs comes from its two
    /// arguments.
    /// </summary>
    internal static class SendCommand
    {

        /// <summary>
        /// Writes stateMachine.ScpId into whichever field the command's concrete type uses for its
        /// controller number, changing commandData in place. Only the first matching `is` branch
        /// runs. If a listed type derived from one listed earlier, the earlier branch would handle
        /// it. A null commandData matches no branch and nothing happens. Any other type not in the
        /// chain is also left unchanged without a log entry. A CC_SYS match writes nothing, as its
        /// in-line comment says. Each write casts ScpId to short, so an ScpId of 12 is stored as
        /// 12. Under C#'s default unchecked conversion, a value above 32767, such as 40000, would
        /// wrap to -25536.
        /// </summary>
        private static void FixScpIdInCommandData(StateMachine stateMachine, global::Dorvevia.ScpdNet.Wrapper.IConfigCommand commandData)
        {
            // The try wraps the whole chain, so an exception raised by any assignment stops all
            // further checks and goes to the catch. Examples are a null stateMachine once a branch
            // matches, or a null nested header. Only one branch runs anyway, so at most one field
            // has been written when control leaves the chain.
            try
            {
                // Branches are kept in this order and most follow one pattern: test the type,
                // cast, and assign the short value. Some branches differ. CC_ACTN writes
                // hdr.scp_number only when hdr is non-null and otherwise does nothing.
                // CC_SCP_LOGIN writes hdr.nScpId with no check first, so a null hdr there ends in
                // the catch. CC_SYS leaves the command untouched. When adding a type, write to the
                // field that type names for its controller number, because the names differ
                // between types.
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ACCEXCEPTION ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACCEXCEPTION)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ACR ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACR)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ACRLEDMODE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACRLEDMODE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ACRLOGDENY ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACRLOGDENY)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ACRMODE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACRMODE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ACRSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACRSRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ACTN ) { if( ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACTN)commandData ).hdr != null ) ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACTN)commandData ).hdr.scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ACTN_HDR ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACTN_HDR)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ACTNREM ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ACTNREM)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_FILE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_FILE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DT ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DT)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DTIC32 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DTIC32)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DTIC32A128 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DTIC32A128)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DTIC32A128FF ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DTIC32A128FF)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DTIC32A255FF ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_I64DTIC32A255FF)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_R32DBL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_R32DBL)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_RECORD ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_RECORD)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_RECORD32 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ADBC_RECORD32)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_AESCTL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_AESCTL)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_AESTEST ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_AESTEST)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ALVL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ALVL)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ALVL_SPC ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ALVL_SPC)commandData ).nScpNumber = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_APBFREEPASS ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_APBFREEPASS)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_APBFREEPASSDBL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_APBFREEPASSDBL)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_APBFREEPASSI64 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_APBFREEPASSI64)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_AREA ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_AREA)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_AREA_SPC ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_AREA_SPC)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_AREASET ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_AREASET)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_AREASRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_AREASRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ASDBS ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ASDBS)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ASSET ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ASSET)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ASSET_DEL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ASSET_DEL)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ASSET_GROUP ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ASSET_GROUP)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ASSETI64 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ASSETI64)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ATTACHSCP ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ATTACHSCP)commandData ).nSCPId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_CARD_SIM ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_CARD_SIM)commandData ).nScp = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_CARDDELETE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_CARDDELETE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_CARDDELETEDBL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_CARDDELETEDBL)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_CARDDELETEI64 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_CARDDELETEI64)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_CONFIGSAVE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_CONFIGSAVE)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_CP ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_CP)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_CPCTL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_CPCTL)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_CPSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_CPSRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_DIAG ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_DIAG)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_DUALPORTCONTROL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_DUALPORTCONTROL)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ELALVL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ELALVL)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_ELALVLSPC ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_ELALVLSPC)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_FILETRANSFER ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_FILETRANSFER)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_FIRMWARE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_FIRMWARE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_FOMASK ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_FOMASK)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_HEXOUT ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_HEXOUT)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_HOMASK ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_HOMASK)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_HOSTRESPONSE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_HOSTRESPONSE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_IDREQUEST ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_IDREQUEST)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_IP ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_IP)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_IPS_ALLOC ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_IPS_ALLOC)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_IPS_CONFIG ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_IPS_CONFIG)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_IPS_POINTS ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_IPS_POINTS)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_IPS_POINTS_SIA ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_IPS_POINTS_SIA)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_IPS_SET ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_IPS_SET)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_IPSSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_IPSSRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_IPSSRQPTS ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_IPSSRQPTS)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_LCDTEXT ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_LCDTEXT)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MP ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MP)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MPG ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MPG)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MPGSET ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MPGSET)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MPGSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MPGSRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MPGTESTACTIVE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MPGTESTACTIVE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MPGTESTMASK ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MPGTESTMASK)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MPMASK ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MPMASK)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MPSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MPSRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MSP1 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MSP1)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_MSP1SRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_MSP1SRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_NEWSCP ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_NEWSCP)commandData ).nSCPId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_NEWSCP_LN ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_NEWSCP_LN)commandData ).nSCPId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_NV_ARG_SET ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_NV_ARG_SET)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_OEMCODE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_OEMCODE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_OFFLINETIME ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_OFFLINETIME)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_OP ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_OP)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_PASSWORD ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_PASSWORD)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_POINT_NAME ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_POINT_NAME)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_POLLMODE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_POLLMODE)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_PROCEDURE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_PROCEDURE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_RDR ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_RDR)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_READ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_READ)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_RESET ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_RESET)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_RLED_TMP ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_RLED_TMP)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_RLEDSPC ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_RLEDSPC)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_RMS ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_RMS)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_RTXTSPC ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_RTXTSPC)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_ADBS ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_ADBS)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_BIODBADD1 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_BIODBADD1)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_BIODBADD1I64 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_BIODBADD1I64)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_BIODBSPEC1 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_BIODBSPEC1)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_CFMT ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_CFMT)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_DAYLIGHT ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_DAYLIGHT)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_HOL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_HOL)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_ICVT ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_ICVT)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_LOGIN ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_LOGIN)commandData ).hdr.nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_LOGIN_HDR ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_LOGIN_HDR)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_LOGIN_RESOURCES ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_LOGIN_RESOURCES)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_TZ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_TZ)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCP_TZEX ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCP_TZEX)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SCPID ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SCPID)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SIO ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SIO)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SIO_NETWORK ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SIO_NETWORK)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SIOAESCTL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SIOAESCTL)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SIOCOMMAND_HDR ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SIOCOMMAND_HDR)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SIODC ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SIODC)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SIOHEX ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SIOHEX)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SIOSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SIOSRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_STRSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_STRSRQ)commandData ).nScpID = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SYS ) { /* nScps is the controller count, not a controller number, so it is left as given. */ }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TEMP_ACR_MODE ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TEMP_ACR_MODE)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TIME ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TIME)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TRANINDEX ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TRANINDEX)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TRANSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TRANSRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TRGR ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TRGR)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TRGR_128 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TRGR_128)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TVCOMMAND ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TVCOMMAND)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TVSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TVSRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TZCOMMAND ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TZCOMMAND)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_TZSRQ ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_TZSRQ)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_UCMND ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_UCMND)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_UCMND_BKGD ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_UCMND_BKGD)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_UCMND_BURGX ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_UCMND_BURGX)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_UCMND_MACRO ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_UCMND_MACRO)commandData ).nScpId = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_UNLOCK ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_UNLOCK)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_UNLOCK_EL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_UNLOCK_EL)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_USELIMIT ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_USELIMIT)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_USELIMITDBL ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_USELIMITDBL)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_USELIMITI64 ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_USELIMITI64)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_UTAGREQUEST ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_UTAGREQUEST)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_SIO_RDR_HEX ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_SIO_RDR_HEX)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_EL_FLOOR_CONFIG ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_EL_FLOOR_CONFIG)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_EL_CAB_ACCESS ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_EL_CAB_ACCESS)commandData ).scp_number = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_KEYS_SIM ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_KEYS_SIM)commandData ).nScp = (short)stateMachine.ScpId; }
                else
                if( commandData is global::Dorvevia.ScpdNet.Wrapper.CC_PKG_INFO ) { ( (global::Dorvevia.ScpdNet.Wrapper.CC_PKG_INFO)commandData ).nScpID = (short)stateMachine.ScpId; }
            }
            catch( Exception exc )
            {
                // The error is logged with the Serilog exception overload, so the exception is
                // attached to the event. The instance name, MAC address and command type name fill
                // the named properties. The null-conditional accesses let the log call still run
                // when stateMachine or its client is null; those properties are then logged as
                // null. The exception is not rethrown, so the caller carries on with the command's
                // controller number as it was before the call.
                Log.Error( exc, "{instance}/{macAddress} Couldn't change SCPId for command {commandName}", stateMachine?.AssignedToClient?.CommonName, stateMachine?.MacAddress, commandData.GetType().Name );
            }
        }
    }
}
