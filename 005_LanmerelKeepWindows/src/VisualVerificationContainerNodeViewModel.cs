/*
 * Shows the visual verification entry as a tree node with no children. Double-clicking searches
 * the current folder for readers, lets the user pick some in a selection dialog, and on OK with at
 * least one keyed pick opens a verification document for them. Any exception is shown in an error
 * message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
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
  public class VisualVerificationContainerNodeViewModel : ContainerNodeViewModel
  {
    protected VisualVerificationContainerNodeViewModel(FolderInfo folder)
      : base(folder) => CommonName = Resources.Visual_Verification;

    public static VisualVerificationContainerNodeViewModel Create(FolderInfo folder) => ViewModelSource.Create(() => new VisualVerificationContainerNodeViewModel(folder));

    public override Task ExpandingAsync() => Task.CompletedTask;

    public async Task DoubleClick()
    {
      try
      {
        // The query matches items whose _t type tag is either of two reader types, and each result
        // is wrapped as an association view model.
        var readersList = new ObservableCollection<AssociationViewModel>(
          (await GlobalContext.Client.SearchAsync(GlobalContext.CurrentFolder
            , "{ $or: [ { _t: 'DorveviaReader' },  { _t: 'EngageReader' } ] }"))
          .Select(x => new AssociationViewModel(x, true)));

        // The assigned list starts with one entry built from null. Entries without a key or item
        // are filtered out below.
        var result = SelectItemsViewModel.ShowDialog(
          readersList,
          new ObservableCollection<AssociationViewModel> { new AssociationViewModel(null, true) },
          Resources.Readers,
          Resources.Assign_Reader,
          typeof(DorveviaReaderInfo));

        // The key joins the selected keys in sorted order, so the same reader set gives the same
        // key whatever order the readers were picked in. For example, picks B then A produce the
        // prefix, the folder key, then "AB".
        if (result.ButtonResult == PromptButtons.Ok)
          if (result.AssignedItems.Any(x => x.Key != null))
            Messenger.Default.Send(new ShowDocumentRequest
            {
              Key = $"VisualVerificationViewModel{Folder.Key}{string.Join(string.Empty, result.AssignedItems.Where(x => x.Key != null).Select(x => x.Key).OrderBy(x => x))}",
              ViewModelFactory = async () => await VisualVerificationViewModel.Create(GlobalContext.CurrentFolder,
                result.AssignedItems.Where(x => x.Item != null).Select(x => x.Item).ToArray())
            });
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, "MainViewModel", "DoubleClick"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
      }
    }
  }
}
