/*
 * Settings for an expiring-cards report with badge types and a date bound. BadgeTypes and
 * ExpiresBefore are public fields rather than properties.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class AllCardsExpiringMetadata : ReportMetadataBase
    {
        public string[] BadgeTypes;
        public DayOfWeek StartOfWeekDay { get; set; }
        public AllExpiringCardsDateFilter DateFilterBy { get; set; }
        public DateTime? ExpiresBefore;
        public bool IncludeChildFolders { get; set; }
        public bool HidePersonalInfo { get; set; }
    }

    public enum AllExpiringCardsDateFilter
    {
        /// <summary>
        /// NoFilter is 0, so an unset DateFilterBy holds NoFilter.
        /// </summary>
        NoFilter,
        Date,
        Tomorrow,
        NextWeek,
        NextMonth,
        NextYear
    }
}
