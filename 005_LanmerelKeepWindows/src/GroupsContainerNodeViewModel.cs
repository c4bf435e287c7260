/*
 * Container node for the groups of one folder. It starts with a placeholder child, and
 * ExpandingAsync replaces that with one child per group fetched from GlobalContext.Client, sorted
 * by CommonName. A RefreshRequired message for this folder key and GroupInfo reloads it.
 * DoubleClick requests the folder's groups list document, and AddGroup requests a document for a
 * new group.
 */
using DevExpress.Mvvm;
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
    public class GroupsContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// GroupsContainerNodeViewModel
        /// </summary>
        public GroupsContainerNodeViewModel(FolderInfo folder)
            : base(folder)
        {
            CommonName = Lanmerel.Keep.Windows.Properties.Resources.Groups;
            Nodes.Add(new DummyNodeViewModel()); // force the expander to show; will get replacedd upon expanding

            // register for a refresh message for our folder
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // Both conditions are required. A GroupInfo refresh for another folder, or a
                // refresh of another type here, is ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GroupInfo))
                {
                    // Expanded state is set before awaiting the reload, so the rebuilt children
                    // belong to an open node.
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        /// <summary>
        /// Create method is used by the POCO VM's locator
        /// </summary>
        public static GroupsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new GroupsContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // get items
                var items = await GlobalContext.Client.GetGroupsAsync(Folder);

                // Every fetched group is shown, with no filter. For example, groups Staff, Admins
                // give children Admins, Staff. The whole Nodes collection is replaced.
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.OrderBy(x => x.CommonName)
                        .Select(x => GroupsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                // Any exception shows the handled message, collapses the node and restores the
                // constructor's placeholder child.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "FolderExplorerViewModel", "ExpandingAsync"), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public virtual void DoubleClick()
        {
            // The key combines the list type name with the folder key, for example folder key 7
            // gives GroupsListViewModel7. It differs per folder and repeats for the same folder.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(GroupsListViewModel)}{Folder.Key}",
                ViewModelFactory = async () =>
                {
                    return await GroupsListViewModel.Create(Folder);
                }
            });
        }

        public void AddGroup()
        {
            // Unlike the other requests here, no key is given, so this request carries no identity
            // tied to this node or folder.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null, // make it unique
                ViewModelFactory = async () =>
                {
                    return await GroupViewModel.Create(Folder);
                }
            });
        }
        #endregion
    }
}
