/*
 * Wraps a HolidayInfo for the holidays list and exposes how many HolidayDurations entries it has.
 */
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class HolidaysListItemViewModel : InfoViewModel<HolidayInfo>
    {
        public int HolidayDurations
        {
            get
            {
                // Count() runs again on every read, so the value follows the item's current
                // contents.
                return Item.HolidayDurations.Count();
            }
        }

        public HolidaysListItemViewModel(HolidayInfo holiday) : base(holiday)
        {
        }
    }
}
