namespace Lanmerel.Keep.Dorvevia.Actions
{
    /// <summary>
    /// The kind of a procedure step; the value is the action type the controller takes in command 118.
    /// </summary>
    public enum ActionType
    {
        MonitorPointAction = 1,
        ControlPointAction = 2,
        AcrAction = 3,
        ForceholdAction = 4,
        HeldoffAction = 5,
        ReaderAction = 6,
        ProcedureAction = 7,
        MisCTRLAction = 8,
        ScheduleAction = 9,
        LedModeAction = 10,
        GeneralOperationAction = 11,
        AlarmAction = 12,
        AnotherAdvancedAction = 13,
        VideoAction = 14,
        AreaAction = 17,
        TemporaryLedModeAction = 19,
        DisplayPropmtAndInput = 20,
        TemporaryAcrModeAction = 24,
        Delay = 127
    }

    /// <summary>
    /// Sub-types of a monitor point step.
    /// </summary>
    public enum MonitorPointActionType
    {
        MaskMonitorPoint = 1,
        Unmask = 2
    }

    /// <summary>
    /// Sub-types of an output step.
    /// </summary>
    public enum ControlPointActionType
    {
        Activate = 1,
        Deactivate = 2,
        Pulse = 3,
        PulseMultiple = 4
    }

    /// <summary>
    /// Sub-types of a reader mode step.
    /// </summary>
    public enum AcrActionType
    {
        ChangeAcrMode = 1,
        ChangeLockMode = 2
    }

    /// <summary>
    /// Sub-types of a forced-open step.
    /// </summary>
    public enum ForceHoldActionType
    {
        MaskForcedOpen = 1,
        UnMaskForcedOpen = 2
    }

    /// <summary>
    /// Sub-types of a held-open step.
    /// </summary>
    public enum HeldOpenActionType
    {
        MaskHeldOpen = 1,
        UnMaskHeldOpen = 2
    }

    /// <summary>
    /// Sub-types of a reader unlock step.
    /// </summary>
    public enum ReaderActionType
    {
        PulseReader = 1,
        Pulse = 2
    }

    /// <summary>
    /// Sub-types of a procedure control step.
    /// </summary>
    public enum ProcedureActionType
    {
        AbortProcedure = 1,
        ResumeDelayedProcedure = 2,
        ExecuteProcedure = 3
    }

    /// <summary>
    /// Sub-types of a schedule (time zone) step.
    /// </summary>
    public enum ScheduleActionType
    {
        TempActiveTimezone = 1,
        TempInactiveTimezone = 2,
        OverTempInactiveTimezone = 3,
        OverTempActiveTimezone = 4,
        ReleaseTimezone = 5,
        RefreshTimezoneStates = 6
    }

    /// <summary>
    /// Sub-types of an anti-passback step.
    /// </summary>
    public enum GeneralOperationActionType
    {
        ClearGlobalAPB = 1,
        ResetAPBArea = 2
    }

    /// <summary>
    /// Sub-types of an area step.
    /// </summary>
    public enum AreaActionType
    {
        Enable = 1,
        Disable = 2,
        SetMOcForArea = 3,
        ResetMOcForArea = 4,
        SetAreaOcc = 5
    }

    /// <summary>
    /// Sub-types of a temporary reader mode step.
    /// </summary>
    public enum TemporaryAcrModeActionType
    {
        SetAcrMode = 1,
        CancelTemporaryAcrModeActivation = 2
    }
}
