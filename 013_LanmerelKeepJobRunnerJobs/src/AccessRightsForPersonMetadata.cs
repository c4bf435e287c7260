/*
 * Carries the settings for an access-rights report about one person, named by PersonID, with an
 * optional custom-form date filter. Only CustomFormTimeFrame has logic: its setter runs the
 * inherited IsValidTimeFrame and throws ArgumentException rather than store a value that fails it.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class AccessRightsForPersonMetadata : ReportMetadataBase
    {
        private string customFormTimeFrame;

        public string PersonID { get; set; }
        public bool ActiveAccessLevelsOnly { get; set; }
        public string CustomForm { get; set; }
        public string CustomFormProperty { get; set; }
        public CustomFormDateFilter CustomFormDateFilterType { get; set; }
        public DateTime? CustomFormStartDateFilter;
        public DateTime? CustomFormEndDateFilter;
        /// <summary>
        /// Null is accepted without error and "30d" is stored, but "30" has no unit letter and
        /// throws.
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
