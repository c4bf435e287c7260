using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class AllAssignedCardsReportItemModel
    {
        public object Person { get; set; }
        public object DisplayCardNumber { get; set; }
        public object EncodedCardNumber { get; set; }
        public object Active { get; set; }
        public object BadgeType { get; set; }
        public string ActiveOn { get; set; }
        public string ExpiresOn { get; set; }
        public object ManagerLevel { get; set; }
        public object Tags { get; set; }
        public object WorkEmail { get; set; }
        public object WorkPhone { get; set; }
    }
}
