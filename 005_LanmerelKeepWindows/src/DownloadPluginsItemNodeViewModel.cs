/*
 * Tree leaf for one downloadable video plugin, shown as its name plus an optional version. A
 * double-click asks where to save the file, then downloads it with WebClient while a progress
 * dialog runs. Closing that dialog cancels the download, and a cancelled download deletes the
 * partial file. The node is enabled only when the folder's licence allows at least one camera.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Net;

namespace Lanmerel.Keep.Windows
{
	public class DownloadPluginsItemNodeViewModel : ItemNodeViewModel<BaseInfo>
	{
		private VideoPluginDownloadModel VideoPluginDownloadModel;

		public bool IsEnabled { get { return GlobalContext.GetLicenseCameraCount(Folder) > 0; } }

		public System.Windows.Media.ImageSource Icon { get
			{
				// A model named with the "unable to get the list" resource string stands for a
				// failed plugin lookup, so it shows an info icon instead of a download icon.
				if (VideoPluginDownloadModel?.Name == Properties.Resources.Unable_to_get_the_list_of_available_plugins)
				{
					return DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Support/Info_16x16.png");
				}
				return DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Actions/Download_16x16.png");
			}
		}

		/// <summary>
		/// Name "Player" with Version "2.1" gives "Player v2.1"; a null Version gives just
		/// "Player".
		/// </summary>
		protected DownloadPluginsItemNodeViewModel(FolderInfo folder, VideoPluginDownloadModel videoPluginDownloadModel) : base(folder, new BaseInfo { CommonName = videoPluginDownloadModel.Name + (videoPluginDownloadModel.Version == null ? "" : " v" + videoPluginDownloadModel.Version) })
		{

		}
		public static DownloadPluginsItemNodeViewModel Create(FolderInfo folder, VideoPluginDownloadModel videoPluginDownloadModel)
		{
			var viewModel = DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new DownloadPluginsItemNodeViewModel(folder, videoPluginDownloadModel));
			// The constructor does not store the model, so it is set here after ViewModelSource
			// has built the instance.
			viewModel.VideoPluginDownloadModel = videoPluginDownloadModel;
			return viewModel;
		}

		public virtual void DoubleClick()
		{
			try
			{
				// A missing Extension falls back to msi; Extension "zip" gives the filter
				// ".ZIP|*.zip".
				var saveFileDialog = new Microsoft.Win32.SaveFileDialog
				{
					FileName = VideoPluginDownloadModel.Name,
					DefaultExt = "." + (VideoPluginDownloadModel.Extension ?? "msi"),
					Filter = "." + (VideoPluginDownloadModel.Extension?.ToUpper() ?? "MSI") + "|*." + (VideoPluginDownloadModel.Extension ?? "msi"),
					InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
				};
				var result = saveFileDialog.ShowDialog();
				if (result == true)
				{
					var downloadProgress = DownloadProgressViewModel.ShowDialog();
					var webClient = new WebClient();
					downloadProgress.DownloadProgressView.Closed += (sender, e) => { webClient.CancelAsync(); };
					webClient.DownloadProgressChanged += (sender, e) => { downloadProgress.DownloadPercent = e.ProgressPercentage; };
					webClient.DownloadFileCompleted += (sender, e) =>
					{
						if (!e.Cancelled && e.Error != null)
						{
							DevExpress.Xpf.Core.DXMessageBox.Show(e.Error.Message);
						}

						// Only a cancelled download removes the saved file; a failed one reports
						// the error and leaves the file in place.
						if (e.Cancelled && System.IO.File.Exists(saveFileDialog.FileName))
						{
							System.IO.File.Delete(saveFileDialog.FileName);
						}

						downloadProgress.DownloadProgressView.Close();
					};
					webClient.DownloadFileAsync(new Uri("https://download.vendorhosting.example/video/" + VideoPluginDownloadModel.Name + "." + (VideoPluginDownloadModel.Extension ?? "msi")), saveFileDialog.FileName);
				}
			}
			catch
			{
				// This catch only covers errors raised while preparing or starting the download;
				// later failures arrive through DownloadFileCompleted.
				System.Windows.MessageBox.Show(Properties.Resources.Download_failed_Please_try_again);
			}
		}
	}
}
