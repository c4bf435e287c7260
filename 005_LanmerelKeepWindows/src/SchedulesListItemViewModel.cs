/*
 * Wraps a ScheduleInfo for the list, showing how many durations the schedule has and its one-off
 * date as short date text.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using System;

namespace Lanmerel.Keep.Windows
{
    public class SchedulesListItemViewModel : InfoViewModel<ScheduleInfo>
    {
        public int ScheduleDurations => Item.ScheduleDurations.Count();
        public string OneOffDate
        {
            get
            {
                if (Item.OneOffDate == null)
                {
                    return string.Empty;
                }
                // The value is marked as local time without any conversion, so the stored date
                // appears unchanged in the current culture's format.
                return DateTime.SpecifyKind(Item.OneOffDate.Value, DateTimeKind.Local).ToShortDateString();
            }
        }

        public SchedulesListItemViewModel(ScheduleInfo schedule) : base(schedule)
        {

        }
    }
}
