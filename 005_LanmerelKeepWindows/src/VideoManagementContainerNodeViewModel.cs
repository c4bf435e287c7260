/*
 * Grouping node whose four children are built once in the constructor, all for the same folder.
 * Expanding fetches nothing, so ExpandingAsync finishes at once.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
	public class VideoManagementContainerNodeViewModel : ContainerNodeViewModel
    {
		protected VideoManagementContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
			CommonName = Properties.Resources.Video_Management;
            // The order of these calls sets the order shown: cameras, views, video player, plugin
            // downloads.
            Nodes.Add(CamerasContainerNodeViewModel.Create(folder));
			Nodes.Add(ViewsContainerNodeViewModel.Create(folder));
			Nodes.Add(VideoPlayerContainerNodeViewModel.Create(folder));
            Nodes.Add(DownloadPluginsContainerNodeViewModel.Create(folder));
		}

		public static VideoManagementContainerNodeViewModel Create(FolderInfo folder)
		{
			return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new VideoManagementContainerNodeViewModel(folder));
		}

		public override Task ExpandingAsync()
		{
			return Task.CompletedTask;
		}
	}
}
