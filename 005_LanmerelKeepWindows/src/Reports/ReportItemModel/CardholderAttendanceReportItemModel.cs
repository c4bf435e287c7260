using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class CardholderAttendanceReportItemModel
    {
        public object Person { get; set; }
        public object Email { get; set; }
        public object Mobile { get; set; }
        public BindableDateTime ArrivalTime { get; set; }
        public BindableDateTime ArrivalTimeLocal { get; set; }
        public object TimeZone { get; set; }
        public object BadgeType { get; set; }
        public object CardUsed { get; set; }
        public object Reader { get; set; }
        public object Tags { get; set; }
        public object CustomData { get; set; }
    }
}
