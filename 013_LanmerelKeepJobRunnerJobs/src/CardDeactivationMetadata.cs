/*
 * Holds the settings for a card-deactivation report: a FilterBy kind with matching keys, and a
 * date filter kind with optional start and end times or a TimeFrame string. The TimeFrame setter
 * throws ArgumentException without storing the value when the inherited IsValidTimeFrame rejects
 * it.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class CardDeactivationMetadata : ReportMetadataBase
    {
        private string timeFrame;

        public bool IncludeChildFolders { get; set; }
        public CardDeactivationFilters FilterBy { get; set; }
        public string[] FilterByKeys { get; set; }
        public CardDeactivationDateTimeFilters DateTimeFilterBy { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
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

    /// <summary>
    /// ThisMonth and LastMonth are 3 and 4, and None shares 0 with NoFilter, the default.
    /// </summary>
    public enum CardDeactivationDateTimeFilters
    {
        NoFilter,
        DateRange,
        TimeFrame,
        ThisMonth,
        LastMonth,
        // The client's names for these values; new values follow the ones above.
        None = NoFilter
    }

    public enum CardDeactivationFilters
    {
        Person,
        AccessLevel,
        BadgeType,
        // The client's names for these values; new values follow the ones above.
        FilterByPerson = Person,
        FilterByAccessLevels = AccessLevel,
        FilterByBadgeType = BadgeType,
        People = Person,
        Persons = Person
    }
}
