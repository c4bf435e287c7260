/*
 * Holds the settings for an event-history report: a FilterBy kind with keys, and a date filter
 * kind with optional start and end dates or a TimeFrame string. The TimeFrame setter throws
 * ArgumentException, keeping the old value, when the inherited IsValidTimeFrame rejects the new
 * one.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class EventHistoryMetadata : ReportMetadataBase
    {
        private string timeFrame;

        public bool IncludeChildFolders { get; set; }
        public EventHistoryFilters FilterBy { get; set; }
        public string[] FilterByKeys { get; set; }
        public EventHistoryDateFilter DateTimeFilterBy { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string TimeFrame
        {
            get { return timeFrame; }
            set
            {
                if (!IsValidTimeFrame(value))
                {
                    throw new ArgumentException(value + " is not a valid time frame value");
                }
                timeFrame = value;
            }
        }
        public bool HidePersonalInfo { get; set; }
    }

    public enum EventHistoryDateFilter
    {
        NoFilter,
        DateRange,
        TimeFrame,
        // The client's names for these values; new values follow the ones above.
        None = NoFilter,
        /// <summary>
        /// Today takes the new value 3, after TimeFrame (2).
        /// </summary>
        Today = 3
    }

    public enum EventHistoryFilters
    {
        Person,
        AccessLevel,
        BadgeType,
        // The client's names for these values; new values follow the ones above.
        People = Person,
        AccessLevels = AccessLevel,
        /// <summary>
        /// Group takes the new value 3, so it is a fourth filter kind rather than an alias.
        /// </summary>
        Group = 3
    }
}
