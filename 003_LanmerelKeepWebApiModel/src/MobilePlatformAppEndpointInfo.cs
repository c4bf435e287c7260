/*
 * Registered device endpoint: a device name and token plus an Amazon Resource Name.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class MobilePlatformAppEndpointInfo : BaseInfo
    {
        public String DeviceName { get; set; }
        public String DeviceToken { get; set; }
        public String AmazonResourceName { get; set; }
    }
}
