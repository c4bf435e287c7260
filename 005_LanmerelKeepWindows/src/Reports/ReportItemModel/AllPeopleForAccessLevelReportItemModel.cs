using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class AllPeopleForAccessLevelReportItemModel
    {
        public object Person { get; set; }
        public object WorkPhone { get; set; }
        public object WorkEmail { get; set; }
        public object BadgeType { get; set; }
        public object DisplayCardNumber { get; set; }
        public object EncodedCardNumber { get; set; }
        public object ActiveOn { get; set; }
        public object ExpiresOn { get; set; }
        public object Tags { get; set; }
        public object CustomData { get; set; }
    }
}
