using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents download plugins container tree node view model.
    /// </summary>
    public class DownloadPluginsContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Gets whether this node is enabled.
        /// </summary>
        public bool IsEnabled { get => GlobalContext.GetLicenseCameraCount(this.Folder) > 0; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="folder">Folder.</param>
        public DownloadPluginsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            this.CommonName = Properties.Resources.Download_Video_Plugins;
            // The dummy child shows an expander before the plugin list is fetched.
            this.Nodes.Add(new DummyNodeViewModel());
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="folder">Parent folder.</param>
        /// <returns>New instance.</returns>
        public static DownloadPluginsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new DownloadPluginsContainerNodeViewModel(folder));
        }

        /// <summary>
        /// Expands this node.
        /// </summary>
        /// <returns>Task.</returns>
        public override async Task ExpandingAsync()
        {
            try
            {
                this.ClearDummyNode();
                // The plugin list is fetched from a fixed public URL and not from the folder's
                // server, so it is the same for every folder.
                var items = await "https://download.vendorhosting.example/video/AvailablePlugins.json".GetJsonAsync<List<VideoPluginDownloadModel>>();
                // Plugins are shown in the order the file lists them, unsorted.
                this.Nodes = new System.Collections.ObjectModel.ObservableCollection<NodeViewModel>(items.Select(x => DownloadPluginsItemNodeViewModel.Create(this.Folder, x)));
            }
            catch
            {
                // On any failure the tree shows one placeholder item with only a localized error
                // text as its name. The node stays expanded, unlike the other containers, which
                // show a message box instead.
                this.Nodes.Clear();
                this.Nodes.Add(DownloadPluginsItemNodeViewModel.Create(this.Folder, new VideoPluginDownloadModel() { Name = Properties.Resources.Unable_to_get_the_list_of_available_plugins }));
            }
        }
    }
}
