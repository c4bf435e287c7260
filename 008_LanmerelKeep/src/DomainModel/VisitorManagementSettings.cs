/*
 * Keeps visitor management settings: scanner names, a default ID scan region, the local country,
 * an email address for visits and the start of a visitor card number range. Only ScannerNames
 * carries the AllowUpdate attribute.
 */
using Lanmerel.Keep.DomainModel.OAuth;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace Lanmerel.Keep.DomainModel
{
    public class VisitorManagementSettings : KeepObject
    {
        [AllowUpdate]
        public string[] ScannerNames { get; set; }

        public string DefaultIDScanRegion { get; set; }

        public string LocalCountry { get; set; }
        public string VisitByEmailAddress { get; set; }
        public string VisitorCardNumberRangeStart { get; set; }
    }
}
