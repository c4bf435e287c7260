/*
 * Wraps one holiday entry of a reader: a date range, an AutoUnlockActions value, and its position
 * in the owner's list.
 */
using System;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class EngageHolidayItemViewModel : BaseViewModel<EngageReaderHolidayItem>
    {
        public int Index { get; set; }

        public DateTime StartingDate
        {
            get { return GetItemProperty(() => StartingDate); }
            set { SetItemProperty(() => StartingDate, value); }
        }

        public DateTime EndingDate
        {
            get { return GetItemProperty(() => EndingDate); }
            set { SetItemProperty(() => EndingDate, value); }
        }

        public AutoUnlockActions Action
        {
            get { return GetItemProperty(() => Action); }
            set { SetItemProperty(() => Action, value); }
        }

        public EngageHolidayItemViewModel(int index, EngageReaderHolidayItem item = null) : base(item)
        {
            Index = index;
            if (item == null)
            {
                // With no item, both dates default to today's local date relabelled as UTC.
                // SpecifyKind changes only the Kind and not the clock value, so the range starts
                // and ends at today's midnight.
                StartingDate = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
                EndingDate = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
            }
        }
    }
}
