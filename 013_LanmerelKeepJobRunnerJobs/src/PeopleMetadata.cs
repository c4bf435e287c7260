/*
 * Settings for a people report: a start-of-week day, an optional custom form with a date filter,
 * and a TimeFrame string. The TimeFrame setter throws ArgumentException on a value the inherited
 * check rejects.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class PeopleMetadata : ReportMetadataBase
    {
        private string timeFrame;

        public DayOfWeek StartOfWeekDay { get; set; }
        public string CustomForm { get; set; }
        public string CustomFormProperty { get; set; }
        public CustomFormDateFilter CustomFormDateFilterType { get; set; }
        public DateTime? CustomFormStartDateFilter;
        public DateTime? CustomFormEndDateFilter;
        /// <summary>
        /// Accepts null or a string such as "12M", a number followed by one of the letters m, h, d,
        /// w, M or y.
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
        public bool IncludeChildFolders { get; set; }
        public bool HidePersonalInfo { get; set; }
    }
}
