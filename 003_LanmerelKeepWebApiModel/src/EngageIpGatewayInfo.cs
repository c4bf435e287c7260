/*
 * Extends the device model with a host name, a last ping time and a status object whose two flags
 * are nullable.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class EngageIpGatewayInfo : EngageDeviceInfo
    {
        public string? HostName { get; set; }
        [GeneratorIgnore]
        public EngageIpGatewayStatusItem? Status { get; set; }
        public DateTime? LastPing { get; set; }
    }

    public class EngageIpGatewayStatusItem
    {
        public bool? IsOnline { get; set; }
        public bool? IsUpdatingFirmware { get; set; }
    }
}
