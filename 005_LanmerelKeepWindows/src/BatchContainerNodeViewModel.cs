/*
 * Shows a folder's batch entry as a tree node that loads no children. Double-clicking asks the
 * default messenger for a document keyed by a fixed prefix plus the folder key, whose async
 * factory creates the batch people view model for that folder.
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
  public class BatchContainerNodeViewModel : ContainerNodeViewModel
  {
    protected BatchContainerNodeViewModel(FolderInfo folder)
      : base(folder) => CommonName = Resources.Batch;

    public static BatchContainerNodeViewModel Create(FolderInfo folder) => ViewModelSource.Create(() => new BatchContainerNodeViewModel(folder));

    public override Task ExpandingAsync() => Task.CompletedTask;

    public virtual void DoubleClick() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = $"BatchPeopleViewModel{Folder.Key}",
      ViewModelFactory = async () => await BatchPeopleViewModel.Create(Folder)
    });
  }
}
