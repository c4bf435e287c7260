/*
 * Wraps a CameraInfo record for binding: scalar properties read and write the wrapped item, and
 * IsSelected is held on the view model. The constructor turns the JSON metadata entry whose
 * Application equals PluginId into a client-side Camera. VideoPlayerPlugin finds the video player
 * plugin whose PluginName matches PluginId among the MEF plugins in the common application data
 * folder.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using System;
using System.Linq;
using ClientSideCameraInfo = Lanmerel.Keep.Windows.Contracts.VideoPlayer.Camera;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;

namespace Lanmerel.Keep.Windows
{
    public class CameraItemViewModel : BaseViewModel<CameraInfo>
    {
        public string PluginId
        {
            get => GetItemProperty(() => PluginId);
            set => SetItemProperty(() => PluginId, value);
        }
        public string CameraId
        {
            get => GetItemProperty(() => CameraId);
            set => SetItemProperty(() => CameraId, value);
        }
        public bool IsPTZ
        {
            get => GetItemProperty(() => IsPTZ);
            set => SetItemProperty(() => IsPTZ, value);
        }
        public int PreEventDeafult
        {
            get => GetItemProperty(() => PreEventDeafult);
            set => SetItemProperty(() => PreEventDeafult, value);
        }
        public int PostEventDefault
        {
            get => GetItemProperty(() => PostEventDefault);
            set => SetItemProperty(() => PostEventDefault, value);
        }
        public ClientSideCameraInfo Camera { get; set; }

        public IVideoPlayerPlugin VideoPlayerPlugin
        {
            get
            {
                // The plugin is kept once found, but if none matches, the folder is scanned again
                // on every read. SingleOrDefault throws if two plugins share the same PluginName.
                if (GetProperty(() => VideoPlayerPlugin) == null)
                    SetProperty(() => VideoPlayerPlugin, new MEFPluginLoader<IVideoPlayerPlugin>(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Lanmerel\\Plugins").Plugins.SingleOrDefault(x => x.PluginName == PluginId));
                return GetProperty(() => VideoPlayerPlugin);
            }
        }


        public bool IsSelected
        {
            get => GetProperty(() => IsSelected);
            set => SetProperty(() => IsSelected, value);
        }

        public CameraItemViewModel(CameraInfo item = null) : base(item)
        {
            if (item != null)
            {
                // PluginId is read here from the item the base constructor received. When no
                // metadata entry matches, an empty string is passed to the deserializer instead of
                // null.
                Camera = JsonConvert.DeserializeObject<ClientSideCameraInfo>(item.Metadata.SingleOrDefault(x => x.Application == PluginId)?.Values ?? string.Empty);
            }
        }
    }
}
