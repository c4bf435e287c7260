/*
 * Settings for a badge-type report with an optional custom-form date filter. CustomFormTimeFrame
 * is the only member that checks its input; it throws ArgumentException when the inherited
 * IsValidTimeFrame rejects the value.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class BadgeTypeMetadata : ReportMetadataBase
    {
        private string customFormTimeFrame;

        /// <summary>
        /// Starts as DayOfWeek.Sunday, the zero value, when a caller does not set it.
        /// </summary>
        public DayOfWeek StartOfWeekDay { get; set; }
        public string CustomForm { get; set; }
        public string CustomFormProperty { get; set; }
        public CustomFormDateFilter CustomFormDateFilterType { get; set; }
        public DateTime? CustomFormStartDateFilter;
        public DateTime? CustomFormEndDateFilter;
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
        public bool HidePersonalInfo { get; set; }
    }
}
