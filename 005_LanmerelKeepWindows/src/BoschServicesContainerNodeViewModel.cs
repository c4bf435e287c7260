/*
 * Shows the Bosch services of one folder as a tree node whose children load lazily from the
 * server. The constructor adds a DummyNodeViewModel child, which ExpandingAsync clears before it
 * searches the folder and rebuilds Nodes. A RefreshRequired message for this folder and type marks
 * the node expanded and reloads it. If loading fails, an error box is shown, the node collapses
 * and the dummy child is added back so the node can be expanded again.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class BoschServicesContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Computed on every read, so it is true only while the folder's license panel count is
        /// above zero.
        /// </summary>
        public bool IsEnabled => GlobalContext.GetLicensePanelCount(Folder) > 0;

        public BoschServicesContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Bosch_Services;
            Nodes.Add(new DummyNodeViewModel());

            // Both the folder key and the exact type must match, so refreshes for other folders or
            // object types leave this node untouched.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BoschServiceInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static BoschServicesContainerNodeViewModel Create(FolderInfo folder)
            => ViewModelSource.Create(() => new BoschServicesContainerNodeViewModel(folder));

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // The current children go through FolderExplorerViewModel.UnregisterNodes before
                // Nodes is replaced below.
                FolderExplorerViewModel.UnregisterNodes(Nodes);

                var downstreams = await GlobalContext.Client.SearchAsync(Folder, "type:BoschService");
                // OfType drops any search result that is not a BoschServiceInfo, and the rest
                // become item nodes sorted by CommonName.
                Nodes = new(downstreams.OfType<BoschServiceInfo>().OrderBy(x => x.CommonName).Select(x => BoschServicesItemNodeViewModel.Create(Folder, x)));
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
            // The document key joins the list view model's name with the folder key, so each
            // folder gets its own list document key.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = nameof(BoschServicesListViewModel) + Folder.Key, ViewModelFactory = async () => await BoschServicesListViewModel.Create(Folder) });
        }


        public async Task AddBoschService()
        {
            // Passing null as the item, where the item node passes its own service, opens the
            // dialog for a new service.
            await BoschServiceViewModel.ShowDialog(Folder, null);
        }
    }
}
