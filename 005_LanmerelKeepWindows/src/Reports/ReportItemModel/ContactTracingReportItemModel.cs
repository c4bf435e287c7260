using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class ContactTracingReportItemModel
    {
        public object TargetCardholder { get; set; }
        public object PotentialContact { get; set; }
        public object PotentialContactEmail { get; set; }
        public object PotentialContactPhone { get; set; }
        public object BadgeType { get; set; }
        public object Reader { get; set; }
        public BindableDateTime TargetInteraction { get; set; }
        public BindableDateTime ContactInteraction { get; set; }
        public object TimeAfterTarget { get; set; }
    }
}
