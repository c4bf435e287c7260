/*
 * Request to register a device endpoint for a mobile app, giving the platform, a sandbox flag, the
 * device name and token, and an Amazon Resource Name.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class MobilePlatformAppEndpointRegisterRequest
    {
        /// <summary>
        /// Mobile app key
        /// </summary>
        public string MobileAppKey { get; set; }
        public string Platform { get; set; }
        public bool IsSandboxed { get; set; }
        public string DeviceName { get; set; }
        public string DeviceToken { get; set; }

        public string AmazonResourceName { get; set; }
    }
}
