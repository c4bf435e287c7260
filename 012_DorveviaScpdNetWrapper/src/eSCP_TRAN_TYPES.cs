namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Transaction record types; the type picks which record of the transaction reply is filled.
    /// </summary>
    public enum eSCP_TRAN_TYPES
    {
        SCP_TRAN_TYPE_SYSTEM = 1,

        SCP_TRAN_TYPE_SYS_COMM = 2,

        SCP_TRAN_TYPE_BINARY = 3,

        SCP_TRAN_TYPE_DIGITS = 4,

        SCP_TRAN_TYPE_FULL = 5,

        SCP_TRAN_TYPE_ID = 6,

        SCP_TRAN_TYPE_COS = 7,

        SCP_TRAN_TYPE_REX = 8,

        SCP_TRAN_TYPE_DOOR = 9,

        SCP_TRAN_TYPE_ACCESS = 10,

        SCP_TRAN_TYPE_STAT = 11,

        SCP_TRAN_TYPE_STATDIAG = 12,

        SCP_TRAN_TYPE_DIAG = 13,

        SCP_TRAN_TYPE_SC_USERCMD = 14,

        SCP_TRAN_TYPE_USERCMD_EXT = 15,

        SCP_TRAN_TYPE_SC_USELIMIT = 16,

        SCP_TRAN_TYPE_MAPGROUP = 17,

        SCP_TRAN_TYPE_MPG_IPS = 18,

        SCP_TRAN_TYPE_AREA = 19,

        SCP_TRAN_TYPE_FULL_DBL = 20,

        SCP_TRAN_TYPE_ID_DBL = 21,

        SCP_TRAN_TYPE_FULLI64 = 22,

        SCP_TRAN_TYPE_IDI64 = 23,

        SCP_TRAN_TYPE_I64I32 = 24,

        SCP_TRAN_TYPE_INTI64_AAM = 25,

        SCP_TRAN_TYPE_IDI64_AAM = 26,

        SCP_TRAN_TYPE_ASSET_ACCESS = 27,

        SCP_TRAN_TYPE_ASSET_ACCESS_I64 = 28,

        SCP_TRAN_TYPE_BIO1 = 29,

        SCP_TRAN_TYPE_BIO1i64 = 30,

        SCP_TRAN_TYPE_FUNCTION_KEYS = 31,

        SCP_TRAN_TYPE_FUNCTION_KEYS_EXT = 32,

        SCP_TRAN_TYPE_EXT_FEATURE_STATUS = 33,

        SCP_TRAN_TYPE_EXT_FEATURE_COS = 34,

        SCP_TRAN_TYPE_ELEVATOR_FLOOR_STATUS = 35
    }
}
