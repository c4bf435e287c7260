/*
 * Shows a folder's floorplans as an expandable tree node. A placeholder child keeps it expandable
 * until ExpandingAsync fetches the floorplans from the client and replaces the children with one
 * item node per floorplan, sorted by name. A RefreshRequired message for this folder and the
 * floorplan type opens the node and reloads it, and double-clicking opens the floorplan list
 * document.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
  [POCOViewModel]
  public class ViewFloorplansContainerNodeViewModel : ContainerNodeViewModel
  {
    protected ViewFloorplansContainerNodeViewModel(FolderInfo folder)
      : base(folder)
    {
      CommonName = Resources.View_Floorplans;
      // The dummy child lets the tree show an expander before any floorplans are loaded.
      Nodes.Add(new DummyNodeViewModel());
      Messenger.Default.Register<RefreshRequired>(this, async x =>
      {
        if (x.FolderKey != Folder.Key || x.ForType != typeof(FloorplanInfo)) return;
        IsExpanded = true;
        await ExpandingAsync();
      });
    }

    public static ViewFloorplansContainerNodeViewModel Create(FolderInfo folder) => ViewModelSource.Create(() => new ViewFloorplansContainerNodeViewModel(folder));

    public override async Task ExpandingAsync()
    {
      try
      {
        ClearDummyNode();
        var items = await GlobalContext.Client.GetFloorplansAsync(Folder);
        // Assigning a new collection replaces any earlier children, so repeated refreshes do not
        // duplicate nodes.
        Nodes =
          new ObservableCollection<NodeViewModel>(items.OrderBy(x => x.CommonName)
            .Select(x => ViewFloorplansItemNodeViewModel.Create(Folder, x)));
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, "FolderExplorerViewModel", "ExpandingAsync"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        // On failure the node collapses and gets a dummy child again, so the user can expand it
        // once more to retry.
        IsExpanded = false;
        Nodes.Add(new DummyNodeViewModel());
      }
    }

    public virtual void DoubleClick() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = $"ViewFloorplansListViewModel{Folder.Key}",
      ViewModelFactory = async () => await ViewFloorplansListViewModel.Create(Folder)
    });
  }
}
