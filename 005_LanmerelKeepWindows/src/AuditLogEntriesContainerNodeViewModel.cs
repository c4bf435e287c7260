/*
 * Shows a folder's audit log entries as a tree node with no children to load. Double-clicking
 * sends a ShowDocumentRequest through the default messenger, keyed by a fixed prefix plus the
 * folder key, whose factory builds the audit log view model only when invoked.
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
  public class AuditLogEntriesContainerNodeViewModel : ContainerNodeViewModel
  {
    protected AuditLogEntriesContainerNodeViewModel(FolderInfo folder)
      : base(folder) => CommonName = Resources.Audit_Log_Entries;

    /// <summary>
    /// The constructor is protected, so instances come from here through ViewModelSource.
    /// </summary>
    public static AuditLogEntriesContainerNodeViewModel Create(FolderInfo folder) => ViewModelSource.Create(() => new AuditLogEntriesContainerNodeViewModel(folder));

    public override Task ExpandingAsync() => Task.CompletedTask;

    public virtual void DoubleClick() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = $"AuditLogsViewModel{Folder.Key}",
      ViewModelFactory = async () => await AuditLogsViewModel.Create(Folder)
    });
  }
}
