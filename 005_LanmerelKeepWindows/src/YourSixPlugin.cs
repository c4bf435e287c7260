/*
 * Turns a JSON device export into Camera entries. Each element of the file's devices array becomes
 * a YourSixModel, then a Camera named after the device, with BuildUrl's viewer URL as its
 * metadata.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.Dorvevia.Actions;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    public class YourSixPlugin: VideoPlayerWrapper
    {
        public YourSixPlugin(string name)
        {
            PluginName = name;
        }

        public override string BuildUrl(object obj)
        {
            // Any argument that is not a YourSixModel yields an empty string.
            var x = obj as YourSixModel;
            if (x != null)
                return "https://platform.yoursix.com/vms?deviceIds=" + x.DeviceId;
            return "";
        }

        public override Camera[] LoadRecords(Microsoft.Win32.OpenFileDialog fileDialog)
        {
            using (var reader = new StreamReader(fileDialog.OpenFile()))
            {
                dynamic response = JsonConvert.DeserializeObject<ExpandoObject>(reader.ReadToEnd());
                // Newtonsoft stores JSON arrays inside an ExpandoObject as lists, which this cast
                // depends on.
                var devices = (List<dynamic>) response.devices;
                return devices.Select(x => new YourSixModel()
                {
                    DisplayName = x.deviceName,
                    DeviceId = x.deviceId,
                    SiteId = x.siteId,
                    OrganizationId = x.organizationId
                }).Select(x => new Camera() {CommonName = x.DisplayName, Metadata = BuildUrl(x)}).ToArray();
            }
        }
    }
}
