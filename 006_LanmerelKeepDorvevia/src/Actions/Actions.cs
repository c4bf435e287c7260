namespace Lanmerel.Keep.Dorvevia.Actions
{
    [ActionDisplay(Name = "Mask monitor point")]
    public class MaskMonitorPoint : Action
    {
        public MaskMonitorPoint()
        {
            ActionType = (int)Actions.ActionType.MonitorPointAction;
            SubActionType = (int)MonitorPointActionType.MaskMonitorPoint;
        }

        public string InputKey { get; set; }
    }

    [ActionDisplay(Name = "Unmask monitor point")]
    public class UnMaskMonitorPoint : Action
    {
        public UnMaskMonitorPoint()
        {
            ActionType = (int)Actions.ActionType.MonitorPointAction;
            SubActionType = (int)MonitorPointActionType.Unmask;
        }

        public string InputKey { get; set; }
    }

    [ActionDisplay(Name = "Activate output")]
    public class ActivateOutput : Action
    {
        public ActivateOutput()
        {
            ActionType = (int)Actions.ActionType.ControlPointAction;
            SubActionType = (int)ControlPointActionType.Activate;
        }

        public string OutputKey { get; set; }
    }

    [ActionDisplay(Name = "Deactivate output")]
    public class DeactivateOutput : Action
    {
        public DeactivateOutput()
        {
            ActionType = (int)Actions.ActionType.ControlPointAction;
            SubActionType = (int)ControlPointActionType.Deactivate;
        }

        public string OutputKey { get; set; }
    }

    [ActionDisplay(Name = "Pulse output once")]
    public class PulseOutputOnce : Action
    {
        public PulseOutputOnce()
        {
            ActionType = (int)Actions.ActionType.ControlPointAction;
            SubActionType = (int)ControlPointActionType.Pulse;
        }

        public string OutputKey { get; set; }

        public int OnTime { get; set; }
    }

    [ActionDisplay(Name = "Pulse output repeatedly")]
    public class PulseOutputRepeatedly : Action
    {
        public PulseOutputRepeatedly()
        {
            ActionType = (int)Actions.ActionType.ControlPointAction;
            SubActionType = (int)ControlPointActionType.PulseMultiple;
        }

        public string OutputKey { get; set; }

        public int OnTime { get; set; }

        public int OffTime { get; set; }

        public int Count { get; set; }
    }

    [ActionDisplay(Name = "Change ACR mode")]
    public class ChangeACRMode : Action
    {
        public ChangeACRMode()
        {
            ActionType = (int)Actions.ActionType.AcrAction;
            SubActionType = (int)AcrActionType.ChangeAcrMode;
        }

        public string ReaderKey { get; set; }

        public int Mode { get; set; }

        /// <summary>
        /// Mode as text, for editors that bind strings.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ModeForBinding
        {
            get => Mode.ToString();
            set => Mode = int.Parse(value);
        }
    }

    [ActionDisplay(Name = "Change extended features")]
    public class ChangeExtendedFeatures : Action
    {
        public ChangeExtendedFeatures()
        {
            ActionType = (int)Actions.ActionType.AcrAction;
            SubActionType = (int)AcrActionType.ChangeLockMode;
        }

        public string ReaderKey { get; set; }

        public string LockMode { get; set; }
    }

    [ActionDisplay(Name = "Mask forced open")]
    public class MaskForcedOpen : Action
    {
        public MaskForcedOpen()
        {
            ActionType = (int)Actions.ActionType.ForceholdAction;
            SubActionType = (int)ForceHoldActionType.MaskForcedOpen;
        }

        public string ReaderKey { get; set; }
    }

    [ActionDisplay(Name = "Unmask forced open")]
    public class UnMaskForcedOpen : Action
    {
        public UnMaskForcedOpen()
        {
            ActionType = (int)Actions.ActionType.ForceholdAction;
            SubActionType = (int)ForceHoldActionType.UnMaskForcedOpen;
        }

        public string ReaderKey { get; set; }
    }

    [ActionDisplay(Name = "Mask held open")]
    public class MaskHeldOpen : Action
    {
        public MaskHeldOpen()
        {
            ActionType = (int)Actions.ActionType.HeldoffAction;
            SubActionType = (int)HeldOpenActionType.MaskHeldOpen;
        }

        public string ReaderKey { get; set; }
    }

    [ActionDisplay(Name = "Unmask held open")]
    public class UnMaskHeldOpen : Action
    {
        public UnMaskHeldOpen()
        {
            ActionType = (int)Actions.ActionType.HeldoffAction;
            SubActionType = (int)HeldOpenActionType.UnMaskHeldOpen;
        }

        public string ReaderKey { get; set; }
    }

    [ActionDisplay(Name = "Momentarily unlock reader")]
    public class MomentarilyUnlockReader : Action
    {
        public MomentarilyUnlockReader()
        {
            ActionType = (int)Actions.ActionType.ReaderAction;
            SubActionType = (int)ReaderActionType.PulseReader;
        }

        public string ReaderKey { get; set; }
    }

    [ActionDisplay(Name = "Momentarily unlock elevator reader")]
    public class MomentarilyUnlockElevatorReader : Action
    {
        public MomentarilyUnlockElevatorReader()
        {
            ActionType = (int)Actions.ActionType.ReaderAction;
            SubActionType = (int)ReaderActionType.Pulse;
        }

        public string ReaderKey { get; set; }

        public int FloorNumber { get; set; }
    }

    [ActionDisplay(Name = "Abort delayed procedure")]
    public class AbortDelayedProcedure : Action
    {
        public AbortDelayedProcedure()
        {
            ActionType = (int)Actions.ActionType.ProcedureAction;
            SubActionType = (int)ProcedureActionType.AbortProcedure;
        }

        public string ProcedureKey { get; set; }
    }

    [ActionDisplay(Name = "Resume delayed procedure")]
    public class ResumeDelayedProcedure : Action
    {
        public ResumeDelayedProcedure()
        {
            ActionType = (int)Actions.ActionType.ProcedureAction;
            SubActionType = (int)ProcedureActionType.ResumeDelayedProcedure;
        }

        public string ProcedureKey { get; set; }
    }

    [ActionDisplay(Name = "Execute procedure")]
    public class ExecuteProcedure : Action
    {
        public ExecuteProcedure()
        {
            ActionType = (int)Actions.ActionType.ProcedureAction;
            SubActionType = (int)ProcedureActionType.ExecuteProcedure;
        }

        public string ProcedureKey { get; set; }
    }

    [ActionDisplay(Name = "Temporarily deactivate time zone")]
    public class TemporarilyDeactivateTimeZone : Action
    {
        public TemporarilyDeactivateTimeZone()
        {
            ActionType = (int)Actions.ActionType.ScheduleAction;
            SubActionType = (int)ScheduleActionType.TempActiveTimezone;
        }

        public string ScheduleKey { get; set; }
    }

    [ActionDisplay(Name = "Temporarily activate time zone")]
    public class TemporarilyActivateTimeZone : Action
    {
        public TemporarilyActivateTimeZone()
        {
            ActionType = (int)Actions.ActionType.ScheduleAction;
            SubActionType = (int)ScheduleActionType.TempInactiveTimezone;
        }

        public string ScheduleKey { get; set; }
    }

    [ActionDisplay(Name = "Override activate time zone")]
    public class OverrideActivateTimeZone : Action
    {
        public OverrideActivateTimeZone()
        {
            ActionType = (int)Actions.ActionType.ScheduleAction;
            SubActionType = (int)ScheduleActionType.OverTempInactiveTimezone;
        }

        public string ScheduleKey { get; set; }
    }

    [ActionDisplay(Name = "Override deactivate time zone")]
    public class OverrideDeactivateTimeZone : Action
    {
        public OverrideDeactivateTimeZone()
        {
            ActionType = (int)Actions.ActionType.ScheduleAction;
            SubActionType = (int)ScheduleActionType.OverTempActiveTimezone;
        }

        public string ScheduleKey { get; set; }
    }

    [ActionDisplay(Name = "Release time zone")]
    public class ReleaseTimeZone : Action
    {
        public ReleaseTimeZone()
        {
            ActionType = (int)Actions.ActionType.ScheduleAction;
            SubActionType = (int)ScheduleActionType.ReleaseTimezone;
        }

        public string ScheduleKey { get; set; }
    }

    [ActionDisplay(Name = "Refresh time zone")]
    public class RefreshTimeZone : Action
    {
        public RefreshTimeZone()
        {
            ActionType = (int)Actions.ActionType.ScheduleAction;
            SubActionType = (int)ScheduleActionType.RefreshTimezoneStates;
        }

        public string ScheduleKey { get; set; }
    }

    [ActionDisplay(Name = "Change LED mode")]
    public class ChangeLedMode : Action
    {
        public ChangeLedMode()
        {
            ActionType = (int)Actions.ActionType.LedModeAction;
        }

        public string ReaderKey { get; set; }

        public string Mode { get; set; }
    }

    [ActionDisplay(Name = "Reset anti-passback for area")]
    public class ResetAntiPassBackForArea : Action
    {
        public ResetAntiPassBackForArea()
        {
            ActionType = (int)Actions.ActionType.GeneralOperationAction;
            SubActionType = (int)GeneralOperationActionType.ResetAPBArea;
        }

        public string AreaKey { get; set; }
    }

    [ActionDisplay(Name = "Enable area")]
    public class EnableArea : Action
    {
        public EnableArea()
        {
            ActionType = (int)Actions.ActionType.AreaAction;
            SubActionType = (int)AreaActionType.Enable;
        }

        public string AreaKey { get; set; }
    }

    [ActionDisplay(Name = "Disable area")]
    public class DisableArea : Action
    {
        public DisableArea()
        {
            ActionType = (int)Actions.ActionType.AreaAction;
            SubActionType = (int)AreaActionType.Disable;
        }

        public string AreaKey { get; set; }
    }

    [ActionDisplay(Name = "Enable multi occupancy for area")]
    public class EnableMultiOccupancyForArea : Action
    {
        public EnableMultiOccupancyForArea()
        {
            ActionType = (int)Actions.ActionType.AreaAction;
            SubActionType = (int)AreaActionType.SetMOcForArea;
        }

        public string AreaKey { get; set; }
    }

    [ActionDisplay(Name = "Disable multi occupancy for area")]
    public class DisableMultiOccupancyForArea : Action
    {
        public DisableMultiOccupancyForArea()
        {
            ActionType = (int)Actions.ActionType.AreaAction;
            SubActionType = (int)AreaActionType.ResetMOcForArea;
        }

        public string AreaKey { get; set; }
    }

    [ActionDisplay(Name = "Set occupancy for area")]
    public class SetOccupancyForArea : Action
    {
        public SetOccupancyForArea()
        {
            ActionType = (int)Actions.ActionType.AreaAction;
            SubActionType = (int)AreaActionType.SetAreaOcc;
        }

        public string AreaKey { get; set; }

        public int Occupancy { get; set; }
    }

    [ActionDisplay(Name = "Temporary LED mode")]
    public class TemporaryLedMode : Action
    {
        public TemporaryLedMode()
        {
            ActionType = (int)Actions.ActionType.TemporaryLedModeAction;
        }

        public string ReaderKey { get; set; }

        public string OnColour { get; set; }

        public string OffColour { get; set; }

        public int TicksOn { get; set; }

        public int TicksOff { get; set; }

        public int BeepCount { get; set; }

        public int RepeatCount { get; set; }
    }

    [ActionDisplay(Name = "Temporary reader mode")]
    public class TemporaryReaderMode : Action
    {
        public TemporaryReaderMode()
        {
            ActionType = (int)Actions.ActionType.TemporaryAcrModeAction;
            SubActionType = (int)TemporaryAcrModeActionType.SetAcrMode;
        }

        public string ReaderKey { get; set; }

        public int Mode { get; set; }

        public int Time { get; set; }

        public string TimeInterval { get; set; }
    }

    [ActionDisplay(Name = "Cancel temporary reader mode")]
    public class CancelTemporaryReaderMode : Action
    {
        public CancelTemporaryReaderMode()
        {
            ActionType = (int)Actions.ActionType.TemporaryAcrModeAction;
            SubActionType = (int)TemporaryAcrModeActionType.CancelTemporaryAcrModeActivation;
        }

        public string ReaderKey { get; set; }
    }

    [ActionDisplay(Name = "Delay")]
    public class Delay : Action
    {
        public Delay()
        {
            ActionType = (int)Actions.ActionType.Delay;
        }

        public int Time { get; set; }
    }
}
