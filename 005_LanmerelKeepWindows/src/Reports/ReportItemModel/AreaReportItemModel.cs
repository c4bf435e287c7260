using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class AreaReportItemModel
    {
        public object FirstName { get; set; }
        public object LastName { get; set; }
        public object WorkPhone { get; set; }
        public object WorkEmail { get; set; }
        public object Area { get; set; }
        public object Tags { get; set; }
    }
}
