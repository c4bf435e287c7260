using Lanmerel.Keep.JobRunner.Jobs;

using System;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Describes a report request; both metadata references exist, so a report may carry either
    /// ReportMetadataType or ReportItem.
    /// </summary>
    public class ReportModel {
        public string Description { get; set; }
        public string ReportType { get; set; }
        public string AssociatedType { get; set; }
        public string DateType { get; set; }
        public string DateFilter { get; set; }

        /// <summary>
        /// False means duplicates will be outputted.
        /// In other words, duplicates WILL NOT BE REMOVED.
        /// </summary>
        /// <value>True or False</value>
        public bool NoDuplicates { get; set; }
        /// <summary>
        /// Column names that the report output should contain.
        /// </summary>
        public string[] Columns { get; set; }
        public ReportFilterModel[] Filters { get; set; }

        /// <summary>
        /// This is a reference to the type of ReportMetadata used to set the correct types of data we're requesting (in the older code)
        /// </summary>
        public Type ReportMetadataType { get; set; }

        /// <summary>
        /// This is a reference to the actual ReportMetadata used to set the correct types of data we're requesting (in the newer code)
        /// </summary>
        public ReportMetadataBase ReportItem { get; set; }
    }
}
