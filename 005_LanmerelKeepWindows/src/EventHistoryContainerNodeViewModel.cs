/*
 * Shows a folder's event history as a tree node that loads no children. Double-clicking sends a
 * ShowDocumentRequest through the default messenger, keyed by a fixed prefix plus the folder key,
 * whose factory creates the event history view model when invoked.
 */
using System;
using System.Threading.Tasks;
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
  public class EventHistoryContainerNodeViewModel : ContainerNodeViewModel
  {
    protected EventHistoryContainerNodeViewModel(FolderInfo folder)
      : base(folder) => CommonName = Resources.Event_History;

    /// <summary>
    /// The constructor is protected, so instances are made here through ViewModelSource.
    /// </summary>
    public static EventHistoryContainerNodeViewModel Create(FolderInfo folder) => ViewModelSource.Create(() => new EventHistoryContainerNodeViewModel(folder));

    public override Task ExpandingAsync() => Task.CompletedTask;

    public virtual void DoubleClick() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = $"EventHistoryViewModel{Folder.Key}",
      ViewModelFactory = async () => await EventHistoryViewModel.Create(Folder)
    });
  }
}
