/*
 * Nested classes mirror a camera import document. A RootObject holds a list of servers, each
 * server carries product details, an address, a license and its own list of cameras, and each
 * camera carries permissions and pixel dimensions. The nested Camera class is separate from the
 * video player Camera used by CameraModel and AVAPlugin, so refer to it as
 * ImportSalientCameraModel.Camera to avoid mixing them up. The list and object properties start
 * null and are never created here.
 */
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows
{
    public class ImportSalientCameraModel
    {
        public class Product
        {
            public string name { get; set; }
            public string version { get; set; }
        }

        public class Permissions
        {
            public bool live { get; set; }
            public bool recorded { get; set; }
            public bool exportable { get; set; }
            public bool allow_snapshot { get; set; }
            public bool allow_light_control { get; set; }

            public bool quickTrackCamera { get; set; }

        }

        public class Dimensions
        {
            public int width { get; set; }
            public int height { get; set; }
        }

        public class Camera
        {
            public int id { get; set; }
            public string name { get; set; }
            public string state { get; set; }
            public bool audioEnabled { get; set; }
            public bool lightAvailable { get; set; }
            public bool disableStreamProcessing { get; set; }
            public string ipStreamType { get; set; }
            public Permissions permissions { get; set; }
            public Dimensions dimensions { get; set; }
        }

        public class Server
        {
            public string address { get; set; }
            public string name { get; set; }
            public string serialNumber { get; set; }
            public string license { get; set; }
            public bool dptzPlayback { get; set; }
            public Product product { get; set; }
            /// <summary>
            /// The offset is kept as raw text and is not parsed into a TimeSpan.
            /// </summary>
            public string utcOffset { get; set; }
            /// <summary>
            /// Null until assigned, so code that walks servers and cameras must check for a null
            /// list first.
            /// </summary>
            public List<Camera> cameras { get; set; }
        }

        public class RootObject
        {
            public List<Server> servers { get; set; }
        }

    }


}
