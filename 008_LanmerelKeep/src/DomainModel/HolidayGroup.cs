namespace Lanmerel.Keep.DomainModel {
    using System;

    /// <summary>
    /// Groups holiday date ranges; HolidayDurations starts as an empty array rather than null.
    /// </summary>
    public class Holiday : KeepObject {
        /// <summary>This property defines the valid duration ranges for this holiday group</summary>
        public HolidayDuration[] HolidayDurations { get; set; } = new HolidayDuration[0];
    }
    
    /// <summary>
    /// One named span of days, with both StartingOn and EndingOn stored as DateTime.
    /// </summary>
    public class HolidayDuration {
        /// <summary>The name of the holiday</summary>
        public string CommonName { get; set; }

        /// <summary>Starting day of the holiday</summary>
        public DateTime StartingOn { get; set; }

        /// <summary>Ending day of the holiday</summary>
        public DateTime EndingOn { get; set; }
    }
}
