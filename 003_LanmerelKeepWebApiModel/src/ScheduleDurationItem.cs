/*
 * One schedule time window: a day mask, a start time, a duration, an optional holiday name and
 * holiday exceptions. Equals compares just these five values and ignores any Item base data, and a
 * null or non-ScheduleDurationItem argument gives false.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ScheduleDurationItem : Item
    {
        public Int32 DayMask { get; set; }
        public TimeSpan StartingAt { get; set; }
        public TimeSpan Duration { get; set; }
        [GeneratorOptional]
        public String Holiday { get; set; }
        public HolidayExceptionTypes HolidayExceptions { get; set; }

        public override bool Equals(object obj)
        {
            ScheduleDurationItem o = obj as ScheduleDurationItem;
            if (o == null)
            {
                return false;
            }
            return this.DayMask == o.DayMask && this.Duration == o.Duration && this.Holiday == o.Holiday && this.HolidayExceptions == o.HolidayExceptions && this.StartingAt == o.StartingAt;
        }

        public override int GetHashCode()
        {
            // Hashes the same five fields that Equals compares, so equal windows hash alike in
            // sets and dictionaries.
            return (DayMask, Duration, Holiday, HolidayExceptions, StartingAt).GetHashCode();
        }
    }
}
