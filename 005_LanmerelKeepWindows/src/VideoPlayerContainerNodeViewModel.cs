/*
 * Node that opens the shared video player window kept in GlobalContext.VideoPlayer. It has no
 * children to load and is enabled only when the folder's licence allows at least one camera.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
	public class VideoPlayerContainerNodeViewModel : ContainerNodeViewModel
    {

        protected VideoPlayerContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
			CommonName = Properties.Resources.Video_Player;
		}

		public bool IsEnabled { get { return GlobalContext.GetLicenseCameraCount(Folder) > 0; } }

		public static VideoPlayerContainerNodeViewModel Create(FolderInfo folder)
		{
			return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new VideoPlayerContainerNodeViewModel(folder));
		}

		public override Task ExpandingAsync()
		{
			return Task.CompletedTask;
		}

		public virtual async void DoubleClick()
		{
            // Only one player is kept, so a double-click while one exists does nothing.
            if (GlobalContext.VideoPlayer == null)
            {
                GlobalContext.VideoPlayer = VideoPlayerViewModel.ShowDialog(Folder, null);
                await GlobalContext.VideoPlayer.SetCamera(null);
                // After SetCamera(null) the window stays open only if AssignedCameras was set;
                // otherwise it is closed again.
                if (GlobalContext.VideoPlayer?.AssignedCameras != null)
				{
                    return;
                }
                
				GlobalContext.VideoPlayer?.VideoPlayerView.Close();
			}
		}
	}
}
