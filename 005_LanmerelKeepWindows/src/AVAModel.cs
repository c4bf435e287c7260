/*
 * Holds the display name, server address, device, site and group that AVAPlugin.BuildUrl joins
 * into a URL.
 */
using System;

namespace Lanmerel.Keep.Windows
{
    public class AVAModel
    {
        public string DisplayName { get; set; }
        public string ServerAddress { get; set; }

        public String DeviceID { get; set; }

        public String Site { get; set; }

        public String Group { get; set; }
    }
}
