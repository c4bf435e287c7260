/*
 * Bundles three web API arrays, holding schedule durations, auto-unlock schedules and reader
 * holidays, into one configuration template.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class ConfigurationTemplateModel
    {
        public EngageScheduleDurationItem[] ScheduleDurations { get; set; }
        public AutoUnlockScheduleItem[] AutoUnlockSchedules { get; set; }
        public EngageReaderHolidayItem[] ReaderHolidays { get; set; }
    }
}
