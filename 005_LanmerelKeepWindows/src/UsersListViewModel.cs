/*
 * Lists the users of one folder, loaded with GetUsersAsync and wrapped as row view models.
 * Instances come from Create, which sets Folder after the proxy is built, and Initialize performs
 * the first load. RefreshRequired messages for the same folder and the UserInfo type reload the
 * list, and AddUser hands the creation of a new user to GlobalContext.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class UsersListViewModel : ListViewModel<UsersListItemViewModel>
    {
        public UsersListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(UserInfo))
                {
                    await LoadData();
                }
            });
        }

        public static Task<UsersListViewModel> Create(FolderInfo folder)
        {

            var vm = ViewModelSource.Create(() => new UsersListViewModel
            {
                Caption = Properties.Resources.Users,
                CaptionImage = DXImageHelper.GetImageSource("/Images/People/Customer_16x16.png")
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
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "UsersListViewModel", "Initialize"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.GetUsersAsync(Folder);

                ItemsCollection.Clear();

                ItemsCollection.AddRange(items.Select(x => new UsersListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Rethrowing before initialization lets Initialize show the error and close the
                // panel. Afterwards a failed reload is only passed to HandleException, and a
                // failed fetch leaves the old rows in place.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, "UsersListViewModel", "LoadData");
            }

        }

        public async Task AddUser()
        {
            // Errors from adding a user are shown in a message box here and never rethrown, so the
            // panel stays open.
            try
            {
                await GlobalContext.AddUser(Folder);
            }
            catch(Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "UsersListItemViewModel", "AddUser"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }

}
