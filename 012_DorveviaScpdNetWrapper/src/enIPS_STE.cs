/*
 * Names nine state codes, 1 to 9, each pinned explicitly; 0, the enum's default, matches none of
 * them.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum enIPS_STE
    {
        IPS_STE_Disarmed = 1,

        IPS_STE_Fault = 2,

        IPS_STE_ArmedAway = 3,

        IPS_STE_ArmedStay = 4,

        IPS_STE_ArmedInstant = 5,

        IPS_STE_EntryDelay = 6,

        IPS_STE_ExitDelay = 7,

        IPS_STE_AlarmNew = 8,

        IPS_STE_AlarmCancelled = 9

    };
}
