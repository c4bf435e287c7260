using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class OutputReportItemModel
    {
        public object Output { get; set; }
        public object Address { get; set; }
        public object Downstream { get; set; }
        public object Controller { get; set; }
        public object Tags { get; set; }
    }
}
