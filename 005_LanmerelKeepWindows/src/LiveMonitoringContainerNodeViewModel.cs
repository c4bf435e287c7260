/*
 * Shows a folder's live monitoring entry as a tree node that loads no children. Double-clicking
 * sends a ShowDocumentRequest through the default messenger, keyed by a fixed prefix plus the
 * folder key, whose factory creates the live monitoring view model only when invoked.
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
  public class LiveMonitoringContainerNodeViewModel : ContainerNodeViewModel
  {
    protected LiveMonitoringContainerNodeViewModel(FolderInfo folder)
      : base(folder) => CommonName = Resources.Live_Monitoring;

    public static LiveMonitoringContainerNodeViewModel Create(FolderInfo folder) => ViewModelSource.Create(() => new LiveMonitoringContainerNodeViewModel(folder));

    public override Task ExpandingAsync() => Task.CompletedTask;

    public virtual void DoubleClick() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = $"LiveMonitoringViewModel{Folder.Key}",
      ViewModelFactory = async () => await LiveMonitoringViewModel.Create(Folder)
    });
  }
}
