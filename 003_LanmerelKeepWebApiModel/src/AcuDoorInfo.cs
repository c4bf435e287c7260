/*
 * Models a door's configuration as a flat set of timing integers plus five nullable option groups,
 * each a class of independent boolean flags. The door holds each group by composition, so a null
 * group means the group was not supplied at all, which differs from a group whose flags are all
 * false. Nothing here checks ranges or flag combinations, and every value is a plain
 * auto-property.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class AcuDoorInfo : DoorInfo
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Each group is nullable and has no initializer, so a newly built door has all five set to
        /// null; code that reads a flag must check the group first, e.g.
        /// OperationOptions?.OptSilent yields bool?, not bool.
        /// </summary>
        public DoorOperationOptions? OperationOptions { get; set; }
        public DoorAuxRelayOptions? AuxRelayOptions { get; set; }
        public DoorLogOptions? LogOptions { get; set; }
        public DoorLockdownOptions? LockdownOptions { get; set; }
        public DoorArmOptions? ArmOptions { get; set; }

        /// <summary>
        /// Timing values are signed ints with no bounds checks, so zero or negative values pass
        /// through this model unchanged.
        /// </summary>
        public int RelayActiveTime { get; set; }
        public int AuxActiveTime { get; set; }
        public int AjarTime { get; set; }
        public int ExtendedRelayTime { get; set; }
        public int IntruderPanelTimeout { get; set; }

        public int OP2ActiveTime { get; set; }
        public int OP3ActiveTime { get; set; }
    }

    /// <summary>
    /// Operation flags start as false; setting one changes no other, so choices that exclude each
    /// other are not enforced here.
    /// </summary>
    public class DoorOperationOptions
    {
        public bool OptLockSaver { get; set; }
        public bool OptSilent { get; set; }
        public bool OptChime { get; set; }
        public bool OptFreeExit { get; set; }
        public bool OptInterlock { get; set; }

        public bool OptExitButton { get; set; }
        public bool OptPinRequiredOnExit { get; set; }

        public bool OptPir { get; set; }
        public bool OptFailsafe { get; set; }
        public bool OptToggle { get; set; }
        public bool OptIntruderPanel { get; set; }
        public bool OptAccessOnly { get; set; }
        public bool OptBreakglass { get; set; }
        public bool OptTamper { get; set; }
        public bool OptMainsFault { get; set; }
        public bool OptContactMonitoring { get; set; }
        public bool OptUnlockFirstAccess { get; set; }
        public bool OptPinSearchAllCardholders { get; set; }

        public bool OptDoorCloseClearAlarm { get; set; }
        public bool OptRexDisablesDoorForced { get; set; }

        public bool OptLockdownReader { get; set; }
        public bool OptLockdownInput { get; set; }
        public bool OptLockdownPin { get; set; }
        public bool OptDenyWhiteCard { get; set; }
    }

    public class DoorAuxRelayOptions
    {
        public bool OptAuxActivateAjar { get; set; }
        public bool OptAuxActivateForced { get; set; }

        public bool OptAuxActivateOpen { get; set; }
        public bool OptAuxActivateDenied { get; set; }
        public bool OptAuxActivateGranted { get; set; }

        public bool OptAuxActivateDuress { get; set; }
        public bool OptAuxActivateExitGranted { get; set; }
        public bool OptAuxActivateExitDenied { get; set; }
        public bool OptAuxActivateFollowMainRelay { get; set; }
        public bool OptAuxActivateArmIntruderPanel { get; set; }
        public bool OptAuxActivateBreakglass { get; set; }
    }

    /// <summary>
    /// None is an ordinary flag like the rest: setting it does not clear the other log flags, and
    /// setting them does not clear None.
    /// </summary>
    public class DoorLogOptions
    {
        public bool None { get; set; }
        public bool OptLogForced { get; set; }
        public bool OptLogReadErrors { get; set; }
        public bool OptLogExitButton { get; set; }
        public bool OptLogOpen { get; set; }
        public bool OptLogClose { get; set; }
        public bool OptLogDoorAjar { get; set; }
        public bool OptLogAuxOpChange { get; set; }
        public bool OptLogOp2Change { get; set; }
        public bool OptLogOp3Change { get; set; }
    }

    public class DoorArmOptions
    {
        public bool OptIntruderPanelDisableRex { get; set; }
        public bool OptIntruderPanelDisableCommands { get; set; }
        public bool OptIntruderPanelValidCredentialExit { get; set; }
    }

    /// <summary>
    /// These lockdown flags are kept apart from OptLockdownReader, OptLockdownInput and
    /// OptLockdownPin in DoorOperationOptions, so a lockdown setup can involve both groups.
    /// </summary>
    public class DoorLockdownOptions
    {
        public bool OptLockdownCardholderAccessExit { get; set; }
        public bool OptLockdownCardholderExit { get; set; }
        public bool OptLockdownExitButton { get; set; }
        public bool OptLockdownFireEvent { get; set; }
        public bool OptLockdownAccessExit { get; set; }
        public bool OptLockdownAllowExit { get; set; }
    }
}
