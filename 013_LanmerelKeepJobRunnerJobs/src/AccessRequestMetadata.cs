/*
 * Holds the settings for an access-request report as plain settable members on top of
 * ReportMetadataBase: readers, event types, a FilterBy kind with its keys, a date filter kind with
 * start and end times, and two time-frame strings. Only the two time-frame setters have logic.
 * Each calls the inherited IsValidTimeFrame and throws ArgumentException on a failing value, so
 * that value is never stored.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class AccessRequestMetadata : ReportMetadataBase
    {
        private string timeFrame;
        private string customFormTimeFrame;

        public string[] Readers { get; set; }
        public string[] EventTypes { get; set; }
        public AccessRequestFilters FilterBy { get; set; }
        public string[] FilterByKeys { get; set; }
        public AccessRequestDateTimeFilters DateTimeFilterBy { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        /// <summary>
        /// Accepts null or a string the inherited check matches: a number followed by one of m, h,
        /// d, w, M or y, such as "7d". Setting "week" throws and leaves the previous value in
        /// place.
        /// </summary>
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
        public string CustomForm { get; set; }
        public string CustomFormProperty { get; set; }
        public CustomFormDateFilter CustomFormDateFilterType { get; set; }
        public DateTime? CustomFormStartDateFilter;
        public DateTime? CustomFormEndDateFilter;
        public bool IncludeChildFolders { get; set; }
        public string CustomFormTimeFrame
        {
            get { return customFormTimeFrame; }
            set
            {
                if (!IsValidTimeFrame(value))
                {
                    throw new ArgumentException(value + " is not a valid time frame value");
                }
                customFormTimeFrame = value;
            }
        }
        public bool HidePersonalInfo { get; set; }
    }

    /// <summary>
    /// NoFilter, StartAndEndDateTime and TimeFrame take 0, 1 and 2. None and StartAndEnd are extra
    /// names for 0 and 1, so parsing either spelling gives the same value. An unset
    /// DateTimeFilterBy is NoFilter.
    /// </summary>
    public enum AccessRequestDateTimeFilters
    {
        NoFilter,
        StartAndEndDateTime,
        TimeFrame,
        // The client's names for these values; new values follow the ones above.
        None = NoFilter,
        StartAndEnd = StartAndEndDateTime
    }

    /// <summary>
    /// Person, AccessLevel and BadgeType are 0, 1 and 2, and People, AccessLevels and Badges alias
    /// them. An unset FilterBy is Person.
    /// </summary>
    public enum AccessRequestFilters
    {
        Person,
        AccessLevel,
        BadgeType,
        // The client's names for these values; new values follow the ones above.
        People = Person,
        AccessLevels = AccessLevel,
        Badges = BadgeType
    }
}
