/*
 * Shows a folder's controllers as a tree node whose children load from the server on expand. A
 * DummyNodeViewModel child added in the constructor is cleared when ExpandingAsync runs.
 * ExpandingAsync then fetches the folder's controllers and rebuilds Nodes as sorted item nodes. A
 * RefreshRequired message for this folder reloads the list. On failure the node shows an error,
 * collapses and gets its dummy child back.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class ControllersContainerNodeViewModel : ContainerNodeViewModel
    {
        public ControllersContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Controllers;
            Nodes.Add(new DummyNodeViewModel());

            // The type check is an exact equality with ControllerInfo, so a message that names a
            // derived controller type does not trigger a reload.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(ControllerInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static ControllersContainerNodeViewModel Create(FolderInfo folder)
            => ViewModelSource.Create(() => new ControllersContainerNodeViewModel(folder));

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // The old children are unregistered before Nodes is replaced, so the old and new
                // child lists are not both registered.
                FolderExplorerViewModel.UnregisterNodes(Nodes);

                var controllers = await GlobalContext.Client.GetControllersAsync(Folder);
                // Only controllers of the DorveviaControllerInfo type become child nodes; any other
                // controller type is dropped here.
                Nodes = new(controllers.OfType<DorveviaControllerInfo>().OrderBy(x => x.CommonName).Select(x => ControllersItemNodeViewModel.Create(Folder, x)));
            }
            catch (System.Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(
                    GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)),
                    Properties.Resources.Error,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);

                // Collapsing and re-adding the dummy child puts the node back in its unexpanded
                // state, so a later expand runs the load again.
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public virtual void DoubleClick()
        {
            // Keyed by the list view model name plus the folder key, so each folder has its own
            // controller-list document.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = nameof(ControllersListViewModel) + Folder.Key, ViewModelFactory = async () => await ControllersListViewModel.Create(Folder) });
        }

        public void AddController(System.Type controllerType)
        {
            // The document key is this container's Id, and controllerType is passed to
            // ControllerViewModel.Create unchanged, so the caller chooses which kind of controller
            // the new document creates.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = Id, ViewModelFactory = async () => await ControllerViewModel.Create(Folder, controllerType) });
        }
    }
}
