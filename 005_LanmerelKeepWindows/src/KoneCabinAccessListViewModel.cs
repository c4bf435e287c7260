/*
 * Lists the Kone cabin access entries of a folder and opens an editor for new ones. Initialize
 * loads once and closes the panel with a message box if that load fails. RefreshRequired messages
 * for this folder and KoneCabinAccessInfo reload the list. AddKoneCabin sends a
 * ShowDocumentRequest whose factory builds the editor.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
  public class KoneCabinAccessListViewModel : ListViewModel<KoneCabinAccessListItemViewModel>
  {
    public KoneCabinAccessListViewModel()
    {
      Messenger.Default.Register<RefreshRequired>(this, async x =>
      {
        if (x.FolderKey == Folder.Key && x.ForType == typeof(KoneCabinAccessInfo))
        {
          try
          {
            await LoadData();
          }
          catch (Exception ex)
          {
            GlobalContext.HandleException(ex, nameof(KoneCabinAccessListViewModel), nameof(LoadData));
          }
        }
      });
    }

    public static Task<KoneCabinAccessListViewModel> Create(FolderInfo folder)
    {
      var viewModel = ViewModelSource.Create(() => new KoneCabinAccessListViewModel() 
      { 
        Caption = Properties.Resources.Kone_Cabin_Access, 
        CaptionImage = DXImageHelper.GetImageSource("/Images/Sort/SortDialog_16x16.png")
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
        DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(KoneCabinAccessListViewModel), "Initialize"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        Close();
      }
    }

    public async Task LoadData()
    {
      try
      {
        var koneCabinAccessInfos = await GlobalContext.Client.GetKoneCabinAccessAsync(Folder);
        ItemsCollection.Clear();
        // KoneCabins is the number of true flags as text, so [true, false, true] gives "2". It is
        // empty when the array is null.
        ItemsCollection.AddRange(koneCabinAccessInfos.Select(x => new KoneCabinAccessListItemViewModel(x) 
        { 
          KoneCabins = x.ElevatorCabinAllowed?.Where(y => y)?.Count().ToString() ?? ""
        }));
      }
      catch (Exception ex)
      {
        // Rethrows during the first load so that Initialize can report the error and close; later
        // failures are only handled.
        if (!IsInitialized) throw ex;
        GlobalContext.HandleException(ex, nameof(KoneCabinAccessListViewModel), "LoadData");
      }
    }


    public void AddKoneCabin()
    {
      Messenger.Default.Send(new ShowDocumentRequest()
      {
        Key = "",
        ViewModelFactory = async () =>
        {
          // A new entry gets an empty document key and 255 cabin flags, all false.
          return await KoneCabinAccessViewModel.Create(Folder, new KoneCabinAccessInfo() { ElevatorCabinAllowed = new bool[255] });
        }
      });
    }
  }
}
