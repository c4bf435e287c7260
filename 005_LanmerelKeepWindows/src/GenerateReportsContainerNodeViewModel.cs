/*
 * Shows the report generation entry as a tree node that loads no children, and double-clicking
 * requests a report document through the default messenger.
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
  public class GenerateReportsContainerNodeViewModel : ContainerNodeViewModel
  {
    protected GenerateReportsContainerNodeViewModel(FolderInfo folder)
      : base(folder) => CommonName = Resources.Generate_Reports;

    public static GenerateReportsContainerNodeViewModel Create(FolderInfo folder) => ViewModelSource.Create(() => new GenerateReportsContainerNodeViewModel(folder));

    public override Task ExpandingAsync() => Task.CompletedTask;

    /// <summary>
    /// The key uses GlobalContext.CurrentFolder, read when the click happens, rather than this
    /// node's Folder. The factory reads CurrentFolder again when it runs.
    /// </summary>
    public virtual void DoubleClick() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = $"GenerateReportsViewModel{GlobalContext.CurrentFolder.Key}",
      ViewModelFactory = async () => await GenerateReportsViewModel.Create(GlobalContext.CurrentFolder)
    });
  }
}
