using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// One activity log entry stored as a generic item, with each property read from and written to
    /// the wrapped generic record.
    /// </summary>
    public class ActivityLogItemViewModel : GenericBaseViewModel<GenericInfo, ActivityLogModel>
    {
        public string ScheduleKey
        {
            get => GetGenericProperty(() => ScheduleKey);
            set => SetGenericProperty(() => ScheduleKey, value);
        }

        public DateTime Date
        {
            get => GetGenericProperty(() => Date);
            set => SetGenericProperty(() => Date, value);
        }

        public string Username
        {
            get => GetGenericProperty(() => Username);
            set => SetGenericProperty(() => Username, value);
        }

        public string Text
        {
            get => GetGenericProperty(() => Text);
            set => SetGenericProperty(() => Text, value);
        }

        public ActivityLogItemViewModel(GenericInfo item = null) : base(item)
        {
        }
    }

    public class ActivityLogViewModel : DocumentViewModel<BaseInfo>
    {
        public virtual ObservableCollection<ScheduleInfo> Schedules { get; set; }

        public virtual ObservableCollection<ActivityLogItemViewModel> ActivityLogs { get; set; }
            = new ObservableCollection<ActivityLogItemViewModel>();

        public virtual string AssignedScheduleKey { get; set; }

        /// <summary>
        /// Reloads schedules only when the refresh targets this panel's folder and schedule items,
        /// so edits to schedules elsewhere update the picker here.
        /// </summary>
        protected ActivityLogViewModel(GenericInfo item) : base(item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(ScheduleInfo))
                {
                    await LoadSchedules();
                }
            });
        }

        public static new Task<ActivityLogViewModel> Create(FolderInfo folder)
        {
            // Created with a null item; the panel works on the folder's activity log items instead
            // of a single record.
            var viewModel = ViewModelSource.Create(() => new ActivityLogViewModel(null));
            viewModel.Caption = Properties.Resources.Activity_Log;
            viewModel.CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Toolbox Items/Report2_16x16.png");
            viewModel.Folder = folder;
            // Setting Caption and Folder can mark the document dirty, so the flag is cleared last
            // to open it clean.
            viewModel.IsDirty = false;
            return Task.FromResult(viewModel);
        }

        protected async override Task Initialize()
        {
            try
            {
                // Both loads run together; before initialisation their errors are rethrown, so any
                // failure lands here, is shown, and closes the panel.
                await Task.WhenAll(LoadSchedules(), LoadActivityLogs());
                // Attached after loading because LoadActivityLogs replaces the collection, and a
                // handler on the earlier empty one would never fire.
                AddCollectionChangedEventHandler(ActivityLogs);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ActivityLogViewModel), nameof(Initialize)),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadSchedules()
        {
            try
            {
                var items = await GlobalContext.GetSchedulesAsync(Folder);
                Schedules = new ObservableCollection<ScheduleInfo>(items);
            }
            catch (Exception ex)
            {
                // Rethrown during initialisation so Initialize can close the panel; later reloads
                // only log the error and keep the current schedules.
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(ActivityLogViewModel), nameof(LoadSchedules));
            }
        }

        public async Task LoadActivityLogs()
        {
            try
            {
                var items = await GlobalContext.Client.GetGenericsAsync(Folder, "ActivityLog");
                ActivityLogs = new ObservableCollection<ActivityLogItemViewModel>(items.Select(x =>
                {
                    // Every loaded entry keeps the Date that was stored with it.
                    return new ActivityLogItemViewModel(x);
                }));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;

                GlobalContext.HandleException(ex, nameof(ActivityLogViewModel), nameof(LoadActivityLogs));
            }
        }

        public void AddActivityLog()
        {
            ActivityLogs.Add(new ActivityLogItemViewModel() { Date = DateTime.Now });
        }

        public void DeleteActivityLog(ActivityLogItemViewModel activityLog)
        {
            ActivityLogs.Remove(activityLog);
        }
    }
}
