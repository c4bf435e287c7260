/*
 * Shows a folder's IP gateways as a tree node whose children load lazily on expand. The
 * constructor adds a DummyNodeViewModel child, which ExpandingAsync clears before it searches the
 * folder for gateways and rebuilds Nodes as sorted item nodes. A RefreshRequired message for this
 * folder and gateway type expands and reloads the node. On failure an error box is shown, the node
 * collapses and the dummy child is restored.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class GatewaysContainerNodeViewModel : ContainerNodeViewModel
    {
        public GatewaysContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Gateways;
            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Only an exact EngageIpGatewayInfo type for this folder's key triggers the
                // reload.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(EngageIpGatewayInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static GatewaysContainerNodeViewModel Create(FolderInfo folder)
            => ViewModelSource.Create(() => new GatewaysContainerNodeViewModel(folder));

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // Old children are unregistered before the new list replaces Nodes.
                FolderExplorerViewModel.UnregisterNodes(Nodes);

                var gateways = await GlobalContext.Client.SearchAsync(Folder, "type:EngageIpGateway");
                // OfType keeps only EngageIpGatewayInfo results, and the rest become item nodes
                // ordered by CommonName.
                Nodes = new(gateways.OfType<EngageIpGatewayInfo>().OrderBy(x => x.CommonName).Select(x => GatewaysItemNodeViewModel.Create(Folder, x)));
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
            // The document key is the list view model name plus the folder key, one list document
            // per folder.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = nameof(GatewaysListViewModel) + Folder.Key, ViewModelFactory = async () => await GatewaysListViewModel.Create(Folder) });
        }

        public void AddGateway()
        {
            // The key is null and the item passed to GatewayViewModel.Create is null, so no
            // existing gateway is tied to the new document.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = null, ViewModelFactory = async () => await GatewayViewModel.Create(Folder, null) });
        }
    }
}
