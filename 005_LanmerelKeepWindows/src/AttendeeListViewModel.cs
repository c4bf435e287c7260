/*
 * Lists the attendees of a folder, each paired with its person record. Create sets the caption and
 * folder, then Initialize runs the first LoadData and closes the panel behind an error box if it
 * fails. After that, a RefreshRequired message naming this folder and the AttendeeInfo type
 * reloads the list, and reload failures are only logged.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows {
  public class AttendeeListViewModel : ListViewModel<AttendeeListItemViewModel> {
    public AttendeeListViewModel() {
      Messenger.Default.Register<RefreshRequired>(this, async x => {
        if (x.FolderKey == Folder.Key && x.ForType == typeof(AttendeeInfo)) {
          await LoadData();
        }
      });
    }

    public static Task<AttendeeListViewModel> Create(FolderInfo folder) {
      AttendeeListViewModel viewModel = ViewModelSource.Create(() => new AttendeeListViewModel {
        Caption = Lanmerel.Keep.Windows.Properties.Resources.Visitors,
        CaptionImage = DXImageHelper.GetImageSource("/Images/Business Objects/BOCustomer_16x16.png")
      });
      viewModel.Folder = folder;
      return Task.FromResult(viewModel);
    }

    protected override async Task Initialize() {
      try {
        await LoadData();
      }
      catch (Exception exception) {
        DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(AttendeeListViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        Close();
      }
    }

    public async Task LoadData() {
      try {
        IEnumerable<AttendeeInfo> attendees = await GlobalContext.Client.GetAttendeesAsync(Folder);
        // Cleared only after the attendee fetch succeeds, but a failed person lookup below leaves
        // the list empty.
        ItemsCollection.Clear();
        // Distinct sends each person key once even when several attendees share it.
        IEnumerable<BaseInfo> people = await GlobalContext.Client.GetByIdsAsync(attendees.Select(x => x.PersonKey).Distinct().ToArray());
        // The item constructor gets a null Person when no PersonInfo matches the key, and
        // SingleOrDefault throws if two match.
        IEnumerable<PersonInfo> people2 = people.OfType<PersonInfo>();

        // Populate item view-models
        ItemsCollection.AddRange(attendees.Select(x => new AttendeeListItemViewModel(x, people2.SingleOrDefault(y => y.Key == x.PersonKey))));
      }
      catch (Exception exception) {
        // Errors before initialization go to Initialize; later reload failures are logged here.
        if (!IsInitialized) {
          throw;
        }
        GlobalContext.HandleException(exception, nameof(AttendeeListViewModel), nameof(LoadData));
      }
    }
  }
}
