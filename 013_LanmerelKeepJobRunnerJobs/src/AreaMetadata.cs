/*
 * Holds the settings for an area report: an optional custom form, the property on it, and a date
 * filter given by a type, explicit bounds or a time-frame string. Only the time-frame setter has
 * logic, through the inherited IsValidTimeFrame.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class AreaMetadata : ReportMetadataBase
    {
        private string customFormTimeFrame;

        public string CustomForm { get; set; }
        public string CustomFormProperty { get; set; }
        public CustomFormDateFilter CustomFormDateFilterType { get; set; }
        /// <summary>
        /// Both bounds are nullable public fields that start null.
        /// </summary>
        public DateTime? CustomFormStartDateFilter;
        public DateTime? CustomFormEndDateFilter;
        /// <summary>
        /// A failed check throws before the backing field is written.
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
        public bool HidePersonalInfo { get; set; }
    }
}
