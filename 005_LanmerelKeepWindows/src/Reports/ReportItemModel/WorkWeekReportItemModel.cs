using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class WorkWeekReportItemModel
    {
        public object CommonName { get; set; }
        public object WorkEmail { get; set; }
        public object WorkPhone { get; set; }
        public object ClockIn { get; set; }
        public object ClockOut { get; set; }
        public object ClockInAdjusted { get; set; }
        public object ClockOutAdjusted { get; set; }
        public string Date { get; set; }
        public string UnpaidLunch { get; set; }
        public object Total { get; set; }
        public object TimeZone { get; set; }
    }
}
