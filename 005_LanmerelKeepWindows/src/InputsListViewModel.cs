/*
 * Lists the Dorvevia inputs in one folder. Initialize performs the first load; if it fails, a
 * message box is shown and the panel closes. Later reloads are triggered by RefreshRequired
 * messages for this folder and type, and their failures are only handled without closing.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
  public class InputsListViewModel : ListViewModel<InputsListItemViewModel>
  {
    public InputsListViewModel()
    {
      // Reloads only for DorveviaInputInfo changes in this folder.
      Messenger.Default.Register<RefreshRequired>(this, async x =>
      {
        if (x.FolderKey == Folder.Key && x.ForType == typeof(DorveviaInputInfo))
        {
          try
          {
            await LoadData();
          }
          catch (Exception ex)
          {
            GlobalContext.HandleException(ex, nameof(InputsListViewModel), nameof(LoadData));
          }
        }
      });
    }

    public static Task<InputsListViewModel> Create(FolderInfo folder)
    {
      // Folder is assigned after construction. The constructor's message handler reads Folder.Key
      // only when a message arrives, so Folder must be set before then.
      var viewModel = ViewModelSource.Create(() => new InputsListViewModel() 
      { 
        Caption = "Inputs", 
        CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/input.png"))
      });
        viewModel.Folder = folder;
      return Task.FromResult(viewModel);
    }

    protected override async Task Initialize()
    {
      try
      {
        await LoadData();
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(InputsListViewModel), "Initialize"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        Close();
      }
    }

    public async Task LoadData()
    {
      try
      {
        // Searches through a separate Client built from the shared client's base address and
        // token.
        var tempClient = new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT);
        ItemsCollection.Clear();
        // Clears the list and refills it from the "Type:DorveviaInput" search. OfType drops
        // results of other types, and inputs that have any "Reader" link are excluded.
        ItemsCollection.AddRange((await SearchStream.Create(tempClient, Folder, "Type:DorveviaInput").ToListAsync()).OfType<DorveviaInputInfo>().Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(y => new InputsListItemViewModel(y)));
      }
      catch (Exception ex)
      {
        // Before initialization the error is rethrown, so Initialize shows it and closes the
        // panel. After initialization it is only handled, and the panel stays open with the list
        // cleared.
        if (!IsInitialized) throw ex;
        GlobalContext.HandleException(ex, nameof(InputsListViewModel), "LoadData");
      }
    }
  }
}
