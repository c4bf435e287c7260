/*
 * Shows a folder's views as a tree branch that loads on demand. A placeholder child is added at
 * construction. ExpandingAsync swaps it for item nodes built from the folder's "View" generics,
 * sorted by name. A RefreshRequired message for this folder and view generics expands the branch
 * and reloads it. The node is enabled only when the folder's licence allows at least one camera.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace Lanmerel.Keep.Windows
{
    public class ViewsContainerNodeViewModel : ContainerNodeViewModel
    {
        public bool IsEnabled { get { return GlobalContext.GetLicenseCameraCount(Folder) > 0; } }

        public ViewsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Views;
            // The placeholder shows an expander until the first expand loads real items.
            Nodes.Add(new DummyNodeViewModel());
            DevExpress.Mvvm.Messenger.Default.Register(this, async (RefreshRequired x) =>
            {
                // Refreshes for other folders or for "Company" or "Project" generics are ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "View")
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static ViewsContainerNodeViewModel Create(FolderInfo folder)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new ViewsContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();
                var genericInfos = await GlobalContext.Client.GetGenericsAsync(Folder, "View");
                // Nodes is replaced on each call, so reloading never duplicates items; sorting is
                // by CommonName.
                Nodes = new ObservableCollection<NodeViewModel>(genericInfos.OrderBy(x => x.CommonName).Select(x => ViewsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // On failure the branch collapses and gets a placeholder again, so a later expand
                // retries the fetch.
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public virtual void DoubleClick()
        {
            // The fixed prefix plus folder key gives each folder's view list its own key.
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = "ViewsListViewModel" + Folder.Key, ViewModelFactory = async () => await ViewsListViewModel.Create(Folder) });
        }

        public void AddView()
        {
            // A null item asks for a view document with no existing view, keyed by this node's Id.
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await ViewViewModel.Create(Folder, null) });
        }

    }
}
