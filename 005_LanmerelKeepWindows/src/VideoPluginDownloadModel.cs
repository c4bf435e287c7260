/*
 * Describes a downloadable video plugin by its name, version and file extension.
 */
namespace Lanmerel.Keep.Windows {
    public class VideoPluginDownloadModel {

        // Properties
        public string Name { get; set; }
        public string Version { get; set; }
        public string Extension { get; set; }
    }
}
