/*
 * Lists the downstream devices of one folder, fetched through a search for downstream objects, as
 * item view models. It reloads on refresh messages for the same folder about downstreams,
 * controllers or readers, and also on the name-change action. Initialize runs the first load and
 * closes the panel if it fails.
 */
namespace Lanmerel.Keep.Windows
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows.Media.Imaging;
	using DevExpress.Mvvm;
	using DevExpress.Mvvm.POCO;
	using DevExpress.Xpf.Core;
	using Lanmerel.Keep.WebApi.Model;
	using Keep.Windows.Properties;

	public class DownstreamsListViewModel : ListViewModel<DownstreamsListItemViewModel>
	{
		public DownstreamsListViewModel()
		{
			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				// The Action test stands outside the folder check. A message with Action
				// IsonasNameChange reloads this list for any folder, while one with ForType
				// ControllerInfo reloads it only when its FolderKey equals Folder.Key.
				if ((x.FolderKey == Folder.Key && (x.ForType == typeof(DownstreamInfo) ||
				                                  x.ForType == typeof(ControllerInfo) ||
				                                  x.ForType == typeof(IsonasReaderInfo))) ||
				    x.Action == "IsonasNameChange")
				{
					await LoadData();
				}
			});
		}

		public static Task<DownstreamsListViewModel> Create(FolderInfo folder)
		{
			var viewModel = ViewModelSource.Create<DownstreamsListViewModel>(() => new() { Caption = Resources.Downstreams, CaptionImage = new BitmapImage(new Uri($"pack://application:,,,{Images.IconResourceUri16}downstream.png")) });
			
			viewModel.Folder = folder;

			return Task.FromResult(viewModel);
		}

		protected override async Task Initialize()
		{
			try
			{
				await LoadData();
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(DownstreamsListViewModel), nameof(Initialize)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				Close();
			}
		}

		public async Task LoadData()
		{
			try
			{
				// OfType keeps only the DownstreamInfo results and drops any other objects the
				// search returns.
				var downstreams = (await GlobalContext.Client.SearchAsync(Folder, "type:Downstream", 0, 1000))
									 .OfType<DownstreamInfo>();

				ItemsCollection.Clear();
				ItemsCollection.AddRange(downstreams.Select(x => new DownstreamsListItemViewModel(x)));
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}

				GlobalContext.HandleException(ex, nameof(DownstreamsListViewModel), nameof(LoadData));
			}
		}

	}
}
