/*
 * Names command codes 101 to 123 with no gaps, each pinned explicitly; no member is 0, so
 * default(enSioCommands) matches none.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum enSioCommands
    {
        enScWRU = 101,

        enScRTime = 102,

        enScICvt = 103,

        enScICfg = 104,

        enScOCfg = 105,

        enScRCfg = 106,

        enScCFmt = 107,

        enScOlCfg = 108,

        enScOlRLed = 109,

        enScSioHexLoad = 110,

        enScLSrq = 111,

        enScISrq = 112,

        enScRTSrq = 113,

        enScDC = 114,

        enScOCtl = 115,

        enScRLCtl = 116,

        enScRBCtl = 117,

        enScRdTxt = 118,

        enScOctlArr = 119,

        enScxWRU = 120,

        enScSchOvr = 121,

        enScLoadKey = 122,

        /// <summary>
        /// A member added after this one without a value would take 124.
        /// </summary>
        enScOSrq = 123
    };
}
