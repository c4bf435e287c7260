using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class PeopleReportItemModel
    {
        public object FirstName { get; set; }
        public object LastName { get; set; }
        public object Person { get; set; }
        public object HomePhone { get; set; }
        public object HomeStreet { get; set; }
        public object WorkEmail { get; set; }
        public object WorkPhone { get; set; }
        public object WorkStreet { get; set; }
        public object Tags { get; set; }
        public string CustomData { get; set; }
    }
}
