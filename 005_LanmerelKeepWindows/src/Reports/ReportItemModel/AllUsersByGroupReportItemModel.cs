using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One row of the report, as its grid shows it.
    /// </summary>
    public class AllUsersByGroupReportItemModel
    {
        public object Username { get; set; }
        public object LastLogin { get; set; }
        public object Person { get; set; }
        public object WorkPhone { get; set; }
        public object WorkEmail { get; set; }
        public object Group { get; set; }
        public object Disabled { get; set; }
        public object LastPasswordChange { get; set; }
        public object TwoFactorAuthentication { get; set; }
        public object InstanceName { get; set; }
        public object Tags { get; set; }
    }
}
