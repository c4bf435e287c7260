using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class AccessRightsForPeopleReportItemModel
    {
        public object Person { get; set; }
        public object WorkPhone { get; set; }
        public object WorkEmail { get; set; }
        public object AccessLevel { get; set; }
        public object Reader { get; set; }
        public object Schedule { get; set; }
        public object ElevatorAccessLevel { get; set; }
        public object Tags { get; set; }
        public object CustomData { get; set; }
    }
}
