/*
 * Video player wrapper that turns an AVAModel into a URL string and does not import any camera
 * records.
 */
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Microsoft.Win32;

namespace Lanmerel.Keep.Windows
{
    public class AVAPlugin : VideoPlayerWrapper
    {
        public AVAPlugin(string name)
        {
            PluginName = name;
        }

        public override string BuildUrl(object obj)
        {
            if (obj is AVAModel)
            {
                AVAModel data = (AVAModel)obj;

                // Fields are joined unencoded, and null fields become empty text; for example,
                // ServerAddress "h", DeviceID "7", Site "s" and Group "g" give
                // "Series2h/devices/7?site=s&sg=g".
                return "Series2" + data.ServerAddress + "/devices/" + data.DeviceID + "?site="+data.Site+"&sg="+data.Group;
            }
            // Any other object type, and null, yields an empty string.
            return "";
        }
        public override Camera[] LoadRecords(OpenFileDialog fileDialog)
        {
            return null;
        }
    }
}
