/*
 * Loads the service containers of one folder through the shared client and shows them as list
 * rows. Create builds a proxied instance and sets Folder afterwards. Initialize then runs the
 * first LoadData and, on failure, shows an error box and closes the panel. Later reloads come from
 * RefreshRequired messages for the same folder and the ServiceContainerInfo type.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class ServiceContainersListViewModel : ListViewModel<ServiceContainersListItemViewModel>
    {
        public ServiceContainersListViewModel()
        {
            // Registered without a token, so print requests sent under Tokens.Print do not trigger
            // a reload here.
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(ServiceContainerInfo))
                {
                    await LoadData();
                }
            });
        }

        public static Task<ServiceContainersListViewModel> Create(FolderInfo folder)
        {

            var vm = ViewModelSource.Create(() => new ServiceContainersListViewModel
            {
                Caption = Properties.Resources.Service_Containers,
                CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Support/Version_16x16.png")
            });

            vm.Folder = folder;

            return Task.FromResult(vm);
        }
        protected async override Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "ServiceContainersListViewModel", "Initialize"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.GetServiceContainersAsync(Folder);

                // The fetch completes before the clear, so a failed request leaves the current
                // rows in place.
                ItemsCollection.Clear();

                ItemsCollection.AddRange(items.Select(x => new ServiceContainersListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown so that Initialize reports it and
                // closes the panel. Later failures only go to HandleException.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, "ServiceContainersListViewModel", "LoadData");
            }
        }

        public async Task AddServiceContainer()
        {
            await ServiceContainerViewModel.ShowDialog(Folder);
        }
    }
}
