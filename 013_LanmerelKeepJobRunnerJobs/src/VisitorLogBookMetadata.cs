/*
 * Settings for a visitor log-book report: a date filter kind with optional start and end dates, or
 * a TimeFrame string that is checked on set and throws ArgumentException if invalid.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class VisitorLogBookMetadata : ReportMetadataBase
    {
        private string timeFrame;

        public VisitorLogBookDateTimeFilters DateTimeFilterBy { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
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
    }

    public enum VisitorLogBookDateTimeFilters
    {
        /// <summary>
        /// An unset DateTimeFilterBy is NoFilter, the 0 value.
        /// </summary>
        NoFilter,
        DateRange,
        TimeFrame
    }
}
