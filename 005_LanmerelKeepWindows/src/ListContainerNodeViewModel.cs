/*
 * Shows a folder's people list as a tree node with no children to load. It offers three actions
 * that each send a ShowDocumentRequest through the default messenger: double-click opens the
 * people list, and two separate commands open a new person form or the expiring cards view.
 */
using System;
using System.Collections.Generic;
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
  public class ListContainerNodeViewModel : ContainerNodeViewModel
  {
    protected ListContainerNodeViewModel(FolderInfo folder)
      : base(folder) => CommonName = Resources.List;

    public static ListContainerNodeViewModel Create(FolderInfo folder) => ViewModelSource.Create(() => new ListContainerNodeViewModel(folder));

    public override Task ExpandingAsync() => Task.CompletedTask;

    /// <summary>
    /// This request is keyed by the node's Id, while the other two actions use a prefix plus the
    /// folder key.
    /// </summary>
    public void AddPerson() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = Id,
      ViewModelFactory = async () => await PersonViewModel.Create(Folder)
    });

    public void ViewExpiringCards() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = $"ViewExpiringCardsViewModel{Folder.Key}",
      ViewModelFactory = async () => await ViewExpiringCardsViewModel.Create(Folder)
    });

    public virtual void DoubleClick() => Messenger.Default.Send(new ShowDocumentRequest
    {
      Key = $"PeopleListViewModel{Folder.Key}",
      ViewModelFactory = async () => await PeopleListViewModel.Create(Folder)
    });
  }
}
