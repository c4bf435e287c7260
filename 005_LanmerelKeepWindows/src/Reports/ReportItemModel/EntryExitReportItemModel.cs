using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class EntryExitReportItemModel
    {
        public object CommonName { get; set; }
        public object WorkEmail { get; set; }
        public object WorkPhone { get; set; }
        public object Friday { get; set; }
        public object Monday { get; set; }
        public object Saturday { get; set; }
        public object Sunday { get; set; }
        public object Thursday { get; set; }
        public object Tuesday { get; set; }
        public object Wednesday { get; set; }
        public object TimeZone { get; set; }
    }
}
