namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// What an input does, stored as a number in DorveviaInputInfo.Behaviour.
    /// </summary>
    public enum Behaviour
    {
        EgressSwitch,
        RequestToExit,
        GenericSupervised,
        TamperDetection,
        ArmTrigger,
        DisarmTrigger,
        AccessDisableTrigger,
        AccessEnableTrigger
    }

    /// <summary>
    /// How an input latches, stored as a number in DorveviaInputInfo.LatchMode.
    /// </summary>
    public enum LatchMode
    {
    }
}
