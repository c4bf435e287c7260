using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;

namespace Reports.ReportItemModel
{
    /// <summary>
    /// One instance's row of the VAR licence report: each count as "used \\ licensed".
    /// </summary>
    public class VARLicenseReportItemModel
    {
        public object InstanceName { get; set; }
        public object InstanceType { get; set; }
        public object HostedReader { get; set; }
        public object IsonasReader { get; set; }
        public object SafrReader { get; set; }
        public object HostedCamera { get; set; }
        public object HostedBoschPanel { get; set; }
        public object HostedStation { get; set; }
        public object HostedSharedInstance { get; set; }
        public object HostedOtisDD { get; set; }
        public object HostedKruppDD { get; set; }
        public object HostedKoneDD { get; set; }
        public object HostedMitsubishiDD { get; set; }
        public object CustomForms { get; set; }
        public object BadgePrinting { get; set; }
        public object LDAPIntegration { get; set; }
        public object SchindlerIntegration { get; set; }
        public object VisitorManagement { get; set; }
        public object SSOHI { get; set; }
        public object ORIGO { get; set; }
        public object ALERTV3 { get; set; }
        public object ALERT1KV3 { get; set; }
        public object DataRetention { get; set; }
    }
}
