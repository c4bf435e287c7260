/*
 * Holds the five text fields of a cron schedule, which ScheduledReportViewModel fills by position
 * from a space-separated string and rewrites as recurrence choices change; values stay raw strings
 * such as "*", "L" or "/7".
 */
namespace Lanmerel.Keep.Windows
{
    public class CronExpressionViewModel : ViewModel
    {
        public string Minutes
        {
            get => GetProperty(() => Minutes);
            set => SetProperty(() => Minutes, value);
        }

        public string Hours
        {
            get => GetProperty(() => Hours);
            set => SetProperty(() => Hours, value);
        }

        public string DayOfMonth
        {
            get => GetProperty(() => DayOfMonth);
            set => SetProperty(() => DayOfMonth, value);
        }

        public string Month
        {
            get => GetProperty(() => Month);
            set => SetProperty(() => Month, value);
        }

        public string DayOfWeek
        {
            get => GetProperty(() => DayOfWeek);
            set => SetProperty(() => DayOfWeek, value);
        }
    }
}
