/*
 * Names reply codes 101 to 117 with no gaps. They overlap enSioCommands, which also starts at 101,
 * so a raw number does not say which of the two enums it belongs to.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// The possible values of a reply from the SIO.
    /// </summary>
    public enum enSioReplies
    {
        enSrAck = 101,

        enSrNak = 102,

        enSrNakLength = 103,

        enSrNakCommand = 104,

        enSrIdReport = 105,

        enSrDiag = 106,

        enSrLocalSr = 107,

        enSrInputSr = 108,

        enSrRTamperSr = 109,

        enSrMR50Sr = 110,

        enSrRDataBin = 111,

        enSrRDataBcd = 112,

        enSrRDataKey = 113,

        enSrXIdReport = 114,


        enSrOutputSr = 115,

        enScActState = 116,

        enScDoorMode = 117
    };
}
