/*
 * Lists a folder's users as a branch of the tree that loads when expanded, with commands to open
 * the user list or add a user. Construction adds a DummyNodeViewModel and subscribes to
 * RefreshRequired for UserInfo in this folder, which expands the node and reloads it.
 * ExpandingAsync clears the placeholder, fetches the users through GlobalContext.Client and
 * replaces Nodes with UsersItemNodeViewModel children sorted by CommonName. On failure it shows
 * the error, collapses the node and adds a DummyNodeViewModel back.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class UsersContainerNodeViewModel : ContainerNodeViewModel
    {
        public UsersContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Users;
            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(UserInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static UsersContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<UsersContainerNodeViewModel>(() => new UsersContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                var items = await GlobalContext.Client.GetUsersAsync(Folder);
                // All fetched users are listed; unlike the template or web hook branches, no
                // filter is applied before sorting.
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.OrderBy(x => x.CommonName)
                    .Select(x => UsersItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public virtual void DoubleClick()
        {
            // Keyed by UsersListViewModel followed by the folder key, so each folder maps to one
            // users list document key.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(UsersListViewModel)}{Folder.Key}",
                ViewModelFactory = async () => await UsersListViewModel.Create(Folder)
            });
        }

        public async Task AddUser()
        {
            try
            {
                // Null is passed as the second argument to GlobalContext.AddUser.
                await GlobalContext.AddUser(Folder, null);
            }
            catch (Exception ex)
            {
                // Errors from adding a user are reported under this class and AddUser rather than
                // under FolderExplorerViewModel, and the node's children are left as they were.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(UsersContainerNodeViewModel), nameof(AddUser)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
}
