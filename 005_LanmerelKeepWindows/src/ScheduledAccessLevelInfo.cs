using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// AccessLevelInfo decorator to support ScheduledAccessLevel
    /// in the People grid
    /// </summary>
    public class ScheduledAccessLevelInfo : AccessLevelInfo {
        /// <summary>
        /// These hide the base members with "new", so code holding an AccessLevelInfo reference
        /// still sees the base properties, not these.
        /// </summary>
        public new virtual DateTime? ActiveOn { get; set; }
        public new virtual DateTime ExpiresOn { get; set; }
    }
}
