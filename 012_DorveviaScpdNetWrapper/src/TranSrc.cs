/*
 * Names the integer codes for a transaction source, counting up from 0 with one gap.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum tranSrc
    {
        tranSrcScpDiag = 0,

        tranSrcScpCom,

        tranSrcScpLcl,

        tranSrcSioDiag,

        tranSrcSioCom,

        tranSrcSioTmpr,

        tranSrcSioPwr,

        tranSrcMP,

        tranSrcCP,

        tranSrcACR,

        tranSrcAcrTmpr,

        tranSrcAcrDoor,

        /// <summary>
        /// The explicit 13 skips 12, which has no member; the members after it continue from 13, so
        /// tranSrcLoginService is 24.
        /// </summary>
        tranSrcAcrRex0 = 13,

        tranSrcAcrRex1,

        tranSrcTimeZone,

        tranSrcProcedure,

        tranSrcTrigger,

        tranSrcTrigVar,

        tranSrcMPG,

        tranSrcArea,

        tranSrcAcrTmprAlt,

        tranSrcIPS,

        tranSrcSioEmg,

        tranSrcLoginService

    };
}
