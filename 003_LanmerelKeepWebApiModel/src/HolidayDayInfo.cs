/*
 * Holiday day record: a start date, a ForDays count, special-day and master flags, and a holiday
 * exception type.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class HolidayDayInfo : BaseInfo
    {
        public DateTime DayOfHoliday {get;set;}
        public Int32 ForDays { get; set; }
        public Boolean IsSpecialDay { get; set; }
        public HolidayExceptionTypes HolidayExceptionType { get; set; }
        public Boolean IsMaster { get; set; }
    }
}
