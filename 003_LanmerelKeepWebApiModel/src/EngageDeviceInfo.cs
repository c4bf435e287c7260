/*
 * Holds the fields shared by the gateway and reader models that extend it: device type, two serial
 * numbers, a reference, and time values kept both as strings and as a nullable DateTime.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class EngageDeviceInfo : BaseInfo
    {
        public string? DeviceType { get; set; }
        public string? SerialNumberShort { get; set; }
        public string? SerialNumberLong { get; set; }
        public string? DeviceReference { get; set; }
        public string? Timestamp { get; set; }
        public string? Timezone { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        [GeneratorIgnore]
        public string? Version { get; set; }
    }
}
