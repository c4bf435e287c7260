/*
 * Shows one floorplan as a child node under the floorplans container. Double-clicking sends a
 * ShowDocumentRequest keyed by this node's Id, whose factory creates the floorplan view model for
 * the folder and floorplan the node was built with.
 */
using System;
using System.Windows;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
  [POCOViewModel]
  public class ViewFloorplansItemNodeViewModel : ItemNodeViewModel<FloorplanInfo>
  {
    public ViewFloorplansItemNodeViewModel(FolderInfo folder, FloorplanInfo item)
      : base(folder, item)
    {
    }

    public static ViewFloorplansItemNodeViewModel Create(FolderInfo folder, FloorplanInfo item) => ViewModelSource.Create(() => new ViewFloorplansItemNodeViewModel(folder, item));

    public virtual void DoubleClick() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = Id,
      ViewModelFactory = async () => await ViewFloorplanViewModel.Create(Folder, Item)
    });
  }
}
