/*
 * Pairs a Camera object with the name of a video player plugin.
 */
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;

namespace Lanmerel.Keep.Windows
{
    public class CameraModel
    {
        public string PluginName { get; set; }
        public Camera Camera { get; set; }
    }
}
