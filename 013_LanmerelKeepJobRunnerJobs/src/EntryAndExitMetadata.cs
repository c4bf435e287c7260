/*
 * Plain settings for an entry-and-exit report: separate in and out reader lists, a FilterBy kind
 * with keys, and a date choice with optional ReportDate, StartDate and EndDate. No member checks
 * its input.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class EntryAndExitMetadata : ReportMetadataBase
    {
        public string[] InReaders { get; set; }
        public string[] OutReaders { get; set; }
        public EntryAndExitFilters FilterBy { get; set; }
        public string[] FilterByKeys { get; set; }
        public DayOfWeek StartOfWeekDay { get; set; }
        public DateTime? ReportDate { get; set; }
        public EntryAndExitDateFilters DateFilterBy { get; set; }
        public bool IncludeChildFolders { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool HidePersonalInfo { get; set; }
    }

    public enum EntryAndExitDateFilters
    {
        ReportDate,
        ThisWeek,
        LastWeek
    }

    public enum EntryAndExitFilters
    {
        Person,
        AccessLevel,
        BadgeType,
        // The client's names for these values; new values follow the ones above.
        AccessLevels = AccessLevel,
        /// <summary>
        /// Cardholders and Folder get new values 3 and 4. AccessLevels is the only alias and shares
        /// 1 with AccessLevel.
        /// </summary>
        Cardholders = 3,
        Folder = 4
    }
}
