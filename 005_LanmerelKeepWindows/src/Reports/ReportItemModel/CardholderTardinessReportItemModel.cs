using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class CardholderTardinessReportItemModel
    {
        public object Person { get; set; }
        public object WorkEmail { get; set; }
        public object MobilePhone { get; set; }
        public object ArrivalTime { get; set; }
        public object ArrivalTimeAdjusted { get; set; }
        public object ArrivalReader { get; set; }
        public object Tags { get; set; }
        public object TimeZone { get; set; }
    }
}
