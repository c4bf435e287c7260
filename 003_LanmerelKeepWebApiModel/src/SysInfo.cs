using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// What the server tells about itself.
    /// </summary>
    public class SysInfo
    {
        public string Version { get; set; }
        public DateTime ServerTime { get; set; }
        public string ServerId { get; set; }
        public string EventPublisherUrl { get; set; }
    }
}
