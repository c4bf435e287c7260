using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    /// <summary>
    /// Options for the work week report.
    /// </summary>
    public class WorkWeekMetadata : ReportMetadataBase
    {
        public string[] InReaders { get; set; }
        public string[] OutReaders { get; set; }
        public WorkWeekFilters FilterBy { get; set; }
        public string[] FilterByKeys { get; set; }
        /// <summary>
        /// Defaults to Monday; the DayOfWeek default would otherwise be Sunday.
        /// </summary>
        public DayOfWeek StartOfWeekDay { get; set; } = DayOfWeek.Monday;
        public DateTime? ReportDate { get; set; }
        public WorkWeekDateFilters DateFilterBy { get; set; }
        /// <summary>
        /// Picks the rounding step for times: 15, 30 or 60 minutes, or none.
        /// </summary>
        public WorkWeekTimeAdjustmentOptions TimeAdjustment { get; set; }
        /// <summary>
        /// Minutes; 0 when not set.
        /// </summary>
        public int UnpaidLunchMinues { get; set; }
        public bool IncludeChildFolders { get; set; }
        public bool HidePersonalInfo { get; set; }
    }

    public enum WorkWeekDateFilters
    {
        ReportDate,
        ThisWeek,
        LastWeek,
        // The client's names for these values; new values follow the ones above.
        EntryExit = ThisWeek,
        Transactions = LastWeek
    }

    public enum WorkWeekFilters
    {
        Person,
        AccessLevel,
        BadgeType,
        // The client's names for these values; new values follow the ones above.
        People = Person,
        AccessLevels = AccessLevel,
        BadgeTypes = BadgeType,
        Groups = 3,
        Sites = 4
    }

    public enum WorkWeekTimeAdjustmentOptions
    {
        None,
        NearestQuarterHour,
        NearestHalfHour,
        NearestHour,
        // The client's names for these values; new values follow the ones above.
        Exact = None,
        NearestQuarter = NearestQuarterHour,
        NearestHalf = NearestHalfHour,
        NearestFull = NearestHour
    }
}
