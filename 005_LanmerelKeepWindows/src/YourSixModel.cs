/*
 * Data holder for one device entry read by YourSixPlugin: DeviceId feeds the viewer URL and
 * DisplayName becomes the camera name.
 */
using System.Dynamic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.Dorvevia.Actions;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    public class YourSixModel
    {
        public string DisplayName { get; set; }

        public string ID { get; set; }

        public string OrganizationId { get; set; }

        public string SiteId { get; set; }

        public string DeviceId { get; set; }
    }
}
