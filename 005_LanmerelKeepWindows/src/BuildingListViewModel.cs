/*
 * Keeps the buildings of one folder for a list panel: Create makes the proxied model and assigns
 * Folder, Initialize loads once, and later RefreshRequired messages for this folder and
 * BuildingInfo reload it. Load failures before initialization reach Initialize, which shows the
 * error and closes the panel. After initialization, failures are passed to the shared handler and
 * the list is left unchanged.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class BuildingListViewModel : ListViewModel<BuildingListItemViewModel>
    {
        public BuildingListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Both the folder key and the type must match, so refreshes for other item types
                // in the same folder are ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BuildingInfo))
                    await LoadData();
            });
        }

        public static Task<BuildingListViewModel> Create(FolderInfo folder)
        {
            var buildingsListVM = ViewModelSource.Create(() =>
                new BuildingListViewModel()
                {
                    Caption = Properties.Resources.Buildings,
                    CaptionImage = new BitmapImage(new Uri(@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/building.png")),
                });

            buildingsListVM.Folder = folder;
            return Task.FromResult(buildingsListVM);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(BuildingListViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var buildings = await GlobalContext.Client.GetBuildingsAsync(Folder);
                ItemsCollection.Clear();
                // Each fetched building becomes a new row view model, and none of the previous
                // rows are reused.
                ItemsCollection.AddRange(buildings.Select(x => new BuildingListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(BuildingListViewModel), nameof(LoadData));
            }
        }

        public void AddBuilding()
        {
            // The document factory is deferred and starts from a new, empty BuildingInfo, so the
            // editor opens on a blank building in this folder.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await BuildingViewModel.Create(Folder, new BuildingInfo())
            });
        }
    }
}
