/*
 * Shows a "new" entry as a tree node with no children. Double-clicking sends a ShowDocumentRequest
 * whose factory creates a person view model for this folder.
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
  public class NewContainerNodeViewModel : ContainerNodeViewModel
  {
    protected NewContainerNodeViewModel(FolderInfo folder)
      : base(folder) => CommonName = Resources.New;

    public static NewContainerNodeViewModel Create(FolderInfo folder) => ViewModelSource.Create(() => new NewContainerNodeViewModel(folder));

    public override Task ExpandingAsync() => Task.CompletedTask;

    /// <summary>
    /// The key is left null instead of being derived from the folder, so the request carries no
    /// identifying key.
    /// </summary>
    public virtual void DoubleClick() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = null,
      ViewModelFactory = async () => await PersonViewModel.Create(Folder)
    });
  }
}
