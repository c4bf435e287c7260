/*
 * Loads the person document's related data through GlobalContext.Client: assigned and available
 * access levels, scheduled access levels, intrusion users, panels, area assignments, instance
 * settings and per-reader access, plus a visitor restriction read from the item's own metadata.
 * Most loaders first check Item.Key or Folder, and sometimes a read permission, and then replace
 * or refill a bound collection with newly built row view models. Every async loader handles errors
 * the same way. Before IsInitialized is set, the exception is rethrown to the awaiting caller.
 * After that it goes to GlobalContext.HandleException, except that LoadInstanceSettings first
 * ignores a not-found response. The two assigned access-level loaders also remove matching entries
 * from ChangeTrackers as they add rows.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo
    {
        #region methods
        public async Task LoadAssignedAccessLevels()
        {
            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission("AccessLevel"))
                {
                    // Fetches the person's access levels, sorted by CommonName, and wraps each one
                    // as a row built with the flag true. The whole result is built in temp before
                    // anything is cleared, so a failed fetch leaves the existing rows untouched.
                    ObservableCollection<AssociationViewModel> temp = new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetAccessLevelsForPersonAsync(Item)).OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));

                    // Calls Update() on each row whose Key equals the LinkedObjectKey of a
                    // ScheduledAccessLevel link on the item. For example, if levels A and B load
                    // and only B has such a link, only B's row is updated. ToList materializes the
                    // filter so that ForEach can run.
                    temp.Where(x => Item.ObjectLinks.Any(y => y.Relation == "ScheduledAccessLevel" && x.Key == y.LinkedObjectKey)).ToList().ForEach(x => x.Update());

                    // The existing collection instance is cleared and refilled rather than
                    // replaced, so bindings to AssignedAccessLevels keep pointing at the same
                    // object.
                    AssignedAccessLevels.Clear();

                    foreach (var item in temp)
                    {
                        AssignedAccessLevels.Add(item);

                        // A tracker is matched when its KeepObject equals the loaded row. Create
                        // and Update trackers for that row are dropped, while any other change
                        // type is kept.
                        ChangeTracker tracker = this.ChangeTrackers.FirstOrDefault(x => x.KeepObject == item);
                        if (tracker != null)
                        {
                            if (tracker.ChangeType == ChangeType.Create || tracker.ChangeType == ChangeType.Update)
                            {
                                this.ChangeTrackers.Remove(tracker);
                            }
                        }
                    }

                    RaisePropertyChanged(nameof(Caption));
                    RaisePropertyChanged(nameof(AssignedAccessLevels));
                }
            }
            catch (Exception ex)
            {
                // After initialization the error is reported and the task completes normally, so
                // code awaiting this load carries on.
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadAssignedAccessLevels");
                }
            }
        }

        public async Task LoadAssignedScheduledAccessLevels()
        {
            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission("AccessLevel"))
                {
                    // This is a lazy query over the item's links. It is enumerated again by Any,
                    // by the key list and twice per loaded level in the metadata lookups below.
                    var scheduledAccessObjectLinks = Item.ObjectLinks.Where(x => x.Relation == "ScheduledAccessLevel");

                    // The list is cleared before the emptiness check, so a person with no
                    // scheduled links ends up with an empty list. In that case no property-changed
                    // events are raised here.
                    AssignedScheduledAccessLevels.Clear();
                    if (scheduledAccessObjectLinks.Any())
                    {
                        // Resolves all linked keys in a single GetByIdsAsync call, then casts each
                        // result to AccessLevelInfo.
                        var scheduledAccessLevels = (await GlobalContext.Client.GetByIdsAsync(scheduledAccessObjectLinks?.Select(z => z.LinkedObjectKey)?.ToArray())).Select(z => z as AccessLevelInfo);

                        // Copies each level into a ScheduledAccessLevelInfo. ActiveOn and
                        // ExpiresOn come from the first link whose LinkedObjectKey equals the
                        // level's Key: its MetaDataBson is decoded as DateRangeMeta, once for each
                        // field. These rows are built with the flag false, unlike the direct
                        // assignments.
                        var temp = new ObservableCollection<AssociationViewModel>(scheduledAccessLevels.OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(new ScheduledAccessLevelInfo()
                        {
                            CommonName = x.CommonName,
                            Key = x.Key,
                            Href = x.Href,
                            ActiveOn = scheduledAccessObjectLinks.FirstOrDefault(z => z.LinkedObjectKey == x.Key).MetaDataBson.FromBson<DateRangeMeta>().ActiveOn,
                            ExpiresOn = scheduledAccessObjectLinks.FirstOrDefault(z => z.LinkedObjectKey == x.Key).MetaDataBson.FromBson<DateRangeMeta>().ExpiresOn
                        }, false)));

                        foreach (var item in temp)
                        {
                            AssignedScheduledAccessLevels.Add(item);

                            // Here a matching tracker is removed whatever its change type, unlike
                            // LoadAssignedAccessLevels, which keeps trackers other than Create and
                            // Update.
                            ChangeTracker tracker = ChangeTrackers.FirstOrDefault(x => x.KeepObject == item);
                            if (tracker != null)
                            {
                                ChangeTrackers.Remove(tracker);
                            }
                        }
                        RaisePropertyChanged(nameof(Caption));
                        RaisePropertyChanged(nameof(AssignedScheduledAccessLevels));
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadAssignedScheduledAccessLevels");
                }
            }
        }

        public async Task LoadScheduledAccessLevels()
        {
            try
            {
                if (Folder != null && GlobalContext.HasReadPermission("AccessLevel"))
                {
                    // Each of the folder's access levels is offered as the ScheduledAccessLevelInfo a row
                    // needs; its Active On and Expires On are set on the row.
                    var accessLevels = await GlobalContext.Client.SearchAsync(Folder, "type:AccessLevel");
                    // Replaces the ScheduledAccessLevels collection with a new instance. OfType
                    // drops search hits of any other type. The rows are built without the boolean
                    // argument that the assigned rows pass.
                    ScheduledAccessLevels = new ObservableCollection<AssociationViewModel>(accessLevels.OfType<AccessLevelInfo>().OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(new ScheduledAccessLevelInfo()
                    {
                        CommonName = x.CommonName,
                        Key = x.Key,
                        Href = x.Href
                    })));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadScheduledAccessLevels");
                }
            }
        }

        /// <summary>
        /// Loads the connected intrusion users associated with the person.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task LoadAssignedIntrusionUsers()
        {
            try
            {
                if (Item.Key != null)
                {
                    // Asks for objects connected to the person under the intrusion-user type, and
                    // only BoschUserInfo results become rows.
                    var users = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "BoschUser");
                    AssignedIntrusionUsers = new ObservableCollection<UserItemViewModel>(users.OfType<BoschUserInfo>().Select(x => new UserItemViewModel(x, true)));
                    // Recomputed from the new list, so it becomes false when the server returns no
                    // users.
                    HasAssignedIntrusionUsers = AssignedIntrusionUsers.Any();
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadAssignedIntrusionUsers");
                }
            }
        }

        /// <summary>
        /// Loads all intrusion users in the folder.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task LoadIntrusionUsers()
        {
            try
            {
                if (Folder != null)
                {
                    var users = await GlobalContext.Client.SearchAsync(Folder, "type:BoschUser");
                    // Builds the folder's user list the same way as the assigned list, with each
                    // row using the flag true.
                    IntrusionUsers = new ObservableCollection<UserItemViewModel>(users.OfType<BoschUserInfo>().Select(x => new UserItemViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadIntrusionUsers");
                }
            }
        }

        public async Task LoadPanels()
        {
            try
            {
                if (Folder != null)
                {
                    var Panel = await GlobalContext.Client.SearchAsync(Folder, "type:BoschPanel");
                    // Search hits are filtered to BoschPanelInfo and wrapped in the generic
                    // BaseViewModel, not in an association row.
                    Panels = new ObservableCollection<BaseViewModel<BoschPanelInfo>>(Panel.OfType<BoschPanelInfo>().Select(x => new BaseViewModel<BoschPanelInfo>(x)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadPanels");
                }
            }
        }

        public async Task LoadAssignedAreaAssignments()
        {
            try
            {
                if (Item.Key != null)
                {
                    var areaassignments = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "AreaAssignment");
                    // Only AreaAssignmentInfo objects connected to the person are kept.
                    AssignedAreaAssignments = new ObservableCollection<AssociationViewModel>(areaassignments.OfType<AreaAssignmentInfo>().Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadAssignedAreaAssignments");
                }
            }
        }

        public async Task LoadAreaAssignments()
        {
            try
            {
                if (Folder != null)
                {
                    var areaassignments = await GlobalContext.Client.SearchAsync(Folder, "type:AreaAssignment");
                    // Unlike the assigned list, no OfType filter is applied here, so every search
                    // hit becomes a row.
                    AreaAssignments = new ObservableCollection<AssociationViewModel>(areaassignments.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadAreaAssignments");
                }
            }
        }

        public async Task LoadInstanceSettings()
        {
            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission("InstanceSettings"))
                {
                    // A folder that is an unshared InstanceInfo is used directly. Otherwise the
                    // instance is looked up through the folder's InstanceScope connection.
                    // SingleOrDefault gives null when there is none and throws when there are
                    // several, and that exception reaches the catch below.
                    var instance = Folder is InstanceInfo && !(Folder as InstanceInfo).IsSharedInstance()
                        ? Folder as InstanceInfo
                        : (await GlobalContext.Client.GetConnectedObjectsAsync(Folder, "InstanceScope")).OfType<InstanceInfo>().SingleOrDefault();

                    if (instance != null)
                    {
                        var settings = GlobalContext.Client.GetSettingsForInstance(instance);

                        // Only UseCountIsEnabled is taken from the settings. When no instance is
                        // found, the property keeps its previous value.
                        UseCountIsEnabled = (await settings).UseCountIsEnabled;
                    }
                }
            }
            catch(Exception ex)
            {
                // A 404 from the server is treated as having no settings. The method returns
                // without rethrowing or reporting, even before initialization, and
                // UseCountIsEnabled is left unchanged.
                if (ex is FailedOutcomeException && (ex as FailedOutcomeException).HttpStatus == HttpStatusCode.NotFound)
                {
                    return;
                }
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadInstanceSettings");
                }
            }
        }

        public async Task LoadAssignedAccess()
        {
            try
            {
                if (Item.Key != null)
                {
                    // Readers that reference the person through a Person link.
                    IEnumerable<EngageReaderInfo> engageReaders = await GlobalContext.Client.GetReferencingObjectsAsync<EngageReaderInfo>(Item, "Person");

                    //to bring a convenient way to find out what schedules are assigned to readers
                    var readers = engageReaders.OrderBy(x => x.CommonName).Select(x => new
                    {
                        EngageReader = x,
                        Schedules = x.ObjectLinks.Single(y => y.Relation == "Person" && y.LinkedObjectKey == Key).MetaDataBson.FromBson<AccessMetadata>().Schedules
                    });

                    // Produces one row per reader and schedule index, in reader CommonName order.
                    // For example, reader R1 with Schedules [0, 2] and R2 with [1] give three
                    // rows: (R1,0), (R1,2), (R2,1). The projection above is lazy and runs here.
                    // Its Single throws if a reader has zero or several Person links to Key, which
                    // sends control to the catch.
                    AssignedAccesses = new ObservableCollection<EngageAccessItemViewModel>(
                        readers.SelectMany(x => x.Schedules.Select(y => new EngageAccessItemViewModel(true)
                        {
                            ReaderKey = x.EngageReader.Key,
                            ScheduleIndex = y
                        })));

                    // Recomputed from the new rows, so a reader whose Schedules list is empty adds
                    // nothing and does not make this true.
                    HasAssignedAccesses = AssignedAccesses.Any();
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadAssignedAccess");
                }
            }
        }
        /// <summary>
        /// Loads the list of engage readers in the folder.
        /// </summary>
        public async Task LoadEngageReaders()
        {
            try
            {
                // Only the read permission is checked here; no Item.Key or Folder test comes
                // before the client call.
                if (GlobalContext.HasReadPermission("EngageReader"))
                {
                    // Readers come from a dedicated client call for the folder rather than from a
                    // type search.
                    IEnumerable<EngageReaderInfo> engageReaders = await GlobalContext.Client.GetEngageReadersAsync(Folder);

                    EngageReaders = new ObservableCollection<AssociationViewModel>(engageReaders.Select(x => new AssociationViewModel(x, true)));

                    HasEngageReaders = EngageReaders.Any() ? true : false;
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadEngageReaders");
                }
            }
        }


        /// <summary>
        /// Synchronous and without a try block, so a JSON or lookup error reaches the caller
        /// directly.
        /// </summary>
        public void LoadVisitorManagment()
        {
            // True only when some metadata entry has this application name. A null Item or a null
            // Metadata gives false.
            IsRestricted = Item?.Metadata?.Any(x => x.Application == "lanmerel.visitormanagement.restrictedvisitor") ?? false;
            // When there is no restriction, nothing else is reset: Reason and the other fields
            // keep their previous values and no change event is raised.
            if (IsRestricted)
            {
                // SingleOrDefault throws if more than one entry carries this application name.
                var metadata = Item.Metadata.SingleOrDefault(x => x.Application == "lanmerel.visitormanagement.restrictedvisitor");
                if (metadata != null)
                {
                    // " UTC" is stripped from the stored JSON before it is deserialized into
                    // RestrictedVisitor.
                    RestrictedVisitor restriction = JsonConvert.DeserializeObject<RestrictedVisitor>(metadata.Values.Replace(" UTC", ""));
                    Reason = restriction.Reason;
                    Authority = restriction.RestrictionAuthority;
                    Contact = restriction.RestrictionAuthorityContact;
                    RestrictedBy = restriction.RestrictedBy;
                    // RestrictedAsOf is converted with ToLocalTime and stored as text in the
                    // default ToString format.
                    RestrictedOn = restriction.RestrictedAsOf.ToLocalTime().ToString();
                    // Raised only when the entry was found. Restricted, ChangeRestricted and
                    // RestrictedTextColor are raised along with the fields set above.
                    RaisePropertiesChanged(nameof(RestrictedOn), nameof(IsRestricted), nameof(Contact), nameof(Reason),
                    nameof(RestrictedBy), nameof(Authority), nameof(Restricted), nameof(ChangeRestricted), nameof(RestrictedTextColor));
                }
            }
        }

        #endregion
    }
}
