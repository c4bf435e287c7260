/*
 * Edits one elevator access level. It loads the item, the folder's schedules, its elevator-capable
 * readers and its floors, and builds one floor-entry view model per schedule link on the item. It
 * labels floor numbers 1 to 128 with the names of floors linked to the chosen default reader.
 * Saving writes the item, reconciles its default-reader link, then rewrites the schedule floor
 * links by comparing the edited entries against entries rebuilt from the item. A messenger
 * subscription reloads schedules, the item, readers or floor names when a refresh is announced for
 * the same folder.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class ElevatorAccessLevelViewModel : DocumentViewModel<ElevatorAccessLevelInfo>, INotifyDataErrorInfo
    {
        #region Properties
        /// <summary>
        /// Backing field for IsSubmitting, whose setter also pushes the value to the tracked floor
        /// entries.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// Reader whose floor links supply the names in FloorMap. LoadReaders sets it from the
        /// item's "DefaultFloorMap" link, and Saving writes it back to that link.
        /// </summary>
        public virtual DorveviaReaderInfo DefaultReader { get; set; }
        
        public virtual ObservableCollection<ElevatorFloorEntryViewModel> ElevatorFloorEntries { get; set; } = new ObservableCollection<ElevatorFloorEntryViewModel>();
      
        public virtual ObservableCollection<DorveviaReaderInfo> Readers { get; set; } = new ObservableCollection<DorveviaReaderInfo>();

        public virtual List<FloorInfo> Floors { get; set; } = new List<FloorInfo>();

        /// <summary>
        /// Floor number to display label, starting as the number itself (5 maps to "5"). A floor
        /// linked to DefaultReader whose link metadata gives Floor = 3 and whose name is "Lobby"
        /// turns entry 3 into "Lobby".
        /// </summary>
        public virtual Dictionary<int, string> FloorMap { get; set; } = Enumerable.Range(1, 128).ToDictionary(x => x, y => y.ToString());

        /// <summary>
        /// Key of the read-only schedule named "Always", set by LoadSchedules. It becomes null when
        /// no such schedule exists, and Saving then skips removing PreviousFloorSchedule links.
        /// </summary>
        public string AlwaysScheduleKey { get; set; } = string.Empty;

        /// <summary>
        /// While true, assigning DefaultReader does not rebuild FloorMap and is not passed to the
        /// base change handling, so reloads do not count as user edits.
        /// </summary>
        public bool IsUpdating { get; set; }

        /// <summary>
        /// Null until LoadSchedules finishes. Saving resolves entry schedule keys against it.
        /// </summary>
        public virtual ObservableCollection<ScheduleInfo> Schedules { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Protected because instances come from Create through ViewModelSource, whose generated
        /// subclass raises change notifications for the virtual properties.
        /// </summary>
        protected ElevatorAccessLevelViewModel(ElevatorAccessLevelInfo item) : base(item)
        {
            // The three checks are independent, so a refresh for ElevatorAccessLevelInfo runs both
            // the schedule reload and the item/reader reload. Messages for other folders are
            // ignored.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && (x.ForType == typeof(ScheduleInfo) || x.ForType == typeof(ElevatorAccessLevelInfo)))
                {
                    await LoadSchedules();
                }
                if (x.FolderKey == Folder.Key && (x.ForType == typeof(DorveviaReaderInfo) || x.ForType == typeof(ElevatorAccessLevelInfo)))
                {
                    // Reloading under IsUpdating keeps the DefaultReader assignment from
                    // rebuilding FloorMap. Dirty state is then cleared because the view now
                    // matches the server.
                    IsUpdating = true;
                    await LoadItem();
                    await LoadReaders();
                    IsUpdating = false;
                    IsDirty = false;
                    ChangeTrackers.Clear();
                    RaisePropertyChanged(nameof(Caption));
                }
                if (x.FolderKey == Folder.Key && x.ForType == typeof(FloorInfo))
                {
                    // Records whether the user had unsaved edits, so that relabelling floors
                    // neither discards a real dirty state nor marks a clean form dirty.
                    var wasDirty = IsDirty || ChangeTrackers.Any();
                    IsUpdating = true;
                    var floors = await GlobalContext.Client.GetFloorsAsync(Folder);
                    Floors = floors.ToList();
                    if (DefaultReader != null)
                    {
                        var floorsWithDefaultReader = Floors?.Where(y => y.ObjectLinks.Any(z => z.Relation == "ElevatorReader" && z.LinkedObjectKey == DefaultReader.Key));

                        foreach (FloorInfo floorInfo in floorsWithDefaultReader)
                        {
                            var floorStatus = floorInfo.ObjectLinks.SingleOrDefault(z => z.Relation == "ElevatorReader" && z.LinkedObjectKey == DefaultReader.Key)
                                ?.MetaDataBson?.FromBson<FloorStatus>();

                            // A link without FloorStatus metadata, or one whose floor is 0, leaves
                            // the existing label in place.
                            int floor = floorStatus?.Floor ?? 0;

                            if (floor != 0)
                            {
                                FloorMap[floor] = floorInfo.CommonName;
                            }
                        }
                    }

                    // Each entry keeps its own mapping, so new labels must be pushed to every
                    // entry to appear.
                    foreach (var elevatorFloorEntry in ElevatorFloorEntries)
                    {
                        elevatorFloorEntry.UpdateMapping(FloorMap);
                    }

                    IsUpdating = false;
                    if (!wasDirty)
                    {
                        IsDirty = false;
                        ChangeTrackers.Clear();
                    }
                    RaisePropertyChanged(nameof(Caption));
                }
            });
        }

        /// <summary>
        /// Folder is assigned after construction, so the refresh handler, which reads Folder.Key,
        /// depends on it being set before any message arrives. The caption falls back to the
        /// new-item text while CommonName is null.
        /// </summary>
        public static Task<ElevatorAccessLevelViewModel> Create(FolderInfo folder, ElevatorAccessLevelInfo elevatorAccessLevel = null)
        {
            var item = ViewModelSource.Create(() => new ElevatorAccessLevelViewModel(elevatorAccessLevel));

            item.Caption = item.CommonName ?? Resources.New_Elevator_Access_Level;
            item.CaptionImage = DXImageHelper.GetImageSource("/Images/Mode/TouchMode_16x16.png");
            item.Folder = folder;

            return Task.FromResult(item);
        }

        /// <summary>
        /// The three loads run concurrently. LoadSchedules and LoadReaders rethrow while the view
        /// is not yet initialized, so a failure lands in the catch below, which reports it and
        /// closes the document. Entries are built only after the loads, so they receive the floor
        /// names already placed in FloorMap. IsDirty is reset because the loading assignments raise
        /// property changes.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(new[] { LoadItem(), LoadSchedules(), LoadReaders() });

                ElevatorFloorEntries = GetElevatorAccessLevelEntries();
                this.AddCollectionChangedEventHandler(ElevatorFloorEntries);

                IsDirty = false;
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ElevatorAccessLevelViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Only user-editable properties reach the base handling. Loaded collections, Item,
        /// FloorMap and changes raised by floor entries are filtered out. DefaultReader is
        /// forwarded only when IsUpdating is false, after FloorMap has been rebuilt for it. A blank
        /// CommonName sets the caption back to the new-item text.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != nameof(Schedules) && e.PropertyName != nameof(FloorMap) && e.PropertyName != nameof(Floors) && e.PropertyName != nameof(Readers) && e.PropertyName != nameof(Item) && e.PropertyName != nameof(DefaultReader)
                && !(sender is ElevatorFloorEntryViewModel))
            {
                base.OnPropertyChanged(sender, e);
            }
            
            if(e.PropertyName == nameof(DefaultReader) && e.PropertyName != nameof(Caption) && e.PropertyName != nameof(Floors) && e.PropertyName != nameof(Schedules) && !IsUpdating)
            {
                OnDefaultReaderChanged();
                base.OnPropertyChanged(sender, e);
            }
            
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Elevator_Access_Level;
            }
        }

        /// <summary>
        /// Unlike LoadReaders and the floor refresh, which write into the current map, this
        /// replaces FloorMap with a fresh numeric map first, so names from a previous reader do not
        /// remain. With no reader the labels are plain numbers.
        /// </summary>
        protected void OnDefaultReaderChanged()
        {
            if(DefaultReader != null)
            {
                // Selects floors that have an "ElevatorReader" link to the current reader. The
                // matching link's BSON metadata gives the floor number to label.
                var floorsWithDefaultReader = Floors?.Where(x => x.ObjectLinks.Any(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == DefaultReader.Key));

                FloorMap = Enumerable.Range(1, 128).ToDictionary(x => x, y => y.ToString());

                foreach (FloorInfo floorInfo in floorsWithDefaultReader)
                {
                    var floorStatus = floorInfo.ObjectLinks.SingleOrDefault(z => z.Relation == "ElevatorReader" && z.LinkedObjectKey == DefaultReader.Key)
                        ?.MetaDataBson?.FromBson<FloorStatus>();

                    int floor = floorStatus?.Floor ?? 0;

                    if (floor != 0)
                    {
                        FloorMap[floor] = floorInfo.CommonName;
                    }
                }

                // Entries hold their own mapping reference, so each must be given the new
                // dictionary.
                foreach (var elevatorFloorEntry in ElevatorFloorEntries)
                {
                    elevatorFloorEntry.UpdateMapping(FloorMap);
                }
            }
            else
            {
                FloorMap = Enumerable.Range(1, 128).ToDictionary(x => x, y => y.ToString());
                foreach (var elevatorFloorEntry in ElevatorFloorEntries)
                {
                    elevatorFloorEntry.UpdateMapping(FloorMap);
                }
            }
            
        }
        #endregion

        #region Public instance methods

        /// <summary>
        /// Builds one entry per "Schedule" link on Item, using the floor numbers in that link's
        /// BSON metadata. An unsaved item with a null key yields an empty list. Initialize uses the
        /// result as the editable list, and Saving uses it as the set of links that existed before
        /// the save.
        /// </summary>
        public ObservableCollection<ElevatorFloorEntryViewModel> GetElevatorAccessLevelEntries()
        {
            var elevatorAccessLevelEntries = new ObservableCollection<ElevatorFloorEntryViewModel>();

            try
            {
                if (Item.Key != null)
                {
                    foreach (var floorSchedule in Item.ObjectLinks.Where(x => x.Relation == "Schedule"))
                    {
                        ElevatorFloorsMeta elevatorFloors = floorSchedule.MetaDataBson.FromBson<ElevatorFloorsMeta>();
                        if (elevatorFloors != null)
                        {
                            // The entry is given the current FloorMap so its labels match the
                            // selected default reader.
                            var elevatorFloorEntry = ElevatorFloorEntryViewModel.Create(FloorMap, elevatorFloors.Floors.ToList());
                            elevatorFloorEntry.ScheduleKey = floorSchedule.LinkedObjectKey;
                            elevatorAccessLevelEntries.Add(elevatorFloorEntry);
                        }
                    }


                }
            }
            catch(Exception e)
            {
                // Before initialization the error is rethrown so Initialize can close the view.
                // Afterwards it is only reported, and the entries built so far are returned.
                if(!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ElevatorAccessLevelViewModel), nameof(GetElevatorAccessLevelEntries));
            }

            return elevatorAccessLevelEntries;
        }

        public async Task LoadSchedules()
        {
            try
            {
                // Search results can include other types, so OfType keeps only schedules.
                var items = await GlobalContext.Client.SearchAsync(Folder, "type:Schedule");

                Schedules = new ObservableCollection<ScheduleInfo>(items.OfType<ScheduleInfo>());
                AlwaysScheduleKey = Schedules?.Where(y => y.IsReadOnly && y.CommonName == "Always").Select(y => y.Key).FirstOrDefault();
            }
            catch(Exception e)
            {
                // Same pattern as the other loaders: rethrow during initialization, otherwise
                // report the error and keep the previous values.
                if(!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ElevatorAccessLevelViewModel), nameof(LoadSchedules));
            }
        }

        public async Task LoadReaders()
        {
            try
            {
                // Only readers with an elevator type other than None are offered, sorted by name.
                Readers = new ObservableCollection<DorveviaReaderInfo>((await GlobalContext.Client.GetDorveviaReadersAsync(Folder)).Where(x=>x.ElevatorType != DorveviaElevatorType.None).OrderBy(x=>x.CommonName));

                var floors = await GlobalContext.Client.GetFloorsAsync(Folder);

                Floors = floors.ToList();

                // A new item has no links, so no default reader is derived for it. A link key that
                // matches no loaded reader gives a null DefaultReader.
                if (!string.IsNullOrEmpty(Item.Key))
                {
                    var defaultReaderKey = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "DefaultFloorMap")?.LinkedObjectKey;

                    DefaultReader = !string.IsNullOrEmpty(defaultReaderKey) ? Readers.SingleOrDefault(x => x.Key == defaultReaderKey) : null;

                    if (DefaultReader != null)
                    {
                        var floorsWithDefaultReader = Floors?.Where(x => x.ObjectLinks.Any(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == DefaultReader.Key));

                        // Writes names into the current FloorMap without resetting it first.
                        foreach (FloorInfo floorInfo in floorsWithDefaultReader)
                        {
                            var floorStatus = floorInfo.ObjectLinks.SingleOrDefault(z => z.Relation == "ElevatorReader" && z.LinkedObjectKey == DefaultReader.Key)
                                ?.MetaDataBson?.FromBson<FloorStatus>();

                            int floor = floorStatus?.Floor ?? 0;

                            if (floor != 0)
                            {
                                FloorMap[floor] = floorInfo.CommonName;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                if(!IsInitialized)
                {
                    throw e;
                }
                GlobalContext.HandleException(e, nameof(ElevatorAccessLevelViewModel), nameof(LoadReaders));
            }
        }

        public void AddElevatorAccessLevelEntry()
        {
            // A new entry starts with no floors selected and no schedule key.
            ElevatorFloorEntries.Add(ElevatorFloorEntryViewModel.Create(FloorMap, new List<int>()));
        }

        public void DeleteElevatorAccessLevelEntry(ElevatorFloorEntryViewModel elevatorAccessLevelEntry)
        {
            ElevatorFloorEntries.Remove(elevatorAccessLevelEntry);
        }

        /// <summary>
        /// IsSubmitting is set first so GetErrors reports a missing name and HasErrors blocks the
        /// save. The item itself is written only when dirty. A new item, with an empty Href, is
        /// replaced by the server's copy so later link calls have a keyed item.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;
                
                if (!HasErrors && !ElevatorFloorEntries.Any(x => x.HasErrors))
                {
                    if(IsDirty)
                    {
                        if (string.IsNullOrEmpty(Href))
                        {
                            Item = await GlobalContext.Client.AddElevatorAccessLevelAsync(Folder, Item);
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateElevatorAccessLevelAsync(Item);
                        }


                        // The link is read from Item as it stands after the add or update. When a
                        // reader is set and a link exists, the old link is removed and the new one
                        // assigned even if they point to the same reader. When DefaultReader is
                        // null, any existing link is removed.
                        string defaultReaderKey = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "DefaultFloorMap")?.LinkedObjectKey;
                        if (DefaultReader != null && string.IsNullOrEmpty(defaultReaderKey))
                        {
                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, DefaultReader, "DefaultFloorMap");
                        }

                        if (DefaultReader != null && !string.IsNullOrEmpty(defaultReaderKey))
                        {
                            var previousDefaultReader = Readers.SingleOrDefault(x => x.Key == defaultReaderKey);
                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, previousDefaultReader, "DefaultFloorMap");
                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, DefaultReader, "DefaultFloorMap");
                        }
                        else if (DefaultReader == null && !string.IsNullOrEmpty(defaultReaderKey))
                        {
                            var previousDefaultReader = Readers.SingleOrDefault(x => x.Key == defaultReaderKey);
                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, previousDefaultReader, "DefaultFloorMap");
                        }
                    }
                    

                    // Rebuilt from Item's links, which describe the schedules linked before this
                    // save, because schedule links are changed only through the separate client
                    // calls below.
                    var previousElevatorFloorEntries = GetElevatorAccessLevelEntries();

                    // Entries sharing a schedule are merged into one link holding the distinct
                    // union of their selected floors: entries with {1,2} and {2,5} for schedule S
                    // give Floors [1,2,5]. An existing link is removed and re-added, a new one is
                    // only added, and keys that match no loaded schedule are skipped.
                    foreach (var elevatorFloorEntry in ElevatorFloorEntries.GroupBy(x => x.ScheduleKey))
                    {
                        var schedule = Schedules.SingleOrDefault(x => x.Key == elevatorFloorEntry.Key);
                        if (schedule != null)
                        {
                            if(previousElevatorFloorEntries.SingleOrDefault(x => x.ScheduleKey == elevatorFloorEntry.Key) != null)
                            {
                                await GlobalContext.Client.RemoveFloorScheduleAsync(Item, schedule);
                                await GlobalContext.Client.AddFloorScheduleAsync(Item, schedule, new ElevatorFloorsMeta { Floors = elevatorFloorEntry.SelectMany(x => x.FloorMap.Where(y => y.Selected).Select(z => z.Floor)).Distinct().ToArray() });
                            }
                            else
                            {
                                await GlobalContext.Client.AddFloorScheduleAsync(Item, schedule, new ElevatorFloorsMeta { Floors = elevatorFloorEntry.SelectMany(x => x.FloorMap.Where(y => y.Selected).Select(z => z.Floor)).Distinct().ToArray() });
                            }
                        }
                       
                    }
                    // Schedules that were linked before but are no longer used by any entry lose
                    // their link.
                    foreach (var previousElevatorFloorEntry in previousElevatorFloorEntries.Where(x => !ElevatorFloorEntries.Select(y => y.ScheduleKey).Contains(x.ScheduleKey)))
                    {
                        var schedule = Schedules.SingleOrDefault(x => x.Key == previousElevatorFloorEntry.ScheduleKey);
                        if (schedule != null)
                        {
                            await GlobalContext.Client.RemoveFloorScheduleAsync(Item, schedule);
                        }

                    }

                    // PreviousFloorSchedule links are cleared only when the "Always" schedule is
                    // known and no entry uses it.
                    if(Item.ObjectLinks.Any(x => x.Relation == "PreviousFloorSchedule")
                        && !string.IsNullOrEmpty(AlwaysScheduleKey)
                        && !ElevatorFloorEntries.Any(y => y.ScheduleKey == AlwaysScheduleKey))
                    {
                        await RemovePreviousFloorScheduleLink();
                    }

                    // This view's own subscription also receives the message (same folder and
                    // type) and reloads schedules, the item and readers.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ElevatorAccessLevelInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                    IsDirty = false;
                    ChangeTrackers.Clear();
                }

            }
            catch(Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ElevatorAccessLevelViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Fetches each PreviousFloorSchedule target by id and removes the link when the object is
        /// found. Errors are only reported, so Saving continues past a failure here.
        /// </summary>
        public async Task RemovePreviousFloorScheduleLink()
        {
            try
            {
                var previousFloorScheduleKeys = Item?.ObjectLinks?.Where(x => x.Relation == "PreviousFloorSchedule")?.Select(y => y.LinkedObjectKey);

                foreach (var previousFloorScheduleKey in previousFloorScheduleKeys)
                {
                    var alwaysSchedule = (await GlobalContext.Client.GetByIdsAsync(new[] { previousFloorScheduleKey }))?.FirstOrDefault();

                    if (alwaysSchedule != null)
                    {
                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, alwaysSchedule, "PreviousFloorSchedule");
                    }
                }
            }
            catch(Exception e)
            {
                GlobalContext.HandleException(e, nameof(ElevatorAccessLevelViewModel), nameof(RemovePreviousFloorScheduleLink));
            }
            
        }

        /// <summary>
        /// The incoming action is replaced by the delete logic before being handed to the base
        /// class. Item.Key is still read for the refresh message after Close.
        /// </summary>
        public override void Delete(Action action)
        {
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteElevatorAccessLevelAsync(Item);
                    Close();
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ElevatorAccessLevelInfo), ItemKey = Item.Key });
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ElevatorAccessLevelViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }
        #endregion

        /// <summary>
        /// The value is passed to the floor entries found among the change trackers so they
        /// validate too. Raising CommonName makes bound validation query GetErrors again.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                foreach (var elevatorAccessLevelEntry in ChangeTrackers.Select(x => x.KeepObject).OfType<ElevatorFloorEntryViewModel>())
                {
                    elevatorAccessLevelEntry.IsSubmitting = value;
                }
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// A null name asks about the whole object. The only error reported is an empty CommonName
        /// while submitting.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Resources.Please_enter_a_display_name };
                }
            }

            return null;
        }

        /// <summary>
        /// True exactly when the whole-object query returns an error, which Saving checks before
        /// writing anything.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
