/*
 * Names configuration and control command codes, each pinned explicitly, so declaration order
 * carries no meaning and members may be listed out of numeric order. Base codes sit in blocks by
 * hundreds, and many variants keep a base code's last three digits while changing the thousands
 * digit, e.g. enCcTimezone 103 beside enCcScpTimezone 1103, enCcScpTimezoneEx 2103 and
 * enCcScpTimezoneExAct 3103.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum enCfgCmnd {

        /// <summary>
        /// No configuration command.
        /// </summary>
        enCcNop = 0,

        enCcBatch = 1,

        /// <summary>
        /// Codes 11 to 19 form the lowest block after the two at 0 and 1.
        /// </summary>
        enCcSystem = 11,

        enCcCreateChannel = 12,

        enCcCreateScp = 13,

        /// <summary>
        /// 1013 keeps the last three digits of enCcCreateScp (13) with a thousands digit of 1; its
        /// place between 13 and 14 has no effect on its value.
        /// </summary>
        enCcCreateScpLn = 1013,

        enCcDeleteChannel = 14,

        enCcDeleteScp = 15,

        enCcDaylight = 16,

        enCcPeerCertificate = 17,

        enCcIpClientDefaults = 18,

        enCcIpClientIDAssignment = 19,

        /// <summary>
        /// The 1xx block runs from 101 to 130, with no member at 126, and then jumps to 151 for
        /// enCcAcrLogDeny.
        /// </summary>
        enCcIcvt = 101,

        enCcCfmt = 102,

        enCcTimezone = 103,

        enCcHoliday = 104,

        enCcAdbSpec = 105,

        /// <summary>
        /// 1101 to 1105 take the last three digits of enCcIcvt through enCcAdbSpec; enCcScpScp 1107
        /// does the same for enCcScp 107.
        /// </summary>
        enCcScpIcvt = 1101,

        enCcScpCfmt = 1102,

        enCcScpTimezone = 1103,

        enCcScpHoliday = 1104,

        enCcScpAdbSpec = 1105,

        enCcScpScp = 1107,

        /// <summary>
        /// 1116 does not follow that pattern: its last three digits match enCcAlvl, not
        /// enCcDaylight at 16.
        /// </summary>
        enCcScpDaylight = 1116,

        enCcScpTimezoneEx = 2103,

        enCcScpTimezoneExAct = 3103,

        enCcAdbCardFile = 106,

        enCcScp = 107,

        enCcMsp1 = 108,

        enCcSio = 109,

        enCcInput = 110,

        enCcOutput = 111,

        enCcReader = 112,

        enCcMP = 113,

        enCcCP = 114,

        enCcACR = 115,

        enCcAlvl = 116,

        enCcAlvlEx = 2116,

        enCcTrgr = 117,

        enCcTrgr128 = 1117,

        enCcProc = 118,

        enCcActnRem = 119,

        enCcMpg = 120,

        /// <summary>
        /// 2220 to 2223 and 2250 to 2252 form their own 22xx range even though they are declared
        /// among the 1xx members.
        /// </summary>
        enCcIpsAlloc = 2220,

        enCcIpsConfig = 2221,

        enCcIpsPoints = 2222,

        enCcIpsPointsSia = 2223,

        enCcScpLogin = 2250,

        enCcScpLoginResources = 2251,

        enCcScpLoginUsers = 2252,

        enCcArea = 121,

        enCcAccException = 1220,

        enCcAreaSpc = 1121,

        enCcRledSpc = 122,

        enCcRTxtSpc = 123,

        enCcAlvlSpc = 124,

        enCcPointName = 125,

        enCcSioAesControl = 127,

        enCcSioNetwork = 128,

        enCcLanguageCodePages = 129,

        enCcAcrExtendedLedDefault = 130,

        enCcAcrLogDeny = 151,

        enCcScpAsdbSpec = 1123,

        enCcScpAsAdd = 1124,

        /// <summary>
        /// Every member ending in I64 has thousands digit 3 and its base code's last three digits:
        /// 3124, 3132, 3304, 3305, 3319 and 3323.
        /// </summary>
        enCcScpAsAddI64 = 3124,

        enCcScpAsDel = 1125,

        enCcScpAsGroup = 1126,

        enCcScpBioDbSpec1 = 1131,

        enCcScpBioDbAdd1 = 1132,

        enCcScpBioDbAdd1I64 = 3132,

        enCcScpBioDbAddBin = 3133,

        enCcScpUCmnd = 1141,

        enCcScpUCmndMacro = 1142,

        enCcScpUCmndBurgX = 1143,

        enCcScpUCmndBkgd = 1144,

        /// <summary>
        /// The 2xx block has members at 203, 206 to 215 and 217 to 219 only.
        /// </summary>
        enScpDown = 203,

        enCcFirmwareDown = 206,

        enCcAttachScp = 207,

        enCcDetachScp = 208,

        enCcConfigSave = 209,

        enCcConfigDelta = 210,

        enCcDualPortControl = 211,

        enCcAesControl = 212,

        enCcAesTest = 213,

        enCcPollMode = 214,

        enCcFileDownload = 215,

        enCcHexOutInternal = 217,

        enCcDeleteFile = 218,

        enCcGetFileInfo = 219,

        /// <summary>
        /// The 3xx block runs 301 to 341 with no gaps.
        /// </summary>
        enCcReset = 301,

        enCcTime = 302,

        enCcTranIndex = 303,

        enCcCardDeleteI64 = 3305,

        enCcAdbCardI64DTic32 = 5304,

        /// <summary>
        /// Card codes step by 1000 from this base, 1304 through 8304, all keeping the last three
        /// digits 304.
        /// </summary>
        enCcAdbCard = 304,

        enCcCardDelete = 305,

        enCcAdbCard32 = 1304,

        /// <summary>
        /// Every member ending in Dbl has thousands digit 2: 2304, 2305, 2319 and 2323.
        /// </summary>
        enCcAdbCard32Dbl = 2304,

        enCcAdbCardI64 = 3304,

        enCcAdbCardI64DT = 4304,

        enCcAdbCardI64DTic32A128 = 6304,

        enCcAdbCardI64DTic32A128FF = 7304,

        enCcAdbCardI64DTic32A255FF = 8304,

        enCcCardDeleteDbl = 2305,

        enCcMpMask = 306,

        enCcCpCtl = 307,

        enCcAcrMode = 308,

        enCcForcedOpenMask = 309,

        enCcHeldOpenMask = 310,

        enCcUnlock = 311,

        enCcProcedure = 312,

        enCcTVCommand = 313,

        enCcTzCommand = 314,

        enCcAcrLedMode = 315,

        enCcOemCode = 316,

        enCcPassword = 317,

        enCcScpID = 318,

        enCcApbFreePass = 319,

        enCcApbFreePassDbl = 2319,

        enCcApbFreePassI64 = 3319,

        enCcHexOut = 320,

        enCcMpgSet = 321,

        enCcAreaSet = 322,

        enCcUseLimit = 323,

        enCcUseLimitDbl = 2323,

        enCcUseLimitI64 = 3323,

        enCcScpOffLineTime = 324,

        enCcRLedTemp = 325,

        enCcLcdText = 326,

        enCcSioDc = 327,

        enCcSioHexLoad = 328,

        enCcHostResponse = 329,

        enCcNvArgSet = 330,

        enCcCardSim = 331,

        enCcIpsSet = 332,

        enCcDiag = 333,

        enCcTempAcrMode = 334,

        enCcOperatingMode = 335,

        enCcSioRdrHexLoad = 336,

        enCcAcrOsdpPassthrough = 337,

        enCcAcrOfflineAccessList = 338,

        enCcKeySim = 339,

        enCcOsdpReaderTransfer = 340,

        enCcControlReboot = 341,

        /// <summary>
        /// The 4xx block runs 401 to 417 with no gaps.
        /// </summary>
        enCcIDRequest = 401,

        enCcTranSrq = 402,

        enCcMsp1Srq = 403,

        enCcSioSrq = 404,

        enCcMpSrq = 405,

        enCcCpSrq = 406,

        enCcAcrSrq = 407,

        enCcTzSrq = 408,

        enCcTvSrq = 409,

        enCcUtagRequest = 410,

        enCcMpgSrq = 411,

        enCcAreaSrq = 412,

        enCcIpsSrq = 413,

        enCcIpsSrqPts = 414,

        enCcSioRelayCtSrq = 415,

        enCcElevRelayInfo = 416,

        enCcHidMfgInfo = 417,

        enCcSioCommand = 601,

        /// <summary>
        /// Read codes run 1701 to 1710, then 1801 to 1805 and 1811 to 1819; 1806 to 1810 have no
        /// member.
        /// </summary>
        enCcRdScp = 1701,

        enCcRdDaylight = 1702,

        enCcRdAdbSpec = 1703,

        enCcRdIcvt = 1704,

        enCcRdCfmt = 1705,

        enCcRdRledSpc = 1706,

        enCcRdTimezone = 1707,

        enCcRdHoliday = 1708,

        enCcRdAdbCard = 1709,

        enCcRdAccExcpt = 1710,

        enCcRdMsp1 = 1801,

        enCcRdSio = 1802,

        enCcRdInput = 1803,

        enCcRdOutput = 1804,

        enCcRdReader = 1805,

        enCcRdMP = 1811,

        enCcRdCP = 1812,

        enCcRdACR = 1813,

        enCcRdAlvl = 1814,

        enCcRdTrgr = 1815,

        enCcRdProc = 1816,

        enCcRdspare = 1817,

        enCcRdMpg = 1818,

        enCcRdArea = 1819,

        /// <summary>
        /// 1851 to 1856 follow the read block with no gaps.
        /// </summary>
        enCcMemRead = 1851,

        enCcRMS = 1852,

        enCcStrSRq = 1853,

        enCcPkgInfo = 1854,

        enCcRdBioTemplate = 1855,

        enCcCertInfo = 1856,


        /// <summary>
        /// Web configuration codes run 901 to 913 without gaps, with enCcWebConfigRead at 900
        /// listed after them.
        /// </summary>
        enCcWebConfigNotes = 901,

        enCcWebConfigNetwork = 902,

        enCcWebConfigHostCommPrim = 903,

        enCcWebConfigHostCommAlt = 904,

        enCcWebConfigSessionTmr = 905,

        enCcWebConfigWebConn = 906,

        enCcWebConfigAutoSave = 907,

        enCcWebConfigNetworkDiag = 908,

        enCcWebConfigTimeServer = 909,

        enCcWebConfigCentralStation = 910,

        enCcWebConfigCardDBSize = 911,

        enCcWebConfigDiagnostics = 912,

        enCcWebConfigApplyReboot = 913,

        enCcWebConfigRead = 900,

        enCcMax = 901,
    };
}
