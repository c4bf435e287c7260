namespace Lanmerel.Keep.JobRunner.Jobs
{
    /// <summary>
    /// Shared by every report with custom form options. It says which of the start and end fields
    /// or the time frame applies.
    /// </summary>
    public enum CustomFormDateFilter
    {
        NoFilter,
        StartAndEndDateTime,
        TimeFrame,
        // The client's names for these values; new values follow the ones above.
        AllDates = NoFilter,
        Range = StartAndEndDateTime,
        Year = 3
    }
}
