/*
 * Tree node for one controller whose children are its communication port definitions, loaded on
 * expand. Create adds a DummyNodeViewModel child after construction, and ExpandingAsync clears it
 * before fetching the definitions for the controller item. A RefreshRequired message aimed at this
 * controller can expand and reload the node. On failure an error box is shown, the node collapses
 * and the dummy child returns.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class ControllersItemNodeViewModel : ItemNodeViewModel<DorveviaControllerInfo>
    {
        private IEnumerable<CommunicationPortDefinitionItem> CommunicationPortDefinitions { get; set; }

        public ControllersItemNodeViewModel(FolderInfo folder, DorveviaControllerInfo item) : base(folder, item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // FolderKey is compared with the controller's own Item.Key, not the folder key, so
                // port-definition refreshes are aimed at a single controller.
                if (x.FolderKey == Item.Key && x.ForType == typeof(CommunicationPortDefinitionItem))
                {
                    if (CommunicationPortDefinitions == null || !CommunicationPortDefinitions.Any())
                    {
                        IsExpanded = true;
                        await ExpandingAsync();
                    }
                }
            });
        }

        public static ControllersItemNodeViewModel Create(FolderInfo folder, DorveviaControllerInfo controller)
        {
            var vm = ViewModelSource.Create(() => new ControllersItemNodeViewModel(folder, controller));
            // The dummy child is added here in Create rather than in the constructor, so only
            // instances built through Create start with it.
            vm.Nodes.Add(new DummyNodeViewModel());
            return vm;
        }

        public async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                var cpds = await GlobalContext.Client.GetCommunicationPortDefinitionsAsync(Item);
                // Every returned definition becomes a PortContainerNodeViewModel, with no type
                // filter, sorted by CommonName; each child gets the folder and this controller.
                Nodes = new(cpds.OrderBy(x => x.CommonName).Select(x => PortContainerNodeViewModel.Create(Folder, Item, x)));
            }
            catch (System.Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(
                    GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)),
                    Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);

                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public virtual void DoubleClick()
        {
            // Keyed by this node's Id, so the controller document opened here belongs to this
            // node.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = Id, ViewModelFactory = async () => await ControllerViewModel.Create(Folder, Item) });
        }
    }
}
