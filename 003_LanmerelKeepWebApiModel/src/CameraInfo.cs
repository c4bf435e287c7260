using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class CameraInfo : BaseInfo
    {
        public string PluginId { get; set; }
        public string CameraId { get; set; }
        public int PreEventDeafult { get; set; }
        public int PostEventDefault { get; set; }
        public bool IsPTZ { get; set; }
    }
}
