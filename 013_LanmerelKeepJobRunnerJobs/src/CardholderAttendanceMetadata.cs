/*
 * Carries the settings for a cardholder-attendance report. FilterBy and its keys say who to
 * include, and DateFilterBy with an optional ReportDate says which day. It also holds an optional
 * custom-form date filter and flags for local time and hiding personal info. The custom-form
 * time-frame setter is the only logic; it throws ArgumentException on a value the inherited
 * IsValidTimeFrame rejects.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class CardholderAttendanceMetadata : ReportMetadataBase
    {
        private string customFormTimeFrame;

        public CardholderAttendanceFilters FilterBy { get; set; }
        public string[] FilterByKeys { get; set; }
        public DateTime? ReportDate { get; set; }
        public CardholderAttendanceDateFilters DateFilterBy { get; set; }
        public string CustomForm { get; set; }
        public string CustomFormProperty { get; set; }
        public CustomFormDateFilter CustomFormDateFilterType { get; set; }
        public DateTime? CustomFormStartDateFilter;
        public DateTime? CustomFormEndDateFilter;
        /// <summary>
        /// Null or a value like "2w" is stored, while a string with no number-and-unit pair throws
        /// and leaves the old value.
        /// </summary>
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
        public bool IncludeChildFolders { get; set; }
        public bool UseLocalTime { get; set; }
        public bool HidePersonalInfo { get; set; }
    }

    public enum CardholderAttendanceDateFilters
    {
        ReportDate,
        Today,
        Yesterday,
        // The client's names for these values; new values follow the ones above.
        TodayOnly = Today,
        /// <summary>
        /// TodayOnly is another name for 1, while TimeFrameBased gets its own value 3, after
        /// Yesterday (2).
        /// </summary>
        TimeFrameBased = 3
    }

    public enum CardholderAttendanceFilters
    {
        Person,
        AccessLevel,
        BadgeType,
        // The client's names for these values; new values follow the ones above.
        IndividualPeople = Person,
        AccessLevels = AccessLevel,
        BadgeTypes = BadgeType,
        /// <summary>
        /// CardholderAndFolder and CardholderOnly take new values 3 and 4 and are not aliases of
        /// the first three.
        /// </summary>
        CardholderAndFolder = 3,
        CardholderOnly = 4
    }
}
