/*
 * Settings for an audit-log report: a date filter kind with start and end dates, or a TimeFrame
 * string. The TimeFrame setter throws ArgumentException on a value the inherited check rejects.
 */
using System;

namespace Lanmerel.Keep.JobRunner.Jobs
{
    public class AuditLogsMetadata : ReportMetadataBase
    {
        private string timeFrame;

        public bool IncludeChildFolders { get; set; }
        public AuditLogsDateFilter DateTimeFilterBy { get; set; }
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

    public enum AuditLogsDateFilter
    {
        NoFilter,
        DateRange,
        TimeFrame,
        // The client's names for these values; new values follow the ones above.
        None = NoFilter,
        /// <summary>
        /// The explicit 3 places CurrentDay after TimeFrame (2) instead of sharing a value with it.
        /// </summary>
        CurrentDay = 3
    }
}
