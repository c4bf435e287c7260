using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class BadgeTypeReportItemModel
    {
        public object Person { get; set; }
        public object WorkEmail { get; set; }
        public object WorkPhone { get; set; }
        public object BadgeType { get; set; }
        public object AccessLevels { get; set; }
        public object DisplayCardNumber { get; set; }
        public BindableDateTime ActiveOn { get; set; }
        public BindableDateTime ExpiresOn { get; set; }
        public object Tags { get; set; }
        public object CustomData { get; set; }
    }
}
