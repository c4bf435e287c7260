/*
 * Tree node for one downstream under a port definition, listing its readers, inputs and outputs as
 * children that load on expand. Create adds the controller, the port definition and a
 * DummyNodeViewModel child after construction; ExpandingAsync clears the dummy, fetches the
 * downstream's peripherals and rebuilds Nodes. A RefreshRequired message for the folder and any of
 * the three peripheral types reloads it. A server reply saying the downstream cannot be found ends
 * the load with no message; any other failure shows an error, collapses the node and restores the
 * dummy child.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class DownstreamItemNodeViewModel : ItemNodeViewModel<DorveviaDownstreamInfo>
    {
        /// <summary>
        /// Set only by Create after construction and passed to DownstreamViewModel on double-click,
        /// so it stays null on an instance built any other way.
        /// </summary>
        public ControllerInfo Controller { get; set; }
        public CommunicationPortDefinitionItem CommunicationPortDefinition { get; set; }

        public DownstreamItemNodeViewModel(FolderInfo folder, DorveviaDownstreamInfo item) : base(folder, item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key)
                {
                    // Any of the three peripheral types triggers a reload, because all of them
                    // appear in the same child list.
                    if (x.ForType == typeof(DorveviaReaderInfo) || x.ForType == typeof(DorveviaInputInfo) || x.ForType == typeof(DorveviaOutputInfo))
                    {
                        IsExpanded = true;
                        await ExpandingAsync();
                    }
                }
            });
        }

        public static DownstreamItemNodeViewModel Create(FolderInfo folder, ControllerInfo controller, CommunicationPortDefinitionItem communicationPortDefinition, DorveviaDownstreamInfo downstream)
        {
            // The constructor only receives folder and item, so the controller and the port
            // definition are assigned on the created view model afterwards.
            var vm = ViewModelSource.Create(() => new DownstreamItemNodeViewModel(folder, downstream));
            vm.Controller = controller;
            vm.CommunicationPortDefinition = communicationPortDefinition;
            vm.Nodes.Add(new DummyNodeViewModel());
            return vm;
        }

        public async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                FolderExplorerViewModel.UnregisterNodes(Nodes);

                var peripherals = await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Item);
                // Peripherals that have any object link with Relation "Reader" are left out of the
                // list. The sort keys are booleans with false first, so a reader (output false,
                // input false, reader true) sorts before an input (false, true, false), and an
                // input before an output (true, false, false), with names deciding within each
                // group. Any peripheral that is neither reader nor input is cast to
                // DorveviaOutputInfo.
                Nodes = new(
                    peripherals
                        .Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader"))
                        .OrderBy(x => x is DorveviaOutputInfo)
                        .ThenBy(x => x is DorveviaInputInfo)
                        .ThenBy(x => x is DorveviaReaderInfo)
                        .ThenBy(x => x.CommonName)
                        .Select<PeripheralInfo, NodeViewModel>(x => x is DorveviaReaderInfo r ? ReaderItemNodeViewModel.Create(Folder, r) : x is DorveviaInputInfo i ? InputItemNodeViewModel.Create(Folder, i) : OutputItemNodeViewModel.Create(Folder, (DorveviaOutputInfo)x))
                    );
            }
            catch (FailedOutcomeException foex)
            {
                // This check runs only when the response string parses as JSON, so a plain-text
                // error body goes straight to the error box.
                if (GlobalContext.IsValidJson(foex.ResponseString))
                {
                    // The anonymous template reads only the Message property of the response body
                    // and ignores any other fields.
                    var pk = JsonConvert.DeserializeAnonymousType(foex.ResponseString, new { Message = "" });
                    if (pk.Message == "Unable to find DorveviaDownstream")
                    {
                        // Returning here shows no message and does not collapse the node or
                        // restore the dummy child, so the node stays expanded with whatever
                        // ClearDummyNode left.
                        return;
                    }
                }

                DevExpress.Xpf.Core.DXMessageBox.Show(
                    GlobalContext.HandleException(foex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)),
                    Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);

                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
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
            // Carries the controller and port definition set in Create, so the downstream document
            // gets its full context.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await DownstreamViewModel.Create(Folder, Controller, CommunicationPortDefinition, Item)
            });
        }

        public void AddReader(bool isOSDP)
        {
            // Opens a new reader document for this downstream, keyed by this node's Id, with null
            // for the other three arguments and the default tab.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await ReaderViewModel.Create(Folder, Item, null, null, null, ReaderViewModel.Tab.Default)
            });
        }
    }
}
