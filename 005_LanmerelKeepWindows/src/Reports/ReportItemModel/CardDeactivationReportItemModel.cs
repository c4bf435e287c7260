using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class CardDeactivationReportItemModel
    {
        public object Person { get; set; }
        public object WorkEmail { get; set; }
        public object WorkPhone { get; set; }
        public object DisplayCardNumber { get; set; }
        public object EncodedCardNumber { get; set; }
        public BindableDateTime ActiveOn { get; set; }
        public BindableDateTime DeactivatedOn { get; set; }
        public object User { get; set; }
        public object Note { get; set; }
        public object BadgeType { get; set; }
        public object AccessLevels { get; set; }
        public object Tags { get; set; }
    }
}
