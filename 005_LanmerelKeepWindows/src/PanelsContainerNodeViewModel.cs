/*
 * Holds the folder's panel nodes and loads them on demand. A placeholder child stands in until
 * ExpandingAsync searches the folder for panels, and a RefreshRequired message for this folder and
 * the panel type opens the node and repeats the search. Double-click opens the folder's panel list
 * document, and AddPanel opens an editor for a new panel of the given type. IsEnabled ties the
 * node to the folder's licensed panel count.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class PanelsContainerNodeViewModel : ContainerNodeViewModel
    {
        // METHODS ////////////////////////////////////////////////

        public bool IsEnabled
        {
            get
            {
                // Evaluated on every read. A licensed count of zero or less gives false.
                return GlobalContext.GetLicensePanelCount(Folder) > 0;
            }
        }
        public PanelsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Panels;
            Nodes.Add(new DummyNodeViewModel());
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BoschPanelInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }
        public static PanelsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new PanelsContainerNodeViewModel(folder));
        }
        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // Runs before Nodes is replaced, while the old panel nodes are still reachable
                // through it.
                FolderExplorerViewModel.UnregisterNodes(Nodes);

                var items = await GlobalContext.Client.SearchAsync(Folder, "type:BoschPanel", 0, 1000, false, false, null, null);
                // OfType keeps only panel infos, so any other object type the search returns is
                // dropped before the results are sorted by name.
                Nodes = new ObservableCollection<NodeViewModel>(items.OfType<BoschPanelInfo>().OrderBy(x => x.CommonName).Select(x => PanelsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception exception)
            {
                DXMessageBox.Show(GlobalContext.HandleException(exception, "FolderExplorerViewModel", "ExpandingAsync"), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }
        public virtual void DoubleClick()
        {
            // The key joins a fixed prefix with the folder key, so each folder gets its own list
            // document key.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = "PanelsListViewModel" + Folder.Key,
                ViewModelFactory = async () =>
                {
                    return await PanelsListViewModel.Create(Folder);
                }
            });
        }
        public void AddPanel(Type panelType)
        {
            // Keyed by this container's Id rather than a panel key, because only a panel type is
            // passed here and no panel exists yet.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await IntrusionPanelViewModel.Create(Folder, panelType);
                }
            });
        }
    }
}
