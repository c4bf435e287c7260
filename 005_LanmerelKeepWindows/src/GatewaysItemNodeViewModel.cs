/*
 * Tree node for one IP gateway whose children are its connected readers, loaded on expand. Create
 * adds a DummyNodeViewModel child, which ExpandingAsync clears before fetching the connected
 * objects and rebuilding Nodes. On failure it shows an error, collapses and gets the dummy child
 * back.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class GatewaysItemNodeViewModel : ItemNodeViewModel<EngageIpGatewayInfo>
    {
        public GatewaysItemNodeViewModel(FolderInfo folder, EngageIpGatewayInfo item) : base(folder, item)
        {
        }

        public static GatewaysItemNodeViewModel Create(FolderInfo folder, EngageIpGatewayInfo item)
        {
            var vm = ViewModelSource.Create(() => new GatewaysItemNodeViewModel(folder, item));
            vm.Nodes.Add(new DummyNodeViewModel());
            return vm;
        }

        public async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // Asks the server only for objects connected to this gateway under the
                // "EngageReader" name.
                var peripherals = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "EngageReader");
                // OfType keeps only EngageReaderInfo objects, and each becomes a leaf reader node
                // sorted by CommonName.
                Nodes = new(peripherals.OfType<EngageReaderInfo>().OrderBy(x => x.CommonName).Select(x => EngageReaderItemNodeViewModel.Create(Folder, x)));
            }
            catch (System.Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(
                    GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)),
                    Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);

                // Collapsing and restoring the dummy child lets a later expand try the load again.
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public virtual void DoubleClick()
        {
            // Opens the gateway document for this item, keyed by this node's Id.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = Id, ViewModelFactory = async () => await GatewayViewModel.Create(Folder, Item) });
        }
    }
}
