/*
 * Schedule record: an index, read-only and always flags, an optional one-off date and its time
 * windows, which are empty by default.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ScheduleInfo : BaseInfo
    {
        public Int32 Index { get; set; }
        public Boolean IsReadOnly { get; set; }
        public Boolean IsAlways { get; set; }
        public DateTime? OneOffDate { get; set; }
        public ScheduleDurationItem[] ScheduleDurations { get; set; } = new ScheduleDurationItem[] { };
    }
}
