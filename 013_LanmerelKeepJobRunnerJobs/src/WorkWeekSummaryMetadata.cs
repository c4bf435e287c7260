using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    /// <summary>
    /// Options for the work week summary report.
    /// </summary>
    public class WorkWeekSummaryMetadata : ReportMetadataBase
    {
        public string[] InReaders { get; set; }
        public string[] OutReaders { get; set; }
        public WorkWeekSummaryFilters FilterBy { get; set; }
        public string[] FilterByKeys { get; set; }
        /// <summary>
        /// Defaults to Monday rather than the DayOfWeek default of Sunday.
        /// </summary>
        public DayOfWeek StartOfWeekDay { get; set; } = DayOfWeek.Monday;
        public DateTime? ReportDate { get; set; }
        /// <summary>
        /// ReportDate uses the ReportDate property; ThisWeek and LastWeek depend on StartOfWeekDay.
        /// </summary>
        public WorkWeekSummaryDateFilters DateFilterBy { get; set; }
        public bool IncludeChildFolders { get; set; }
        public bool HidePersonalInfo { get; set; }
    }

    public enum WorkWeekSummaryDateFilters
    {
        ReportDate,
        ThisWeek,
        LastWeek,
        // The client's names for these values; new values follow the ones above.
        AnyTime = 3
    }

    public enum WorkWeekSummaryFilters
    {
        Person,
        AccessLevel,
        BadgeType,
        // The client's names for these values; new values follow the ones above.
        AccessLevels = AccessLevel,
        BadgeTypes = BadgeType,
        Users = 3,
        UserGroups = 4
    }
}
