using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class VisitorManagementSettingsInfo : BaseInfo
    {
        public string[] ScannerNames { get; set; }
        public string DefaultIDScanRegion { get; set; }
        public string LocalCountry { get; set; }
        public string VisitByEmailAddress { get; set; }
        public string VisitorCardNumberRangeStart { get; set; }
    }
}
