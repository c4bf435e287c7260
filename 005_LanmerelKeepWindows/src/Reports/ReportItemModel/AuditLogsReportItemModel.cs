using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class AuditLogsReportItemModel
    {
        public BindableDateTime OccurredOn { get; set; }
        public object Action { get; set; }
        public object Types { get; set; }
        public object User { get; set; }
        public object MessageShort { get; set; }
    }
}
