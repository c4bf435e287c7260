using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class AccessRequestReportItemModel
    {
        public BindableDateTime Time { get; set; }
        public object Badge { get; set; }
        public object AccessLevels { get; set; }
        public object Card { get; set; }
        public object Reader { get; set; }
        public object Person { get; set; }
        public object Tags { get; set; }
        public object TimeZone { get; set; }
        public object Event { get; set; }
        public object Email { get; set; }
        public object WorkPhone { get; set; }
        public object CustomData { get; set; }
    }
}
