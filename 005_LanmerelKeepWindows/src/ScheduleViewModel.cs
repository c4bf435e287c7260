/*
 * Edits one schedule document: its name, an optional one-off date and up to twelve duration rows.
 * Initialize finds the parent instance, loads the item and holiday data, and wraps each duration
 * in its own view model. Holiday data comes in one of two forms, chosen by IsHolidayUpdated: a
 * list of holidays, or a holiday types configuration. The constructor subscribes to
 * RefreshRequired messages for this folder or its parent instance and reloads the affected data.
 * Saving writes the durations back and broadcasts a refresh. Delete first searches for triggers
 * and access levels that use the schedule.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Docking.Platform;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;

namespace Lanmerel.Keep.Windows
{
    public class ScheduleViewModel : DocumentViewModel<ScheduleInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting, which turns on the empty-name validation error in
        /// GetErrors.
        /// </summary>
        bool isSubmitting;

        public bool IsAlways
        {
            get => GetItemProperty(() => IsAlways);
            set => SetItemProperty(() => IsAlways, value);
        }

        /// <summary>
        /// For a folder that is itself an instance, the global flag decides. Otherwise the parent
        /// instance's Holiday2OptIn decides, and the result is false when no parent instance was
        /// found.
        /// </summary>
        public bool IsHolidayUpdated => Folder is InstanceInfo
            ? GlobalContext.IsHolidayUpdated
            : InstanceForFolder?.Holiday2OptIn ?? false;

        public InstanceInfo InstanceForFolder { get; set; }


        public DateTime? OneOffDate
        {
            get 
            {
                var oneOffDate = GetItemProperty(() => OneOffDate);
                // SpecifyKind only relabels the Kind and never shifts the clock time: a stored
                // 14:00 is returned as 14:00 Local.
                return oneOffDate.HasValue ? DateTime.SpecifyKind(oneOffDate.Value, DateTimeKind.Local) : (DateTime?)null;
            }

            set 
            {
                // Stored with Kind Utc but the same clock value, so 14:00 Local is written as
                // 14:00 Utc. The item is written directly, so the change event is raised by hand.
                Item.OneOffDate = value == null ? value : DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
                RaisePropertyChanged(() => OneOffDate);
            }
        }

        public virtual ObservableCollection<HolidayInfo> Holidays { get; set; }

        public virtual HolidayTypesConfiguration Configuration { get; set; }
        public virtual ObservableCollection<ScheduleDurationViewModel> ScheduleDurationViewModels { get; set; } = 
            new ObservableCollection<ScheduleDurationViewModel>();

        /// <summary>
        /// True at 12 or more rows. CollectionChanged raises it again after every add or remove.
        /// </summary>
        public bool IsMaximumScheduleDurationsReached => ScheduleDurationViewModels.Count() >= 12;
        /// <summary>
        /// While true, duration collection changes are not passed to the base handler, so renaming
        /// holiday types is not recorded as an edit.
        /// </summary>
        public bool UpdatingConfigurationNames { get; set; }
        public ItemAssociationsViewModel ItemAssociationsViewModel { get; set; }

        protected ScheduleViewModel(ScheduleInfo item) : base(item)
        {
            // Messages for this schedule's own folder and for its parent instance are handled
            // separately. The same message can match both only if the two keys are equal.
            Messenger.Default.Register<RefreshRequired>(this,
                async x =>
                {
                    if (x.FolderKey == Folder.Key)
                    {
                        if (x.ForType == typeof(InstanceInfo))
                        {
                            // refresh holiday from for current folder
                            try
                            {
                                // The folder is fetched again because its holiday opt-in may have
                                // changed. Initialize then rebuilds every duration row.
                                var folders = await GlobalContext.Client.GetByIdsAsync(x.FolderKey);
                                Folder = folders.FirstOrDefault() as FolderInfo;
                                RaisePropertyChanged(() => IsHolidayUpdated);
                                await Initialize();
                            }
                            catch (Exception ex)
                            {
                                GlobalContext.HandleException(ex, nameof(ScheduleViewModel), nameof(RefreshRequired));
                            }
                        }

                        if (x.ForType == typeof(HolidayInfo))
                        {
                            // refresh from holiday for active folder
                            var wasDirty = IsDirty || ChangeTrackers.Any();
                            await LoadHolidays();
                            // Reloading holidays alone is not an edit by the operator, so when no
                            // unsaved edits exist the dirty flag and change trackers are reset.
                            if (!wasDirty)
                            {
                                IsDirty = false;
                                ChangeTrackers.Clear();
                            }
                        }

                        if (x.ForType == typeof(HolidayTypesConfiguration))
                        {
                            // refresh from holiday for active folder
                            await LoadHolidays();
                            // Each duration row takes the new type names from Configuration, which
                            // LoadHolidays has just replaced.
                            UpdatingConfigurationNames = true;
                            foreach (var schedule in ScheduleDurationViewModels)
                            {
                                schedule.UpdateTypeNames(Configuration);
                            }
                            UpdatingConfigurationNames = false;
                        }
                    }

                    if (x.FolderKey == InstanceForFolder?.Key)
                    {
                        //refresh holiday from for parent folder 
                        if (x.ForType == typeof(InstanceInfo))
                        {
                            try
                            {
                                var instances = await GlobalContext.Client.GetByIdsAsync(x.FolderKey);
                                InstanceForFolder = instances.FirstOrDefault() as InstanceInfo;
                                RaisePropertyChanged(() => IsHolidayUpdated);
                                await Initialize();
                            }
                            catch (Exception ex)
                            {
                                GlobalContext.HandleException(ex, nameof(ScheduleViewModel), nameof(RefreshRequired));
                            }

                        }


                        // The parent instance owns the holiday types configuration, so changes
                        // made there rename the types shown here.
                        if (x.ForType == typeof(HolidayTypesConfiguration))
                        {
                            await LoadHolidays();
                            UpdatingConfigurationNames = true;
                            foreach (var schedule in ScheduleDurationViewModels)
                            {
                                schedule.UpdateTypeNames(Configuration);
                            }
                            UpdatingConfigurationNames = false;
                        }
                    }
                });
        }
        /// <summary>
        /// Uses the DevExpress POCO factory so that the virtual properties raise change
        /// notifications. Folder is assigned after construction and must be set before Initialize
        /// runs, because Initialize reads it. The task is already complete when it is returned.
        /// </summary>
        public static Task<ScheduleViewModel> Create(FolderInfo folder, ScheduleInfo schedule = null)
        {
            var vm = ViewModelSource.Create(() => new ScheduleViewModel(schedule));
            vm.Caption = vm.CommonName ?? Properties.Resources.New_Schedule;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Scheduling/Calendar_16x16.png");
            vm.Folder = folder;
            return Task.FromResult(vm);
        }

        protected override async Task Initialize()
        {
            try
            {
                // This looks up the instance of the schedule's own Folder.
                // IsHolidayUpdated is raised straight away because it depends on the result.
                InstanceForFolder = Folder is InstanceInfo ? null : await GlobalContext.GetInstanceForFolder(Folder);
                RaisePropertyChanged(() => IsHolidayUpdated);
                // The item and the holiday data load at the same time. Both must finish before the
                // rows are built, because the rows need Item.ScheduleDurations and Configuration.
                await Task.WhenAll(LoadItem(), LoadHolidays());
                ScheduleDurationViewModels = new ObservableCollection<ScheduleDurationViewModel>(Item.ScheduleDurations.Select(x => new ScheduleDurationViewModel(Configuration, x, IsHolidayUpdated)));
                foreach (var scheduleDurationViewModel in ScheduleDurationViewModels)
                {
                    // Clears any holiday key that does not match a loaded holiday. When Holidays
                    // is null, every row's Holiday becomes null.
                    scheduleDurationViewModel.Holiday = Holidays?.SingleOrDefault(x => x.Key == scheduleDurationViewModel.Holiday)?.Key;
                }
                AddCollectionChangedEventHandler(ScheduleDurationViewModels);
                RaisePropertyChanged(() => IsMaximumScheduleDurationsReached);
                // Loading is not an edit, so the dirty flag is reset last.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                // Any load failure, including one rethrown from LoadHolidays, is shown to the
                // operator and the document is closed.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ScheduleViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadHolidays()
        {
            try
            {
                // In the old holiday mode only the holiday list is loaded and Configuration is
                // left as it was. In the updated mode only Configuration is loaded.
                if (!IsHolidayUpdated)
                {
                    var holidays = await GlobalContext.GetHolidaysAsync(Folder);
                    Holidays = new ObservableCollection<HolidayInfo>(holidays);
                    return;
                }

                // For an instance folder, the lookup starts from Folder. For other folders, it
                // starts from the parent instance found during Initialize.
                Configuration = Folder is InstanceInfo
                    ? await GlobalContext.Client.GetHolidayTypesConfigurationAsync(await GlobalContext.GetInstanceForFolder(Folder))
                    : await GlobalContext.Client.GetHolidayTypesConfigurationAsync(await GlobalContext.GetInstanceForFolder(InstanceForFolder));
            }
            catch (Exception ex)
            {
                // Before initialization finishes, the error goes up to Initialize, which shows it
                // and closes the document. Later refreshes only log it.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ScheduleViewModel), nameof(LoadHolidays));
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to these four display-only properties are not passed to the base handler.
            if (e.PropertyName != nameof(Holidays) && e.PropertyName != nameof(IsMaximumScheduleDurationsReached) && e.PropertyName != nameof(UpdatingConfigurationNames) && e.PropertyName != nameof(IsHolidayUpdated))
                base.OnPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CommonName))
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Schedule;
        }

        protected override void CollectionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsMaximumScheduleDurationsReached);
            if (!UpdatingConfigurationNames)
            {
                base.CollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// A null item gives a new, empty duration row. The view model does not stop the row count
        /// here from passing twelve; IsMaximumScheduleDurationsReached only reports it.
        /// </summary>
        public void AddDuration()
        {
            ScheduleDurationViewModels.Add(new ScheduleDurationViewModel(Configuration, null, IsHolidayUpdated));
        }

        public void DeleteDuration(ScheduleDurationViewModel scheduleDuration)
        {
            ScheduleDurationViewModels.Remove(scheduleDuration);
        }

        public void CheckAllDays(ScheduleDurationViewModel scheduleDuration)
        {
            // Works as a toggle. If any day is unchecked, all seven become checked; if all are
            // checked, all become unchecked. For example, with only Monday off, every day ends up
            // true.
            scheduleDuration.Sunday = scheduleDuration.Monday = scheduleDuration.Tuesday = scheduleDuration.Wednesday = scheduleDuration.Thursday = scheduleDuration.Friday = scheduleDuration.Saturday = !scheduleDuration.Sunday || !scheduleDuration.Monday || !scheduleDuration.Tuesday || !scheduleDuration.Wednesday || !scheduleDuration.Thursday || !scheduleDuration.Friday || !scheduleDuration.Saturday;
        }

        public override async Task Saving()
        {
            try
            {
                // Setting this first makes GetErrors report an empty name, so HasErrors can block
                // the save.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    // Each row writes its edits into a duration object, and the array replaces the
                    // item's durations.
                    var locks = ScheduleDurationViewModels.Select(x => x.SetItem()).ToArray();
                    Item.ScheduleDurations = locks;
                    // An empty Href marks a schedule that was never saved. The add call returns
                    // the stored item, which supplies the Key used in the refresh message.
                    if (string.IsNullOrEmpty(Href))
                        Item = await GlobalContext.Client.AddScheduleAsync(Folder, Item);
                    else
                        await GlobalContext.Client.UpdateScheduleAsync(Item);

                    IsDirty = false;
                    // Tells other views showing this folder to reload the schedule under its new
                    // name.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ScheduleInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                    ChangeTrackers.Clear();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ScheduleViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override async void Delete(Action action)
        {
            // The action passed in is replaced with one that deletes on the server, broadcasts a
            // refresh and closes the document. Failures are shown in a message box.
            action = new Action(
                async () =>
                {
                    try
                    {
                        await GlobalContext.Client.DeleteScheduleAsync(Item);
                        Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ScheduleInfo), ItemKey = Item.Key });
                        Close();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ScheduleViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                });

            // Finds triggers that link this schedule and access levels that use it. ObjectId.Parse
            // throws if the key is not a valid ObjectId, and that error is then shown to the
            // operator. Triggers are listed before access levels because false
            // sorts before true.
            try
            {
            var associations = new ObservableCollection<InfoViewModel<BaseInfo>>(
                (await GlobalContext.Client.SearchAsync(Folder, new BsonDocument
                {
                    {
                        "$or", new BsonArray
                        {
                            new BsonDocument
                            {
                                { "$and", new BsonArray{ new BsonDocument { { "_t", "HgTrigger" } }, new BsonDocument { { "ObjectLinks.LinkedObjectId", ObjectId.Parse(Item.Key) } } } }
                            },
                            new BsonDocument
                            {
                                { "$and", new BsonArray{ new BsonDocument { { "_t", "AccessLevel" } }, new BsonDocument { { "AccessLevelEntries.ScheduleId", ObjectId.Parse(Item.Key) } } } }
                            }

                        }
                    }
                }.ToJson())).OrderBy(x => x is AccessLevelInfo).Select(x => new InfoViewModel<BaseInfo>(x)));

            // When something still uses the schedule, a dialog lists it and gets the delete
            // action. IsDeleting is reset only by the dialog's cancel callback.
            if (associations.Any())
            {
                IsDeleting = true;
                ItemAssociationsViewModel = ItemAssociationsViewModel.ShowDialog(associations, action, () => { IsDeleting = false; });
            }
            else
            {
                base.Delete(action);
            }
            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError(nameof(ScheduleViewModel), nameof(Delete), ex);
            }

        }

        public override void Close()
        {
            // The document closes only when CanClose allows it.
            if (CanClose())
            {
                base.Close();
            }
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                // CommonName is raised as well so that bindings check its validation error again.
                RaisePropertyChanged(() => IsSubmitting); RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// A null propertyName asks for entity-level errors, and HasErrors uses this. The only
        /// error is the display-name message, reported once a save has started with an empty name;
        /// otherwise null means no errors.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new string[] { Lanmerel.Keep.Windows.Properties.Resources.Please_enter_a_display_name };
                }
            }
            return null;
        }
        public bool HasErrors => GetErrors(null) != null;
        /// <summary>
        /// Part of INotifyDataErrorInfo, and raised through RaiseErrorsChanged.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
