using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    /// <summary>
    /// Options for the area report.
    /// </summary>
    public class AreaMetadata : ReportMetadataBase
    {
        private string timeFrame;

        public string CustomForm { get; set; }
        public string CustomFormProperty { get; set; }
        public CustomFormDateFilter CustomFormDateFilterType { get; set; }
        public DateTime? CustomFormStartDateFilter;
        public DateTime? CustomFormEndDateFilter;
        /// <summary>
        /// The backing field is named timeFrame but holds only the custom form time frame. A failed
        /// check throws before it is written.
        /// </summary>
        public string CustomFormTimeFrame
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
