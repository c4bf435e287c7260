/*
 * Holds a date window with an optional start date and a required expiry date.
 */
using System;

namespace Lanmerel.Keep.Windows {
    public class DateRangeMeta {
        public DateTime? ActiveOn { get; set; }
        public DateTime ExpiresOn { get; set; }
    }
}
