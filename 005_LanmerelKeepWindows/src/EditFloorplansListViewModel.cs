/*
 * Lists the floorplans of one folder as EditFloorplanItemViewModel rows from the client's
 * floorplan call, and reloads when a refresh message names this folder and FloorplanInfo. Create
 * sets Folder on the proxy, and Initialize runs the first load and closes the panel on failure.
 * AddFloorplan asks through the messenger for an editor document with a null floorplan.
 */
namespace Lanmerel.Keep.Windows
{
	using System.Linq;
	using System.Threading.Tasks;
	using System;
	using DevExpress.Mvvm;
	using DevExpress.Mvvm.POCO;
	using DevExpress.Xpf.Core;
	using Lanmerel.Keep.WebApi.Model;
	using Keep.Windows.Properties;

	public class EditFloorplansListViewModel : ListViewModel<EditFloorplanItemViewModel>
	{
		public EditFloorplansListViewModel()
		{
			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				if (x.FolderKey == Folder.Key && x.ForType == typeof(FloorplanInfo))
				{
					await LoadData();
				}
			});
		}

		public static Task<EditFloorplansListViewModel> Create(FolderInfo folder)
		{
			var viewModel = ViewModelSource.Create<EditFloorplansListViewModel>(() => 
														new () 
														{ 
															Caption = Resources.Edit_Floorplans, 
															CaptionImage = DXImageHelper.GetImageSource("/Images/Maps/ColorizerMap_16x16.png")
														});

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
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EditFloorplansListViewModel), nameof(Initialize)),
					Resources.Error, 
					System.Windows.MessageBoxButton.OK, 
					System.Windows.MessageBoxImage.Error);
				Close();
			}
		}

		public async Task LoadData()
		{
			try
			{
				// The items are replaced only after this call returns, so a failed fetch keeps the
				// current rows. Before initialization the exception is rethrown for Initialize to
				// report.
				var floorplans = await GlobalContext.Client.GetFloorplansAsync(Folder);

				ItemsCollection.Clear();
				ItemsCollection.AddRange(floorplans.Select(x => EditFloorplanItemViewModel.Create(x)));
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}

				GlobalContext.HandleException(ex, nameof(EditFloorplansListViewModel), nameof(LoadData));
			}
		}

		public void AddFloorplan()
		{
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = null,
				ViewModelFactory = async () =>
				{
					// The factory runs only when the receiver of the request invokes it, so Folder
					// is read at that time rather than when the request is sent.
					return await EditFloorplanViewModel.Create(Folder, null);
				}
			});
		}
	}
}
