using System.Collections.Generic;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// A video server's camera list as its web API answers "cameras" in JSON: the servers, each with its cameras.
    /// </summary>
    public class RootObject
    {
        public List<VideoServer> servers { get; set; } = new List<VideoServer>();

        public class VideoServer
        {
            public string name { get; set; }

            public List<VideoCamera> cameras { get; set; } = new List<VideoCamera>();
        }

        public class VideoCamera
        {
            public string name { get; set; }
        }
    }
}
