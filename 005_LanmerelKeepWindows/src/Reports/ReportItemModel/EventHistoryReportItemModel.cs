using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class EventHistoryReportItemModel
    {
        public object Priority { get; set; }
        public object Acknowledgement { get; set; }
        public object Controller { get; set; }
        public object MessageShort { get; set; }
        public object Person { get; set; }
        public object WorkPhone { get; set; }
        public object WorkEmail { get; set; }
        public BindableDateTime OccurredOn { get; set; }
        public object Card { get; set; }
        public object Reader { get; set; }
        public object Tags { get; set; }
    }
}
