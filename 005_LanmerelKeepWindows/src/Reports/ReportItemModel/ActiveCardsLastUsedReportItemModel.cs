using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class ActiveCardsLastUsedReportItemModel
    {
        public object Person { get; set; }
        public object DisplayCardNumber { get; set; }
        public object EncodedCardNumber { get; set; }
        public object LastUsedDays { get; set; }
        public object LastUsed { get; set; }
        public object LastEvent { get; set; }
        public object Reader { get; set; }
        public object Tags { get; set; }
        public object WorkEmail { get; set; }
        public object WorkPhone { get; set; }
    }
}
