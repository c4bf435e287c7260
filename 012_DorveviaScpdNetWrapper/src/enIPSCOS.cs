/*
 * Names six codes from 1 to 6; no member is 0, so default(enIPSCOS) matches none of them.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum enIPSCOS
    {
        IPSCOS_R_COS = 1,

        IPSCOS_R_COMMAND_USER = 2,

        IPSCOS_R_COMMAND_DIRECT = 3,

        IPSCOS_R_TIMEOUT_EXIT = 4,

        IPSCOS_R_TIMEOUT_ENTRY = 5,

        IPSCOS_R_PT_SET = 6
    };
}
