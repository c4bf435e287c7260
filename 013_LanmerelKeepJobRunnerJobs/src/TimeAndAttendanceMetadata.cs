using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    /// <summary>
    /// Options for the time and attendance report.
    /// </summary>
    public class TimeAndAttendanceMetadata : ReportMetadataBase
    {
        public string[] InReaders { get; set; }
        public string[] OutReaders { get; set; }
        public TimeAndAttendanceFilters FilterBy { get; set; }
        public string[] FilterByKeys { get; set; }
        public DayOfWeek StartOfWeekDay { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// StartAndEndDateTime uses StartDate and EndDate. The week options depend on
        /// StartOfWeekDay; the month options use neither.
        /// </summary>
        public TimeAndAttendanceDateFilters DateFilterBy { get; set; }
        public bool IncludeChildFolders { get; set; }
        public bool HidePersonalInfo { get; set; }
    }

    public enum TimeAndAttendanceDateFilters
    {
        StartAndEndDateTime,
        ThisWeek,
        LastWeek,
        ThisMonth,
        LastMonth,
        // The client's names for these values; new values follow the ones above.
        SelectDateRange = StartAndEndDateTime
    }

    public enum TimeAndAttendanceFilters
    {
        Person,
        AccessLevel,
        BadgeType,
        // The client's names for these values; new values follow the ones above.
        People = Person,
        AccessLevels = AccessLevel,
        BadgeTypes = BadgeType,
        User = 3
    }
}
