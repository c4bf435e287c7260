using System;

namespace Lanmerel.Keep.DomainModel
{
    public class EngageScheduleDuration
    {
        /// <summary>
        /// Selects days by bit flags.
        /// </summary>
        public int DayMask { get; set; }

        /// <summary>Time of day when held open begins.</summary>
        public TimeSpan StartingAt { get; set; }

        /// <summary>If omitted or 0, unlock time until relocked.</summary>
        public int EndingAtMinutes { get; set; }
    }
}
