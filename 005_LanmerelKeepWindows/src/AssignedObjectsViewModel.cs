using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows {
  public class AssignedObjectsViewModel : ListViewModel<AssignedObjectsItemViewModel> {
    public BaseInfo KeepObject {get; set;}

    public override string Key => "AssignedObjectsViewModel" + KeepObject.Key;
    public override string Caption => GetProperty(() => Caption);
    public virtual ObservableCollection<AssignedObjectsItemViewModel> AssignedObjects {get; set;} = new();

    protected AssignedObjectsViewModel() {
      // This code is here to update the view when certain information changes.
      Messenger.Default.Register<RefreshRequired>(this, x => {
        if (x.ItemKey != null) {

          // When the name changes from the current diaglog, update the corresponding list item
          if (x.CommonName != null) {
            // Several list items can share one key, so every match is renamed, not just the first.
            foreach (var item in AssignedObjects.Where(y => y.Item.Key == x.ItemKey)) {
              item.CommonName = x.CommonName;
            }
          }

          // When the tags change from the current dialog, update the corresponding list item
          if (x.Tags != null) {
            foreach (var item in AssignedObjects.Where(y => y.Item.Key == x.ItemKey)) {
              // Only string tags are kept; the grid needs an explicit notification because the
              // tags live on the wrapped item.
              item.Item.Tags = x.Tags.OfType<string>().ToArray();
              item.RaisePropertyChanged(y => y.Tags);
            }
          }
        }
      });
    }

    public static Task<AssignedObjectsViewModel> Create(BaseInfo keepObject) {
      AssignedObjectsViewModel viewModel = ViewModelSource.Create(() => new AssignedObjectsViewModel());
      // Caption is set once from the name at creation and does not follow later renames.
      viewModel.Caption = Properties.Resources.Assigned_Objects + " " + Properties.Resources.For + " " + keepObject.CommonName;
      viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Navigation/DocumentMap_16x16.png");
      viewModel.KeepObject = keepObject;
      return Task.FromResult(viewModel);
    }

    protected override async Task Initialize() {
      try {
        await LoadData();
      }
      catch (Exception exception) {
        DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(AssignedObjectsViewModel), nameof(Initialize)), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        Close();
      }
    }

    public async Task LoadData() {
      // SQ3A-2717: Assigned objects/readers may be email recipients, so ignore any assigned objects that are read-only
      // otherwise this list may be huge.
      try {
        // Connected objects are fetched before the list is cleared, so a failed fetch leaves the
        // old rows in place.
        IEnumerable<BaseInfo> connectedObjects = await GlobalContext.Client.GetConnectedObjectsAsync(KeepObject);
        AssignedObjects.Clear();

        // Schedules also pick up triggers and access levels that reference them but are not
        // returned as connected objects.
        if (KeepObject is ScheduleInfo) {
          // There may be access level entries with this schedule that have been soft-deleted because the objects
          // with the access level were in this schedule and have been moved.  There can also be doors with a trigger
          // that has this schedule.  Both of these cases should add to the list.
          var folder = await GlobalContext.Client.GetFolderAsync(KeepObject.InFolderHref);
          // The filter matches triggers linked to this schedule or access levels with an entry
          // using it; Key must parse as an ObjectId or this throws.
          var filter = new BsonDocument {
            // If the trigger is in the same folder as this schedule, it will probably be on a door assigned with
            // the schedule and not show up in the assigned objects.
            {"$or", new BsonArray {
              new BsonDocument {{
                "$and", new BsonArray {
                  new BsonDocument {{"_t", "HgTrigger"}},
                  new BsonDocument {{"ObjectLinks.LinkedObjectId", ObjectId.Parse(KeepObject.Key)}}
                }
              }},
              new BsonDocument {{
                "$and", new BsonArray {
                  new BsonDocument {{"_t", "AccessLevel"}},
                  new BsonDocument {{"AccessLevelEntries.ScheduleId", ObjectId.Parse(KeepObject.Key)}}
                }
              }}
            }}
          };
          // Search results are added without the read-only filter, and an object found both here
          // and as connected appears twice.
          AssignedObjects.AddRange((await GlobalContext.Client.SearchAsync(folder, filter.ToJson())).Select(AssignedObjectsItemViewModel.Create));
        }

        // Read-only objects are dropped because they can be numerous and would swamp the list.
        AssignedObjects.AddRange(connectedObjects.Where(x => !GlobalContext.IsReadOnly(x)).Select(AssignedObjectsItemViewModel.Create));
      }
      catch (Exception exception) {
        // Before initialization the error is rethrown so Initialize can report it and close the
        // panel; afterwards it is only logged.
        if (!IsInitialized) {
          throw exception;
        }
        GlobalContext.HandleException(exception, nameof(AssignedObjectsViewModel), nameof(LoadData));
      }
    }
  }
}
