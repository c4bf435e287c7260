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
        /// <summary>
        /// Release notes per client (Name, e.g. "Windows", and the page's Url). The server fills
        /// none, so this stays null.
        /// </summary>
        public ReleaseNoteInfo[] ReleaseNotes { get; set; }
    }

    public class ReleaseNoteInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
