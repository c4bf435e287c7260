/*
 * Scheduled job record: a cron expression with a readable description, enabled and private flags,
 * next and last run times, an optional not-before and not-after window, and a time zone name.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class CronJobInfo : BaseInfo
    {

        public string CronSchedule { get; set; }

        public string CronScheduleDescription { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsPrivate { get; set; }

        public DateTime? NextRunOn { get; set; }

        public DateTime? LastRunOn { get; set; }

        public DateTime? NotBefore { get; set; }

        public DateTime? NotAfter { get; set; }

        public string TimeZone { get; set; }
    }
}
