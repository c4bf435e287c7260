/*
 * Holds the settings for an assigned-cards report: a status filter plus two date bounds. Each
 * bound pairs a filter enum with a nullable DateTime. No member validates its input, so any
 * combination can be set.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class AllAssignedCardsMetadata : ReportMetadataBase
    {
        /// <summary>
        /// Defaults to DayOfWeek.Sunday, the enum's zero value, when not set.
        /// </summary>
        public DayOfWeek StartOfWeekDay { get; set; }
        public AllAssignedCardsStatusFilters CardStatus { get; set; }
        public AllAssignedCardsActiveAfterFilter ActiveAfterFilterType { get; set; }
        public DateTime? ActiveAfter { get; set; }
        public AllAssignedCardsExpiresBeforeFilter ExpiresBeforeFilterType { get; set; }
        public DateTime? ExpiresBefore { get; set; }
        /// <summary>
        /// Unlike the other booleans here, this one starts true, so a caller that never sets it
        /// still gets true.
        /// </summary>
        public bool CurrentOnly { get; set; } = true; // default if none provided
        public bool IncludeChildFolders { get; set; }
        public bool HidePersonalInfo { get; set; }
    }

    public enum AllAssignedCardsStatusFilters
    {
        All,
        Active,
        Inactive
    }

    public enum AllAssignedCardsActiveAfterFilter
    {
        Date,
        Today,
        Yesterday,
        StartOfWeek,
        StartOfMonth,
        StartOfYear
    }

    public enum AllAssignedCardsExpiresBeforeFilter
    {
        Date,
        Today,
        Tomorrow,
        NextWeek,
        NextMonth,
        NextYear
    }
}
