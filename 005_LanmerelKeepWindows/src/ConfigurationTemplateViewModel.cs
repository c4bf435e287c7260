/*
 * Edits a configuration template: its schedule-duration, auto-unlock-schedule and reader-holiday
 * slot arrays, plus the Engage readers connected to it. Initialize loads the template, its
 * connected readers and the folder's readers in parallel, then wraps each non-null array slot in
 * an item view model that remembers its slot index. The UI edits these Assigned collections, and
 * Saving flattens them back into fixed-length arrays by index, stores the record, then replays
 * reader assignment changes recorded in ChangeTrackers. ApplyTemplate pushes the template to each
 * assigned reader by first clearing the reader's occupied slots and then writing the template's
 * entries. The display-name error appears only once IsSubmitting is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class ConfigurationTemplateViewModel : GenericDocumentViewModel<GenericInfo, ConfigurationTemplateModel>, INotifyDataErrorInfo
    {
        /// <summary>
        /// The limits of 16, 16 and 32 match the slot ranges used by the Add methods and the array
        /// lengths built in Saving; when a flag is true, no free index is left for the Add methods
        /// to pick.
        /// </summary>
        public bool IsMaximumScheduleDurationsReached => AssignedScheduleDurations.Count() >= 16;

        public bool IsMaximumUnlockSchedulesReached => AssignedUnlockSchedules.Count() >= 16;

        public bool IsMaximumHolidayDurationsReached => AssignedHolidayDurations.Count() >= 32;
        
        #region Template Properties
        
        /// <summary>
        /// Raw slot arrays of the template, where a null element is an empty slot; Initialize reads
        /// them and Saving rebuilds them from the Assigned collections.
        /// </summary>
        public EngageScheduleDurationItem[] ScheduleDurations
        {
            get => GetGenericProperty(() => ScheduleDurations);
            set => SetGenericProperty(() => ScheduleDurations, value);
        }

        public AutoUnlockScheduleItem[] AutoUnlockSchedules
        {
            get => GetGenericProperty(() => AutoUnlockSchedules);
            set => SetGenericProperty(() => AutoUnlockSchedules, value);
        }

        public EngageReaderHolidayItem[] ReaderHolidays
        {
            get => GetGenericProperty(() => ReaderHolidays);
            set => SetGenericProperty(() => ReaderHolidays, value);
        }

        /// <summary>
        /// Readers connected to this template; each row's Item is resolved from Readers by Key, so
        /// both collections must be loaded before keys can be matched.
        /// </summary>
        public virtual ObservableCollection<ConfigurationTemplateReaderViewModel> AssignedReaders { get; set; } =
            new ObservableCollection<ConfigurationTemplateReaderViewModel>();

        /// <summary>
        /// Every reader in the folder, used only as a lookup for resolving an assigned reader's
        /// Item from its Key.
        /// </summary>
        public virtual ObservableCollection<ConfigurationTemplateReaderViewModel> Readers { get; set; } =
            new ObservableCollection<ConfigurationTemplateReaderViewModel>();

        public virtual ObservableCollection<EngageScheduleDurationItemViewModel> AssignedScheduleDurations { get; set; } =
            new ObservableCollection<EngageScheduleDurationItemViewModel>();

        public virtual ObservableCollection<EngageUnlockScheduleItemViewModel> AssignedUnlockSchedules { get; set; } =
            new ObservableCollection<EngageUnlockScheduleItemViewModel>();

        public virtual ObservableCollection<EngageHolidayItemViewModel> AssignedHolidayDurations { get; set; } =
            new ObservableCollection<EngageHolidayItemViewModel>();
        
        #endregion
        
        /// <summary>
        /// Instances are built through Create, where ViewModelSource makes a DevExpress POCO
        /// subclass in which the virtual properties raise change notifications.
        /// </summary>
        protected ConfigurationTemplateViewModel(GenericInfo item) : base(item) { }

        /// <summary>
        /// A null configurationTemplate gives a new, unsaved template whose caption falls back to
        /// the default name; no asynchronous work happens, so the returned task is already
        /// complete.
        /// </summary>
        public static Task<ConfigurationTemplateViewModel> Create(FolderInfo folder, GenericInfo configurationTemplate = null)
        {
            var timeLock = ViewModelSource
                .Create<ConfigurationTemplateViewModel>(() => new ConfigurationTemplateViewModel(configurationTemplate));
            timeLock.Caption = timeLock.CommonName ?? Resources.New_Configuration_Template;
            timeLock.CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/blueprint.png"));
            timeLock.Folder = folder;

            return Task.FromResult(timeLock);
        }

        protected override async Task Initialize()
        {
            try
            {
                // The three loads run concurrently; the two reader loaders rethrow while
                // IsInitialized is false, so a failure lands in the catch below and closes the
                // document.
                await Task.WhenAll(LoadItem(), LoadAssignedReaders(), LoadReaders());

                // Each wrapper's index is the element's position in the original array, so empty
                // slots are preserved: for [a, null, b] the wrappers get indexes 0 and 2, and
                // Saving puts them back in slots 0 and 2.
                AssignedScheduleDurations = ScheduleDurations != null
                    ? new ObservableCollection<EngageScheduleDurationItemViewModel>(
                        ScheduleDurations.Where(x => x != null)
                            .Select(x => new EngageScheduleDurationItemViewModel(ScheduleDurations.ToList().IndexOf(x),
                                x)))
                    : new ObservableCollection<EngageScheduleDurationItemViewModel>();

                AssignedUnlockSchedules = AutoUnlockSchedules != null
                    ? new ObservableCollection<EngageUnlockScheduleItemViewModel>(
                        AutoUnlockSchedules.Where(x => x != null)
                            .Select(x => new EngageUnlockScheduleItemViewModel(AutoUnlockSchedules.ToList().IndexOf(x),
                                x)))
                    : new ObservableCollection<EngageUnlockScheduleItemViewModel>();

                AssignedHolidayDurations = ReaderHolidays != null
                    ? new ObservableCollection<EngageHolidayItemViewModel>(
                        ReaderHolidays.Where(x => x != null)
                            .Select(x => new EngageHolidayItemViewModel(ReaderHolidays.ToList().IndexOf(x), x)))
                    : new ObservableCollection<EngageHolidayItemViewModel>();
                
                // Handlers are attached only after the collections above are replaced, because the
                // empty instances created by the initializers are discarded and would never report
                // edits.
                AddCollectionChangedEventHandler(AssignedReaders);
                AddCollectionChangedEventHandler(AssignedScheduleDurations);
                AddCollectionChangedEventHandler(AssignedUnlockSchedules);
                AddCollectionChangedEventHandler(AssignedHolidayDurations);

                // The limit flags depend on the newly assigned collections, so bindings are told
                // to re-read them.
                RaisePropertyChanged(() => IsMaximumScheduleDurationsReached);
                RaisePropertyChanged(() => IsMaximumUnlockSchedulesReached);
                RaisePropertyChanged(() => IsMaximumHolidayDurationsReached);
            }
            catch (Exception exception)
            {
                // A failed load shows the handled error and closes the document instead of leaving
                // it half loaded.
                DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(ConfigurationTemplateViewModel),
                    nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Readers is only a lookup list, so replacing it (in LoadReaders, also called from
        /// ApplyTemplate) bypasses the base handling that every other property goes through.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Readers))
            {
                base.OnPropertyChanged(sender, e);
            }
            
            if (e.PropertyName == nameof(CommonName))
            {
                // A blank or whitespace name falls back to the default caption.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Configuration_Template;
            }
        }

        /// <summary>
        /// Receives both collection changes and property changes of items. When a reader row's Key
        /// changes, its Item is looked up in Readers (null if no match; SingleOrDefault throws if
        /// two readers share the key), and its derived schedule, unlock and holiday views are
        /// refreshed.
        /// </summary>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            if (e is PropertyChangedEventArgs eventArgs)
            {
                if (sender is ConfigurationTemplateReaderViewModel reader)
                {
                    if (eventArgs.PropertyName == nameof(ConfigurationTemplateReaderViewModel.Key))
                    {
                        reader.Item = Readers.SingleOrDefault(x => x.Key == reader.Key)?.Item;
                        reader.RaisePropertyChanged("ScheduleDurations");
                        reader.RaisePropertyChanged("UnlockSchedules");
                        reader.RaisePropertyChanged("Holidays");
                    }

                    // A Key change itself falls through to the base handler, while the Item and
                    // derived-view notifications it triggers stop here, including those raised
                    // just above, so they do not reach the base handling.
                    if (eventArgs.PropertyName is nameof(ConfigurationTemplateReaderViewModel.Item)
                        or nameof(ConfigurationTemplateReaderViewModel.PreviousItem)
                        or nameof(ConfigurationTemplateReaderViewModel.ScheduleDurations)
                        or nameof(ConfigurationTemplateReaderViewModel.UnlockSchedules)
                        or nameof(ConfigurationTemplateReaderViewModel.Holidays))
                    {
                        return;
                    }
                }
            }

            // Any other change may have added or removed items, so the limit flags are refreshed
            // before the base handling runs.
            RaisePropertyChanged(() => IsMaximumScheduleDurationsReached);
            RaisePropertyChanged(() => IsMaximumUnlockSchedulesReached);
            RaisePropertyChanged(() => IsMaximumHolidayDurationsReached);

            base.CollectionChanged(sender, e);
        }
        
        /// <summary>
        /// Only a saved template (non-null Key) has connected readers; a new one keeps the empty
        /// collection. Rows are sorted by reader name.
        /// </summary>
        private async Task LoadAssignedReaders()
        {
            try
            {
                if (Item.Key != null)
                {
                    var assignedObjects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "EngageReader");

                    AssignedReaders = new ObservableCollection<ConfigurationTemplateReaderViewModel>(assignedObjects
                        .OfType<EngageReaderInfo>().OrderBy(x => x.CommonName)
                        .Select(x => new ConfigurationTemplateReaderViewModel(x)));
                }
            }
            catch (Exception exception)
            {
                // During initialization the error is rethrown so Initialize closes the document;
                // afterwards it is only passed to HandleException.
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(GatewayViewModel), nameof(LoadAssignedReaders));
            }
        }
        
        /// <summary>
        /// Without read permission on Engage readers, Readers keeps its previous contents (empty at
        /// first), so Key lookups in CollectionChanged and ApplyTemplate resolve to a null Item.
        /// </summary>
        public async Task LoadReaders()
        {
            try
            {
                if(GlobalContext.HasReadPermission("EngageReader"))
                {
                    var response = await GlobalContext.Client.GetEngageReadersAsync(Folder);
                    Readers = new ObservableCollection<ConfigurationTemplateReaderViewModel>(response.Select(x => new ConfigurationTemplateReaderViewModel(x)));
                }
            }
            catch (Exception exception)
            {
                if (!IsInitialized)
                {
                    throw exception;
                }

                GlobalContext.HandleException(exception, nameof(GatewayViewModel), nameof(LoadReaders));
            }
        }
        
        /// <summary>
        /// The new row has no reader yet; choosing one sets its Key, which CollectionChanged
        /// resolves into an Item.
        /// </summary>
        public void AddReader()
        {
            AssignedReaders.Add(new ConfigurationTemplateReaderViewModel(null));
        }

        public void DeleteReader(ConfigurationTemplateReaderViewModel reader)
        {
            AssignedReaders.Remove(reader);
        }

        /// <summary>
        /// Takes the lowest unused slot 0–15: with indexes {0, 1, 3} in use it picks 2. First
        /// throws when all 16 are taken. Slots 0 to index-1 are all in use, so Count is at least
        /// index and Insert is valid; in a collection kept in index order the new row lands in
        /// order.
        /// </summary>
        public void AddScheduleDuration()
        {
            var index = Enumerable.Range(0, 16).Except(AssignedScheduleDurations.Select(x => x.Index)).First();

            AssignedScheduleDurations.Insert(index, new EngageScheduleDurationItemViewModel(index, null));
        }

        public void DeleteScheduleDuration(EngageScheduleDurationItemViewModel scheduleDuration)
        {
            AssignedScheduleDurations.Remove(scheduleDuration);
        }

        public void AddUnlockSchedule()
        {
            // Same lowest-free-slot rule as schedule durations, but the row is appended, so list
            // order may differ from slot order; Saving places items by Index, not position.
            var index = Enumerable.Range(0, 16).Except(AssignedUnlockSchedules.Select(x => x.Index)).First();

            AssignedUnlockSchedules.Add(new EngageUnlockScheduleItemViewModel(index, null));
        }

        public void DeleteUnlockSchedule(EngageUnlockScheduleItemViewModel scheduleDuration)
        {
            AssignedUnlockSchedules.Remove(scheduleDuration);
        }

        public void AddHolidayDuration()
        {
            // Picks the lowest free slot in 0–31.
            var index = Enumerable.Range(0, 32).Except(AssignedHolidayDurations.Select(x => x.Index)).First();

            AssignedHolidayDurations.Add(new EngageHolidayItemViewModel(index, null));
        }

        public void DeleteHolidayDuration(EngageHolidayItemViewModel holidayDuration)
        {
            AssignedHolidayDurations.Remove(holidayDuration);
        }

        /// <summary>
        /// Toggles all seven days: if any day is unchecked, all become checked; if all are already
        /// checked, all are cleared. For example, Monday through Friday checked gives all seven
        /// checked.
        /// </summary>
        public void CheckAllDays(ViewModel schedule)
        {
            if (schedule is EngageScheduleDurationItemViewModel durationItemViewModel)
            {
                var allDays = !durationItemViewModel.Sunday || !durationItemViewModel.Monday ||
                              !durationItemViewModel.Tuesday || !durationItemViewModel.Wednesday ||
                              !durationItemViewModel.Thursday || !durationItemViewModel.Friday ||
                              !durationItemViewModel.Saturday;

                durationItemViewModel.Sunday = durationItemViewModel.Monday = durationItemViewModel.Tuesday =
                    durationItemViewModel.Wednesday = durationItemViewModel.Thursday = durationItemViewModel.Friday =
                        durationItemViewModel.Saturday = allDays;
            }

            if (schedule is EngageUnlockScheduleItemViewModel unlockItemViewModel)
            {
                var allDays = !unlockItemViewModel.Sunday || !unlockItemViewModel.Monday ||
                              !unlockItemViewModel.Tuesday || !unlockItemViewModel.Wednesday ||
                              !unlockItemViewModel.Thursday || !unlockItemViewModel.Friday ||
                              !unlockItemViewModel.Saturday;

                unlockItemViewModel.Sunday = unlockItemViewModel.Monday = unlockItemViewModel.Tuesday =
                    unlockItemViewModel.Wednesday = unlockItemViewModel.Thursday = unlockItemViewModel.Friday =
                        unlockItemViewModel.Saturday = allDays;
            }
        }
        
        /// <summary>
        /// Marking the tracked readers as submitting makes their validation errors show before the
        /// check below.
        /// </summary>
        public async Task ApplyTemplate()
        {
            foreach (var reader in ChangeTrackers.Select(x => x.KeepObject).OfType<ConfigurationTemplateReaderViewModel>())
            {
                reader.IsSubmitting = true;
            }
            
            // Proceeds only when no assigned reader has errors and the user answers Yes.
            if (AssignedReaders.Any(x => x.HasErrors) != true && DXMessageBox.Show(Resources.This_will_overwrite_your_engage_reader_configuration_Are_you_sure_you_want_to_continue, Resources.Apply_Template, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK) == MessageBoxResult.Yes)
            {
                // First phase, per reader with a resolved EngageReaderInfo: each occupied schedule
                // slot is written with null, and the occupied unlock-schedule and holiday slots
                // are deleted, except on TimeLock readers. All readers and slots run concurrently.
                await Task.WhenAll(AssignedReaders.Select(x => x.Item).OfType<EngageReaderInfo>().Select(x => Task.WhenAll(
                        x.ScheduleDurations.Where(y => y != null).Select(y => GlobalContext.Client.UpdateEngageReadeScheduleAsync(x, x.ScheduleDurations.ToList().IndexOf(y), null))
                            .Concat(x.AutoUnlockSchedules.Where(y => y != null && x.EngageLockType != EngageLockTypes.TimeLock).Select(y => GlobalContext.Client.DeleteAutoUnlockScheduleAsync(x, x.AutoUnlockSchedules.ToList().IndexOf(y))))
                            .Concat(x.ReaderHolidays.Where(y => y != null && x.EngageLockType != EngageLockTypes.TimeLock).Select(y => GlobalContext.Client.DeleteEngageReaderHolidayAsync(x, x.ReaderHolidays.ToList().IndexOf(y)))))));
                // Second phase, run only after every clear has finished: the template's in-memory
                // entries (not the saved arrays) are written to each reader at their slot indexes.
                // Unlock schedules and holidays are again skipped for TimeLock readers.
                await Task.WhenAll(AssignedReaders.Select(x => x.Item).OfType<EngageReaderInfo>()
                    .Select(x => Task.WhenAll(
                        AssignedScheduleDurations.Where(y => y != null)
                            .Select(y => GlobalContext.Client.UpdateEngageReadeScheduleAsync(x, y.Index, y.Item))
                            .Concat(AssignedUnlockSchedules
                                .Where(y => y != null && x.EngageLockType != EngageLockTypes.TimeLock).Select(y =>
                                    GlobalContext.Client.UpdateAutoUnlockScheduleAsync(x, y.Index, y.Item)))
                            .Concat(AssignedHolidayDurations
                                .Where(y => y != null && x.EngageLockType != EngageLockTypes.TimeLock).Select(y =>
                                    GlobalContext.Client.UpdateEngageReaderHolidayAsync(x, y.Index, y.Item))))));

                // Reload the folder's readers and re-resolve each row's Item so the rows show the
                // values just written.
                await LoadReaders();

                foreach (var assignedReader in AssignedReaders)
                {
                    assignedReader.Item = Readers.SingleOrDefault(x => x.Key == assignedReader.Key)?.Item;
                    assignedReader.RaisePropertyChanged("ScheduleDurations");
                    assignedReader.RaisePropertyChanged("UnlockSchedules");
                    assignedReader.RaisePropertyChanged("Holidays");
                }
            }
        }

        public override async Task Saving()
        {
            try
            {
                // Setting IsSubmitting turns on the display-name check and the tracked readers'
                // validation before the checks below.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    if (!AssignedReaders.Any(x => x.HasErrors))
                    {
                        if (IsDirty)
                        {
                            // Arrays are rebuilt at full length by slot: with assigned indexes 0
                            // and 2 the result is [a, null, b, null, …] of 16 elements.
                            // SingleOrDefault throws if two items share an index.
                            ScheduleDurations = Enumerable.Range(0, 16)
                                .Select(x => AssignedScheduleDurations.SingleOrDefault(y => y.Index == x)?.Item)
                                .ToArray();

                            AutoUnlockSchedules = Enumerable.Range(0, 16)
                                .Select(x => AssignedUnlockSchedules.SingleOrDefault(y => y.Index == x)?.Item)
                                .ToArray();

                            ReaderHolidays = Enumerable.Range(0, 32)
                                .Select(x => AssignedHolidayDurations.SingleOrDefault(y => y.Index == x)?.Item)
                                .ToArray();

                            // A new template is added with its type name and a "{}" default for
                            // Values; the returned Item carries the new key, which the reader
                            // assignments below need.
                            if (Key == null)
                            {
                                Item.TypeName = "ConfigurationTemplate";

                                if (Item.Values == null)
                                {
                                    Item.Values = "{}";
                                }

                                Item = await GlobalContext.Client.AddGenericAsync(Folder, Item);
                            }
                            else
                            {
                                await GlobalContext.Client.UpdateGenericAsync(Item, false);
                            }
                        }


                        // Reader assignment changes are saved even when the template itself was
                        // not dirty. The loop walks a copy because each tracker is removed inside
                        // it.
                        foreach (var changeTracker in ChangeTrackers.ToList())
                        {
                            var viewModel = changeTracker.KeepObject;
                            if (viewModel is ConfigurationTemplateReaderViewModel reader)
                            {
                                switch (changeTracker.ChangeType)
                                {
                                    // Add connects the new reader; Update disconnects PreviousItem
                                    // and connects the new Item; Delete disconnects the row's
                                    // Item.
                                    case ChangeType.Add:
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, reader.Item, "EngageReader");
                                        break;
                                    case ChangeType.Update:
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, reader.PreviousItem, "EngageReader");
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, reader.Item, "EngageReader");
                                        break;
                                    case ChangeType.Delete:
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, reader.Item, "EngageReader");
                                        break;
                                }
                                reader.PreviousItem = null;
                            }

                            ChangeTrackers.Remove(changeTracker);
                        }

                        // Tells other views showing this folder's configuration templates to
                        // refresh, with the key and name of the saved item.
                        Messenger.Default.Send(new RefreshRequired
                        {
                            FolderKey = Folder.Key, ForType = typeof(GenericInfo), GenericTypeName = "ConfigurationTemplate",
                            ItemKey = Item.Key, CommonName = Item.CommonName
                        });

                        ChangeTrackers.Clear();

                        IsDirty = false;
                    }
                }
            }
            catch (Exception exception)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(exception, nameof(ConfigurationTemplateViewModel), nameof(Saving)),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        
        /// <summary>
        /// The caller's action is replaced by one that deletes the record, broadcasts a refresh for
        /// its folder, and closes the document; that action is what base.Delete receives.
        /// </summary>
        public override void Delete(Action action = null)
        {
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteGenericAsync(Item);

                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key, ForType = typeof(GenericInfo), GenericTypeName = "ConfigurationTemplate",
                        ItemKey = Item.Key
                    });

                    Close();
                }
                catch (Exception exception)
                {
                    DXMessageBox.Show(
                        GlobalContext.HandleException(exception, nameof(ConfigurationTemplateViewModel),
                            nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }

        #region Validation

        /// <summary>
        /// Backs the validation switch: errors are reported only after a save or apply attempt.
        /// </summary>
        private bool isSubmitting;
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Raising CommonName makes bindings query GetErrors again, so the name error
                // appears or clears with the switch.
                RaisePropertyChanged(() => CommonName);
                // Only readers with tracked changes get the flag, not every assigned reader.
                foreach (var reader in ChangeTrackers.Select(x => x.KeepObject).OfType<ConfigurationTemplateReaderViewModel>())
                {
                    reader.IsSubmitting = value;
                }
            }
        }

        /// <summary>
        /// The name is the only rule: it applies to a null (whole-object) query or to CommonName,
        /// and only while submitting. Null means no errors, which HasErrors relies on.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if ((propertyName == null || propertyName == nameof(CommonName)) && IsSubmitting && string.IsNullOrEmpty(CommonName))
            {
                return new[] { Resources.Please_enter_a_display_name };
            }

            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName) =>
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

        #endregion

    }
}
