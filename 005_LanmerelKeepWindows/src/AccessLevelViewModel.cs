/*
 * Edits one access level in a document view model: its name, escort type, validity window, global
 * flag, door-reader entries with schedules, elevator-reader entries with elevator access levels,
 * and the people assigned to it. Initialize loads the item, assigned people, readers, schedules
 * and elevator access levels together, wraps the stored entries in entry view models, and narrows
 * each entry's choices to its reader's instance. Edits reach CollectionChanged, which refreshes an
 * entry's choices when its reader changes. Saving validates, writes the level, replays the change
 * trackers to update person assignments, and rebuilds lockdown and reset-door procedures for each
 * affected controller of DorveviaReaderInfo readers. A RefreshRequired message for the same folder
 * reloads the matching lookup list.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Implements INotifyDataErrorInfo itself; GetErrors only reports errors once IsSubmitting is
    /// true, so a new blank document shows no errors until the first save attempt.
    /// </summary>
    public class AccessLevelViewModel : DocumentViewModel<AccessLevelInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Filled only by LoadAccessLevels, which Copy calls so it can pick a numbered name that
        /// does not clash with existing names in the folder.
        /// </summary>
        private IEnumerable<AccessLevelInfo> AccessLevels;

        /// <summary>
        /// Starts empty and stays empty for a new item or when the user lacks read permission on
        /// people; LoadAssignedPeople replaces it with a sorted collection otherwise.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel>();
        /// <summary>
        /// Reads and writes go straight to the wrapped Item through the base helpers; the lambda
        /// only names the property.
        /// </summary>
        public EscortTypes EscortType
        {
            get => GetItemProperty(() => EscortType);
            set => SetItemProperty(() => EscortType, value);
        }
        public DateTime? StartsOn
        {
            // The stored value is shown in local time. The setter stores the value converted to
            // universal time.
            get => GetItemProperty(() => StartsOn)?.ToLocalTime();
            set
            {
                SetItemProperty(() => StartsOn, value?.ToUniversalTime());
                // GetErrors checks EndsOn against StartsOn, so the end date is re-validated
                // whenever the start moves.
                RaisePropertyChanged(() => EndsOn);
            }
        }
        public DateTime? EndsOn
        {
            // Same conversion as StartsOn: with a UTC+2 local zone, a local 10:00 entered here is
            // stored as 08:00 UTC and shown again as 10:00.
            get => GetItemProperty(() => EndsOn)?.ToLocalTime();
            set => SetItemProperty(() => EndsOn, value?.ToUniversalTime());
        }
        public bool IsGlobal { get => GetItemProperty(() => IsGlobal); set => SetItemProperty(() => IsGlobal, value); }
        /// <summary>
        /// While true, CollectionChanged ignores everything, so re-filtering schedules after a
        /// refresh neither refreshes the flags nor reaches the base handler.
        /// </summary>
        public bool IsUpdating { get; set; } = false;
        public virtual ObservableCollection<AccessLevelEntryViewModel> AccessLevelEntries { get; set; } = new ObservableCollection<AccessLevelEntryViewModel>();
        /// <summary>
        /// Set by AddAccessLevelEntry to the newly added row.
        /// </summary>
        public virtual AccessLevelEntryViewModel CurrentItem { get; set; }
        public virtual ObservableCollection<ElevatorAccessLevelEntryViewModel> ElevatorAccessLevelEntries { get; set; } = new ObservableCollection<ElevatorAccessLevelEntryViewModel>();
        public virtual ElevatorAccessLevelEntryViewModel CurrentItemElevator { get; set; }
        /// <summary>
        /// Every reader of the folder's instance; GetSchedulesForReader,
        /// GetElevatorAccessLevelsForReader and Saving look readers up here by key.
        /// </summary>
        public virtual ObservableCollection<BaseInfo> Readers { get; set; }
        /// <summary>
        /// Door readers only; a DorveviaReaderInfo appears here or in ElevatorReaders, never both.
        /// </summary>
        public virtual ObservableCollection<BaseInfo> NonElevatorReaders { get; set; }
        public virtual ObservableCollection<DorveviaReaderInfo> ElevatorReaders { get; set; }
        public virtual ObservableCollection<ScheduleInfo> Schedules { get; set; }
        public virtual ObservableCollection<ElevatorAccessLevelInfo> ElevatorAccessLevels { get; set; }
        /// <summary>
        /// Text such as the Readers resource followed by ": 3"; set after Initialize for an
        /// existing item and after each save, not on every add or remove.
        /// </summary>
        public virtual string ElevatorAccessLevelEntriesCount { get; set; }
        public virtual string AccessLevelEntriesCount { get; set; }
        /// <summary>
        /// Computed from the collection, so changes are announced by hand from Initialize and
        /// CollectionChanged.
        /// </summary>
        public virtual bool HasAccessLevelEntries => AccessLevelEntries.Any();
        public virtual bool HasElevatorAccessLevelEntries => ElevatorAccessLevelEntries.Any();
        /// <summary>
        /// Not assigned in this class; Saving runs it through a null-conditional call, so an unset
        /// command is skipped.
        /// </summary>
        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }

        /// <summary>
        /// Listed in OnPropertyChanged so toggling it is not forwarded to the base handler.
        /// </summary>
        public virtual bool ViewDoorAccess { get; set; } = true;

        /// <summary>
        /// Protected so instances come through Create, where DevExpress ViewModelSource builds a
        /// subclass that raises change notifications for the virtual properties.
        /// </summary>
        protected AccessLevelViewModel(AccessLevelInfo item) : base(item)
        {
            // The handler reads Folder when a message arrives, so it relies on Create having set
            // Folder after construction.
            Messenger.Default.Register<RefreshRequired>(this, async (RefreshRequired x) =>
            {
                // Messages for other folders are ignored.
                if (x.FolderKey == Folder.Key)
                {
                    // Only changes to these two reader types trigger a reader reload here.
                    if (x.ForType == typeof(DorveviaReaderInfo) || x.ForType == typeof(iStarReaderInfo))
                    {
                        await LoadReaders();
                    }
                    if (x.ForType == typeof(ScheduleInfo))
                    {
                        // Each entry's Schedules list is rebuilt from the new schedules;
                        // IsUpdating keeps those assignments out of CollectionChanged.
                        IsUpdating = true;
                        await LoadSchedules();
                        foreach (var accessLevelEntry in AccessLevelEntries)
                        {
                            GetSchedulesForReader(accessLevelEntry);
                        }
                        IsUpdating = false;
                    }
                    if (x.ForType == typeof(ElevatorAccessLevelInfo))
                    {
                        await LoadElevatorAccessLevels();
                    }
                }
            });
        }

        /// <summary>
        /// Returns an already completed task. The caption falls back to the New_Access_Level
        /// resource when the item has no name, and Folder is set here before Initialize needs it.
        /// </summary>
        public static Task<AccessLevelViewModel> Create(FolderInfo folder, AccessLevelInfo accessLevel)
        {
            var viewModel = ViewModelSource.Create(() => new AccessLevelViewModel(accessLevel));
            viewModel.Caption = viewModel.CommonName ?? Properties.Resources.New_Access_Level;
            viewModel.CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Toolbox Items/Chart2_16x16.png");
            viewModel.Folder = folder;

            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// The five loads run concurrently. Each loader rethrows while IsInitialized is false, so
        /// any load failure lands in this catch, which shows the message and closes the document.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                // Entry filtering below needs Readers, Schedules and ElevatorAccessLevels, which
                // is why it waits for all loads first.
                await Task.WhenAll(LoadItem(), LoadAssignedPeople(), LoadReaders(), LoadSchedules(), LoadElevatorAccessLevels());

                // Only a stored item (one with a key) has entries to wrap; a new item keeps the
                // empty collections.
                if (Item.Key != null)
                {
                    AccessLevelEntries = new ObservableCollection<AccessLevelEntryViewModel>(Item.AccessLevelEntries?.Select(x => AccessLevelEntryViewModel.Create(x)));
                    // Choices are filtered before sorting; sorting only reorders the same entry
                    // view models, so their lists carry over.
                    foreach (var accessLevelEntry in AccessLevelEntries)
                    {
                        GetSchedulesForReader(accessLevelEntry);
                    }

                    ElevatorAccessLevelEntries = new ObservableCollection<ElevatorAccessLevelEntryViewModel>(Item.ElevatorAccessLevelEntries?.Select(x => ElevatorAccessLevelEntryViewModel.Create(x)));
                    foreach (var elevatorAccessLevelEntry in ElevatorAccessLevelEntries)
                    {
                        GetElevatorAccessLevelsForReader(elevatorAccessLevelEntry);
                    }

                    // Both collections are replaced with copies ordered by reader name, and the
                    // change handlers are attached below to these final collections.
                    AccessLevelEntries = new ObservableCollection<AccessLevelEntryViewModel>(AccessLevelEntries.OrderBy(x => x.Item.ReaderCommonName));
                    ElevatorAccessLevelEntries = new ObservableCollection<ElevatorAccessLevelEntryViewModel>(ElevatorAccessLevelEntries.OrderBy(x => x.Item.ReaderCommonName));
                    RaisePropertyChanged(() => HasAccessLevelEntries);
                    RaisePropertyChanged(() => HasElevatorAccessLevelEntries);
                    ElevatorAccessLevelEntriesCount = Properties.Resources.Readers + ": " + ElevatorAccessLevelEntries.Count().ToString();
                    AccessLevelEntriesCount = Properties.Resources.Readers + ": " + AccessLevelEntries.Count().ToString();
                }

                // Handlers are attached only after loading, and IsDirty is reset, so loading never
                // marks the document as changed.
                AddCollectionChangedEventHandler(AccessLevelEntries);
                AddCollectionChangedEventHandler(ElevatorAccessLevelEntries);
                AddCollectionChangedEventHandler(AssignedPeople);
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AccessLevelViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
            }
        }

        /// <summary>
        /// Skipped for a new item or without read permission on people; otherwise the people are
        /// ordered by name and each is wrapped in an AssociationViewModel.
        /// </summary>
        public async Task LoadAssignedPeople()
        {
            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission("Person"))
                {
                    var people = await GlobalContext.Client.GetPeopleForAccessLevelAsync(Item);
                    AssignedPeople = new ObservableCollection<AssociationViewModel>(people.OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                // Before initialization the error goes up to Initialize, which closes the
                // document; afterwards it is only handed to HandleException and the previous list
                // stays.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(AccessLevelViewModel), nameof(LoadAssignedPeople));
            }
        }

        /// <summary>
        /// Resolves the folder's instance, then searches for reader objects linked to it and splits
        /// the result into door and elevator lists.
        /// </summary>
        public async Task LoadReaders()
        {
            try
            {
                var instance = await GlobalContext.GetInstanceForFolder(Folder);
                // The search returns Dorvevia, Isonas, iStar and Safr readers that are linked to
                // the folder's instance.
                var readers = (await SearchStream.Create(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Folder, $"{{'_t':{{'$in':['DorveviaReader','IsonasReader','iStarReader','SafrReader']}}, ObjectLinks: {{ $elemMatch: {{ Relation: 'InInstance', LinkedObjectId: ObjectId('{instance.Key}') }} }} }}").ToListAsync()).OfType<BaseInfo>();
                Readers = new ObservableCollection<BaseInfo>(readers);
                // Dorvevia readers with no elevator type count as door readers. Every other Dorvevia
                // reader goes only into ElevatorReaders.
                NonElevatorReaders = new ObservableCollection<BaseInfo>(readers.Where(x => x is SafrReaderInfo || x is iStarReaderInfo || x is IsonasReaderInfo || (x is DorveviaReaderInfo && (x as DorveviaReaderInfo).ElevatorType == DorveviaElevatorType.None)));
                // Only DorveviaReaderInfo readers with an elevator type other than None; these
                // feed the elevator entries.
                ElevatorReaders = new ObservableCollection<DorveviaReaderInfo>(readers.OfType<DorveviaReaderInfo>().Where(x => x.ElevatorType != DorveviaElevatorType.None));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(AccessLevelViewModel), nameof(LoadReaders));
            }
        }

        /// <summary>
        /// Loads every schedule of the folder; each entry's own list is narrowed later by
        /// GetSchedulesForReader.
        /// </summary>
        public async Task LoadSchedules()
        {
            try
            {
                var schedules = await GlobalContext.GetSchedulesAsync(Folder);
                Schedules = new ObservableCollection<ScheduleInfo>(schedules);
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(AccessLevelViewModel), nameof(LoadSchedules));
            }
        }

        public async Task LoadElevatorAccessLevels()
        {
            try
            {
                // OfType drops any result that is not an ElevatorAccessLevelInfo.
                var elevatorAccessLevels = new ObservableCollection<ElevatorAccessLevelInfo>((await GlobalContext.Client.SearchAsync(Folder, "type:ElevatorAccessLevel", 0, 1000)) .OfType<ElevatorAccessLevelInfo>());
                ElevatorAccessLevels = elevatorAccessLevels;
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(AccessLevelViewModel), nameof(LoadElevatorAccessLevels));
            }
        }

        /// <summary>
        /// Properties in this list are lookup lists, selection, computed flags, a view toggle and
        /// the caption; only properties outside it are forwarded to the base handler.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Readers) && e.PropertyName != nameof(NonElevatorReaders) && e.PropertyName != nameof(ElevatorReaders) && e.PropertyName != nameof(CurrentItem) && e.PropertyName != nameof(Schedules) && e.PropertyName != nameof(ElevatorAccessLevels) && e.PropertyName != nameof(AssignedPeople) && e.PropertyName != nameof(HasAccessLevelEntries) && e.PropertyName != nameof(HasElevatorAccessLevelEntries) && e.PropertyName != nameof(ViewDoorAccess) && e.PropertyName != nameof(Caption))
            {
                base.OnPropertyChanged(sender, e);
            }

            // A blank or whitespace name puts the New_Access_Level resource back into the caption;
            // Caption itself is in the list above, so setting it here is not forwarded.
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !String.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Access_Level;
            }
        }

        /// <summary>
        /// Receives both collection changes and property changes raised by entries. When IsUpdating
        /// is true, nothing happens at all.
        /// </summary>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            if (!IsUpdating)
            {
                // A new ReaderId can point to another instance or reader type, so that entry's
                // schedule or elevator-level choices are rebuilt.
                if (e is PropertyChangedEventArgs && (e as PropertyChangedEventArgs).PropertyName == nameof(AccessLevelEntryViewModel.ReaderId))
                {
                    if (sender is AccessLevelEntryViewModel)
                    {
                        GetSchedulesForReader(sender as AccessLevelEntryViewModel);
                    }
                    else if (sender is ElevatorAccessLevelEntryViewModel)
                    {
                        GetElevatorAccessLevelsForReader(sender as ElevatorAccessLevelEntryViewModel);
                    }
                }
                // Row selection returns early, so it refreshes neither flag and never reaches the
                // base handler.
                if (e is PropertyChangedEventArgs && (e as PropertyChangedEventArgs).PropertyName == "Selected" )
                {
                    return;
                }
                // Every other change refreshes both flags and is passed to the base handler.
                RaisePropertyChanged(() => HasAccessLevelEntries);
                RaisePropertyChanged(() => HasElevatorAccessLevelEntries);
                base.CollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Looks the reader up by the entry's ReaderId, takes the key of its single InInstance
        /// link, and keeps schedules linked to that same instance. For an IsonasReaderInfo,
        /// schedules with a OneOffDate are excluded. If no reader matches, for example a new row
        /// with no ReaderId, reader is null, every type test fails and the list is empty. Single
        /// throws when a found reader has no InInstance link or more than one.
        /// </summary>
        private void GetSchedulesForReader(AccessLevelEntryViewModel accessLevelEntry)
        {
            var reader = Readers.SingleOrDefault(x => x.Key == accessLevelEntry.ReaderId);
            var instanceKey = reader?.ObjectLinks.Single(x => x.Relation == "InInstance").LinkedObjectKey;
            accessLevelEntry.Schedules = new ObservableCollection<ScheduleInfo>(Schedules.Where(x => x.ObjectLinks.Any(y => y.Relation == "InInstance" && y.LinkedObjectKey == instanceKey) && ((reader is DorveviaReaderInfo) || (reader is IsonasReaderInfo && x.OneOffDate == null) || (reader is iStarReaderInfo) || (reader is SafrReaderInfo))));

        }

        /// <summary>
        /// Same lookup as GetSchedulesForReader, with no reader-type rule. With no matching reader,
        /// instanceKey is null and only levels whose InInstance link key is null would be kept.
        /// </summary>
        private void GetElevatorAccessLevelsForReader(ElevatorAccessLevelEntryViewModel elevatorAccessLevelEntry)
        {
            var reader = Readers.SingleOrDefault(x => x.Key == elevatorAccessLevelEntry.ReaderId);
            var instanceKey = reader?.ObjectLinks.Single(x => x.Relation == "InInstance").LinkedObjectKey;
            elevatorAccessLevelEntry.ElevatorAccessLevels = new ObservableCollection<ElevatorAccessLevelInfo>(ElevatorAccessLevels.Where(x => x.ObjectLinks.Any(y => y.Relation == "InInstance" && y.LinkedObjectKey == instanceKey)));
        }

        /// <summary>
        /// Adding the row goes through the collection handler; the new row has no reader, so its
        /// choices are filled once a ReaderId is set and CollectionChanged runs.
        /// </summary>
        public void AddAccessLevelEntry()
        {
            var accessLevelEntry = AccessLevelEntryViewModel.Create();
            AccessLevelEntries.Add(accessLevelEntry);
            CurrentItem = accessLevelEntry;
            RaisePropertyChanged(() => CurrentItem);

        }

        /// <summary>
        /// Saving later reads this removal from ChangeTrackers to work out which readers left the
        /// level.
        /// </summary>
        public void DeleteAccessLevelEntry(AccessLevelEntryViewModel accessLevelEntryViewModel)
        {
            AccessLevelEntries.Remove(accessLevelEntryViewModel);
        }
        /// <summary>
        /// Same as AddAccessLevelEntry but for elevator rows, selecting the new row through
        /// CurrentItemElevator.
        /// </summary>
        public void AddElevatorAccessLevelEntry()
        {
            var elevatorAccessLevelEntry = ElevatorAccessLevelEntryViewModel.Create();
            ElevatorAccessLevelEntries.Add(elevatorAccessLevelEntry);
            CurrentItemElevator = elevatorAccessLevelEntry;
            RaisePropertyChanged(() => CurrentItemElevator);

        }
        public void DeleteElevatorAccessLevelEntry(ElevatorAccessLevelEntryViewModel elevatorAccessLevelEntryViewModel)
        {
            ElevatorAccessLevelEntries.Remove(elevatorAccessLevelEntryViewModel);
        }

        /// <summary>
        /// Only door entries are checked. Two rows with the same ReaderId form a group of two and
        /// block the save with a message; two new rows with no reader also group together under the
        /// null key and count as duplicates.
        /// </summary>
        private bool HasDuplicateReaders()
        {
            if (AccessLevelEntries.GroupBy(x => x.ReaderId).Any(x => x.Count() > 1))
            {
                DXMessageBox.Show(Properties.Resources.Access_level_entries_must_not_contain_duplicate_readers, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loaded on demand for Copy only; errors follow the same rethrow-or-log rule as the other
        /// loaders.
        /// </summary>
        private async Task LoadAccessLevels()
        {
            try
            {
                AccessLevels = await GlobalContext.Client.GetAccessLevelsAsync(Folder);
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(BadgeTypeViewModel), nameof(LoadAccessLevels));
            }
        }

        /// <summary>
        /// Copy is offered only for a stored item with no save or delete running and CanSave
        /// reporting false.
        /// </summary>
        public bool CanCopy()
        {
            return Key != null && !IsSaving && !IsDeleting && !CanSave();
        }

        /// <summary>
        /// Saves a copy of this level under a new name, opens it in its own document and notifies
        /// listeners for the folder.
        /// </summary>
        async public Task Copy()
        {
            var self = this;

            try
            {
                // IsSaving is set right after this check, so CanCopy turns false and a second Copy
                // cannot start while this one runs.
                if (!HasErrors && self.CanCopy())
                {
                    self.IsSaving = true;
                    await LoadAccessLevels();

                    // Name and monikers are swapped out only while AddAccessLevelAsync runs. The
                    // copy gets a fresh numbered name and no monikers, and this document's values
                    // are restored afterwards, even if the add throws.
                    var commonName = self.Item.CommonName;
                    var monikers = self.Item.Monikers;
                    AccessLevelInfo accessLevelInfo;
                    try
                    {
                        self.Item.Monikers = Array.Empty<MonikerItem>();
                        // The new name is built by GetNameWithNumber from the current name and
                        // every name in AccessLevels.
                        self.Item.CommonName = GlobalContext.GetNameWithNumber(self.CommonName, self.AccessLevels.Select(x => x.CommonName));

                        accessLevelInfo = await GlobalContext.Client.AddAccessLevelAsync(self.Folder, self.Item);
                    }
                    finally
                    {
                        Item.CommonName = commonName;
                        Item.Monikers = monikers;
                    }

                    // The copy's document is opened through a factory that builds a fresh
                    // AccessLevelViewModel for the added item.
                    DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest
                    {
                        Key = accessLevelInfo.Key,
                        ViewModelFactory = async () => await AccessLevelViewModel.Create(self.Folder, accessLevelInfo),
                    });

                    Messenger.Default.Send(new RefreshRequired { FolderKey = self.Folder.Key, ForType = typeof(AccessLevelInfo), ItemKey = accessLevelInfo.Key, CommonName = accessLevelInfo.CommonName });

                    // IsSaving also gates Close and Delete, so their commands re-check whether
                    // they can run.
                    self.IsSaving = false;
                    self.RaiseCanExecuteChanged(() => self.Close());
                    self.RaiseCanExecuteChanged(() => self.Delete(null));
                }


            }
            catch (Exception ex)
            {
                // On failure IsSaving is cleared so the commands become usable again.
                self.IsSaving = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AccessLevelViewModel), nameof(CanCopy)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// IsSubmitting is set first so GetErrors starts reporting the name and date rules. Checks
        /// then run in this order: own errors, door-entry errors, elevator-entry errors, duplicate
        /// readers. Any failure stops the save; only duplicates show a message box here.
        /// </summary>
        async public override Task Saving()
        {
            try
            {
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (!AccessLevelEntries.Any(x => x.HasErrors))
                    {
                        if (!ElevatorAccessLevelEntries.Any(x => x.HasErrors) && !HasDuplicateReaders())
                        {
                            // For a stored item the server's current version is fetched before it
                            // is overwritten; it is used at the end to find controllers that lost
                            // all their readers.
                            AccessLevelInfo previousAccessLevel = null;
                            if (!String.IsNullOrEmpty(Href))
                            {
                                var accessLevelInfo = await GlobalContext.Client.GetByHrefAsync<AccessLevelInfo>(Item.Href);
                                previousAccessLevel = accessLevelInfo;
                            }
                            // The entry view models hold the edits, so their items are copied back
                            // into the Item arrays before sending.
                            Item.AccessLevelEntries = AccessLevelEntries.Select(x => x.Item).ToArray();
                            Item.ElevatorAccessLevelEntries = ElevatorAccessLevelEntries.Select(x => x.Item).ToArray();
                            // A new item is added and Item is replaced by the server's copy; a
                            // stored one is updated in place.
                            if (String.IsNullOrEmpty(Href))
                            {
                                var accessLevelInfo = await GlobalContext.Client.AddAccessLevelAsync(Folder, Item);
                                Item = accessLevelInfo;
                            }
                            else
                            {
                                await GlobalContext.Client.UpdateAccessLevelAsync(Item);
                            }

                            // Filled from the change trackers; an element can be null when a
                            // tracked ReaderId has no match in Readers, which is why later lookups
                            // use z?.Key.
                            List<BaseInfo>? ReadersRemoved = new List<BaseInfo>();
                            List<BaseInfo>? ReadersAdded = new List<BaseInfo>();

                            // Associations, change trackers and controller procedures are
                            // processed only when Href is set at this point.
                            if (!String.IsNullOrEmpty(Href))
                            {
                                RefreshAssociationsCommand?.Execute(null);

                                // Iterates a snapshot because association trackers are removed
                                // inside the loop.
                                foreach (var changeTracker in ChangeTrackers.ToList())
                                {
                                    // Inserted rows count as readers added, deleted rows as
                                    // readers removed; door and elevator rows feed the same two
                                    // lists.
                                    if (changeTracker.KeepObject is AccessLevelEntryViewModel)
                                    {
                                        if (changeTracker.ChangeType == ChangeType.Insert)
                                        {
                                            ReadersAdded.Add(Readers.SingleOrDefault(x => x.Key == (changeTracker.KeepObject as AccessLevelEntryViewModel).Item.ReaderId));
                                        }
                                        else if (changeTracker.ChangeType == ChangeType.Delete)
                                        {
                                            ReadersRemoved.Add(Readers.SingleOrDefault(x => x.Key == (changeTracker.KeepObject as AccessLevelEntryViewModel).Item.ReaderId));
                                        }
                                    }

                                    if (changeTracker.KeepObject is ElevatorAccessLevelEntryViewModel)
                                    {
                                        if (changeTracker.ChangeType == ChangeType.Insert)
                                        {
                                            ReadersAdded.Add(Readers.SingleOrDefault(x => x.Key == (changeTracker.KeepObject as ElevatorAccessLevelEntryViewModel).Item.ReaderId));
                                        }
                                        else if (changeTracker.ChangeType == ChangeType.Delete)
                                        {
                                            ReadersRemoved.Add(Readers.SingleOrDefault(x => x.Key == (changeTracker.KeepObject as ElevatorAccessLevelEntryViewModel).Item.ReaderId));

                                        }
                                    }

                                    // Exact type match. Insert assigns the level to the person,
                                    // Update first removes it from the previous person and then
                                    // assigns it to the new one, and Delete removes it.
                                    if (changeTracker.KeepObject.GetType() == typeof(AssociationViewModel))
                                    {
                                        var association = changeTracker.KeepObject as AssociationViewModel;

                                        if (association?.Item is PersonInfo)
                                        {
                                            if (changeTracker.ChangeType == ChangeType.Insert)
                                            {
                                                await GlobalContext.Client.SetAccessLevelForPersonAsync(association.Item as PersonInfo, Item);
                                            }
                                            else if (changeTracker.ChangeType == ChangeType.Update)
                                            {
                                                await GlobalContext.Client.RemoveAccessLevelFromPersonAsync(association.PreviousItem as PersonInfo, Item);
                                                await GlobalContext.Client.SetAccessLevelForPersonAsync(association.Item as PersonInfo, Item);
                                            }
                                            else if (changeTracker.ChangeType == ChangeType.Delete)
                                            {
                                                await GlobalContext.Client.RemoveAccessLevelFromPersonAsync(association.Item as PersonInfo, Item);
                                            }
                                        }

                                        // The association's previous person is cleared and its
                                        // tracker dropped once it has been pushed to the server.
                                        association.PreviousItem = null;
                                        ChangeTrackers.Remove(changeTracker);
                                    }


                                }

                                // Entry trackers are no longer needed once ReadersAdded and
                                // ReadersRemoved are built.
                                ChangeTrackers.Clear();

                                // Existing procedures are found through the level's two connection
                                // names; each is tied to a controller through its ObjectLinks.
                                var lockDownProcedures = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "LockDownProcedure")).OfType<HgProcedureInfo>();
                                var resetDoorProcedures = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "ResetDoorsProcedure")).OfType<HgProcedureInfo>();

                                // Only Dorvevia readers still covered by this level are grouped by
                                // controller, and a controller is kept only if at least one
                                // Dorvevia reader on it was added or removed in this save.
                                // Controllers whose readers did not change keep their procedures
                                // untouched.
                                var readerGroupsByController = Readers.OfType<DorveviaReaderInfo>()
                                 .Where(x => Item.AccessLevelEntries.Any(y => y.ReaderId == x.Key) || Item.ElevatorAccessLevelEntries.Any(y => y.ReaderId == x.Key))
                                 .GroupBy(x => x.ControllerHref)
                                 .Where(x => ReadersAdded.OfType<DorveviaReaderInfo>().Any(y => y.ControllerHref == x.Key) || ReadersRemoved.OfType<DorveviaReaderInfo>().Any(y => y.ControllerHref == x.Key));

                                // For each affected controller, one lockdown action and one cancel
                                // action are built for every DorveviaReaderInfo reader on it that
                                // the level still covers.
                                foreach (var readersByController in readerGroupsByController)
                                {
                                    var lockDownActions = new List<Dorvevia.Actions.Action>();
                                    var resetDoorsActions = new List<Dorvevia.Actions.Action>();


                                    // A controller that cannot be fetched is skipped along with
                                    // its procedures.
                                    var controller = await GlobalContext.Client.GetByHrefAsync<ControllerInfo>(readersByController.Key);

                                    if (controller != null)
                                    {
                                        foreach (var reader in readersByController)
                                        {
                                            lockDownActions.Add(new Lanmerel.Keep.Dorvevia.Actions.TemporaryReaderMode
                                            {
                                                DisplayText = Properties.Resources.Change_temporary_Reader_mode_Overrides_any_scheduled_mode_changes,
                                                ReaderKey = reader.Key,
                                                Mode = HostTemporaryMode.Lockdown,
                                                TimeInterval = "2"
                                            });

                                            resetDoorsActions.Add(new Lanmerel.Keep.Dorvevia.Actions.CancelTemporaryReaderMode
                                            {
                                                DisplayText = Properties.Resources.Cancel_temporary_Reader_mode,
                                                ReaderKey = reader.Key
                                            });
                                        }


                                        // TypeNameHandling.Objects writes a $type with the full
                                        // assembly name for every object, so the action list can
                                        // be read back into its concrete action classes.
                                        var lockDownActionList = JsonConvert.SerializeObject(new ActionList { Actions = lockDownActions.ToArray() }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full });
                                        var resetDoorActionList = JsonConvert.SerializeObject(new ActionList { Actions = resetDoorsActions.ToArray() }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full });

                                        // SingleOrDefault finds the procedure linked to this
                                        // controller and throws if two procedures of the same kind
                                        // link to it.
                                        HgProcedureInfo lockDownProcedure = lockDownProcedures.SingleOrDefault(x => x.ObjectLinks.Select(y => y.LinkedObjectKey).Contains(controller.Key));
                                        HgProcedureInfo resetDoorProcedure = resetDoorProcedures.SingleOrDefault(x => x.ObjectLinks.Select(y => y.LinkedObjectKey).Contains(controller.Key));

                                        // If both procedures exist, they get the new action lists
                                        // and the name. If neither exists, both are created on the
                                        // controller, connected to the level and marked read-only.
                                        // If only one exists, nothing changes for this controller.
                                        if (lockDownProcedure != null && resetDoorProcedure != null)
                                        {
                                            lockDownProcedure.CommonName = CommonName;
                                            lockDownProcedure.Actions = lockDownActionList;
                                            await GlobalContext.Client.UpdateProcedureAsync(lockDownProcedure);

                                            resetDoorProcedure.CommonName = CommonName;
                                            resetDoorProcedure.Actions = resetDoorActionList;
                                            await GlobalContext.Client.UpdateProcedureAsync(resetDoorProcedure);
                                        }
                                        else if (lockDownProcedure == null && resetDoorProcedure == null)
                                        {
                                            lockDownProcedure = await GlobalContext.Client.AddProcedureToControllerAsync(controller, new HgProcedureInfo
                                            {
                                                CommonName = Item.CommonName,
                                                Actions = lockDownActionList
                                            });
                                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, lockDownProcedure, "LockDownProcedure");
                                            await GlobalContext.Client.SetMetadataAsync(lockDownProcedure, "IsReadOnly", new { IsReadOnly = true });

                                            resetDoorProcedure = await GlobalContext.Client.AddProcedureToControllerAsync(controller, new HgProcedureInfo
                                            {
                                                CommonName = Item.CommonName,
                                                Actions = resetDoorActionList
                                            });
                                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, resetDoorProcedure, "ResetDoorsProcedure");
                                            await GlobalContext.Client.SetMetadataAsync(resetDoorProcedure, "IsReadOnly", new { IsReadOnly = true });
                                        }
                                    }
                                }

                                // Needs the previous version, so it runs only for an item that
                                // existed before this save; only its door entries are considered.
                                if (previousAccessLevel != null)
                                {
                                    // Controllers whose every previously covered Dorvevia reader
                                    // was removed in this save. A controller with one reader that
                                    // stays, or with a removed reader that never had an entry
                                    // before, is not matched here.
                                    var removedReaders = Readers.Where(x => previousAccessLevel.AccessLevelEntries.Select(y => y.ReaderId).Contains(x.Key)).OfType<DorveviaReaderInfo>().GroupBy(x => x.ControllerHref).Where(x => x.All(y => ReadersRemoved.Exists(z => y.Key == z?.Key)));
                                    // Example: controller C previously covered R1 and R2. Removing
                                    // both puts both in ReadersRemoved, so C's procedures are
                                    // deleted. Removing only R1 fails the All test, and C keeps
                                    // procedures that the loop above rebuilt for R2 alone.
                                    foreach (var removedReaderByController in removedReaders)
                                    {
                                        var controller = await GlobalContext.Client.GetByHrefAsync<ControllerInfo>(removedReaderByController.Key);
                                        if (controller != null)
                                        {
                                            var lockDownProcedure = lockDownProcedures.SingleOrDefault(x => x.ObjectLinks.Select(y => y.LinkedObjectKey).Contains(controller.Key));
                                            var resetDoorProcedure = resetDoorProcedures.SingleOrDefault(x => x.ObjectLinks.Select(y => y.LinkedObjectKey).Contains(controller.Key));

                                            // Deleted only when both procedures for the controller
                                            // are found.
                                            if (lockDownProcedure != null && resetDoorProcedure != null)
                                            {
                                                await GlobalContext.Client.DeleteProcedureAsync(lockDownProcedure);
                                                await GlobalContext.Client.DeleteProcedureAsync(resetDoorProcedure);
                                            }
                                        }
                                    }
                                }
                            }
                            // Counts are refreshed here because adds and removals do not update
                            // them.
                            ElevatorAccessLevelEntriesCount = Properties.Resources.Readers + ": " + ElevatorAccessLevelEntries.Count().ToString();
                            AccessLevelEntriesCount = Properties.Resources.Readers + ": " + AccessLevelEntries.Count().ToString();
                            IsDirty = false;

                            // Metadata stored under this assembly's name records that the item was
                            // saved.
                            await GlobalContext.Client.SetMetadataAsync(Item, Assembly.GetExecutingAssembly().GetName().Name, new { Saved = true });

                            // Listeners for the folder are told the level changed. For a shared
                            // instance, the folder named by its single InstanceScope link is
                            // notified as well; Single throws if that link is missing or repeated.
                            Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(AccessLevelInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                            if ((Folder as InstanceInfo)?.IsSharedInstance() ?? false)
                            {
                                Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.ObjectLinks.Single(x => x.Relation == RelationType.InstanceScope.ToString()).LinkedObjectKey, ForType = typeof(AccessLevelInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one partway through the procedure updates, is shown here;
                // IsDirty is left set if the failure came before the reset above.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AccessLevelViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Whatever action the caller passes is replaced; base.Delete receives an action that
        /// deletes every connected procedure, then the level, then notifies the folder and closes
        /// the document.
        /// </summary>
        public override void Delete(System.Action action)
        {
            action = async () =>
            {
                try
                {
                    // No connection name is given, so procedures under both relations are found;
                    // OfType keeps only procedures.
                    var connectedObjects = (await GlobalContext.Client.GetConnectedObjectsAsync(Item)).OfType<HgProcedureInfo>();
                    // Procedures are deleted in parallel, and the level is deleted only after all
                    // of them finish.
                    await Task.WhenAll(connectedObjects.Select(x => GlobalContext.Client.DeleteProcedureAsync(x)));
                    await GlobalContext.Client.DeleteAccessLevelAsync(Item);

                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(AccessLevelInfo), ItemKey = Item.Key });

                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AccessLevelViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            };

            base.Delete(action);
        }

        private bool isSubmitting = false;
        /// <summary>
        /// The setter pushes the flag to every door and elevator entry so their own validation
        /// switches on too, then raises CommonName and EndsOn so bound error displays query
        /// GetErrors again.
        /// </summary>
        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                foreach (var item in AccessLevelEntries)
                {
                    item.IsSubmitting = value;
                }
                foreach (var item in ElevatorAccessLevelEntries)
                {
                    item.IsSubmitting = value;
                }
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => EndsOn);
            }
        }

        /// <summary>
        /// A null property name asks about the whole object. Only the first error found is
        /// returned, and null means none. All rules apply only while IsSubmitting is true.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                // An empty name is an error, but a name of spaces passes this check.
                if (IsSubmitting && String.IsNullOrEmpty(CommonName))
                    return new List<string> { Properties.Resources.Please_enter_a_display_name };

            }

            if (propertyName == null || propertyName == nameof(EndsOn))
            {
                // Example: a start of 5 May and an end of 1 May gives start greater than end, so
                // the end date is flagged.
                if (IsSubmitting && StartsOn is { } start && EndsOn is { } end && start > end)
                    return new List<string> { Properties.Resources.Start_date_cannot_be_greater_than_end_date };

                // Applies only to a new item with no start date. An end of yesterday is flagged; a
                // null end compares as false and passes.
                if (IsSubmitting && Key == null && StartsOn == null && DateTime.Now > EndsOn)
                    return new List<string> { Properties.Resources.End_date_cannot_be_in_the_past };
            }


            return null;
        }
        /// <summary>
        /// Checks every rule at once through the null property name, so it is true only while
        /// IsSubmitting is set and some rule fails.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }
}
