/*
 * Holds a project's purchase order, location, date range, time-of-day and weekend flags, and
 * notes.
 */
using System;

namespace Lanmerel.Keep.Windows {
    public class ProjectModel {
        public string PurchaseOrder { get; set; }
        public string Location { get; set; }
        public DateTime StartDate { get; set; } = DateTime.Today;
        /// <summary>
        /// By default the range runs one calendar month from today, with both dates at midnight.
        /// </summary>
        public DateTime EndDate { get; set; } = DateTime.Today.AddMonths(1);
        public bool Morning { get; set; }
        public bool Afternoon { get; set; }
        public bool Evening { get; set; }
        public bool Weekends { get; set; }
        public string Notes { get; set; }
    }
}
