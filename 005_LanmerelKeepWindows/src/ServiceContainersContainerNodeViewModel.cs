/*
 * Lists the service containers of a folder as a branch of the tree that loads when expanded, with
 * commands to open their list or add one. Construction adds a DummyNodeViewModel and subscribes to
 * RefreshRequired for ServiceContainerInfo in this folder. Such a message expands the node and
 * runs ExpandingAsync. Loading clears the placeholder, unregisters the current children, searches
 * the folder and replaces Nodes with sorted item nodes. On error the message is shown, the node
 * collapses and a DummyNodeViewModel is added again.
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
    public class ServiceContainersContainerNodeViewModel : ContainerNodeViewModel
    {
        public ServiceContainersContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Service_Containers;
            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(ServiceContainerInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static ServiceContainersContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<ServiceContainersContainerNodeViewModel>(() => new ServiceContainersContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // The current children are passed to FolderExplorerViewModel.UnregisterNodes
                // before Nodes is replaced. This covers reloads on a node that already has items,
                // such as one caused by RefreshRequired.
                FolderExplorerViewModel.UnregisterNodes(Nodes);

                // OfType keeps only the ServiceContainerInfo results of the search, which are then
                // ordered by CommonName.
                var items = await GlobalContext.Client.SearchAsync(Folder, "type:ServiceContainer");
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.OfType<ServiceContainerInfo>().OrderBy(x => x.CommonName)
                    .Select(x => ServiceContainersItemNodeViewModel.Create(Folder, x)));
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
            // One list document key per folder. For a folder key K the key is
            // ServiceContainersListViewModel followed by K, so a repeated double-click on the same
            // folder sends the same key.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(ServiceContainersListViewModel)}{Folder.Key}",
                ViewModelFactory = async () => await ServiceContainersListViewModel.Create(Folder)
            });
        }

        public async Task AddServiceContainer()
        {
            // Passes null as the item, where ServiceContainersItemNodeViewModel passes its
            // existing container.
            await ServiceContainerViewModel.ShowDialog(Folder, null);
        }
    }
}
