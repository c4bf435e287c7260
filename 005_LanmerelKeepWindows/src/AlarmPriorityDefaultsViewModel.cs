/*
 * Edits the alarm priority defaults of one folder as a list of row view models shown in the right
 * panel. Initialize loads the list from GlobalContext and then registers a collection-changed
 * handler on it. Saving reads ChangeTrackers and, when no tracked row has errors, sends each add,
 * update or delete to the client in turn, then marks the document clean and sends RefreshRequired
 * for the folder. Submission mode is pushed down to tracked rows so their validation shows.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class AlarmPriorityDefaultsViewModel : DocumentViewModel<BaseInfo>
    {
        bool isSubmitting;

        /// <summary>
        /// Appending the folder key gives each folder its own document key.
        /// </summary>
        public override string Key => "AlarmPriorityDefaultsViewModel" + Folder.Key;

        public static Task<AlarmPriorityDefaultsViewModel> Create(FolderInfo folder)
        {
            var vm = ViewModelSource.Create<AlarmPriorityDefaultsViewModel>();
            vm.Folder = folder;
            vm.Caption = Resources.Alarm_Priority_Defaults;
            vm.CaptionImage = DXImageHelper.GetImageSource("Images/Conditional Formatting/ConditionalFormatting_16x16.png");
            vm.TargetName = PanelRightHostKey;

            return Task.FromResult(vm);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadAlarmPriorityDefaults();
                // The handler is added after loading because loading replaces the collection; a
                // handler added earlier would be on the discarded list.
                AddCollectionChangedEventHandler(AlarmPriorityDefaults);
            }
            catch (Exception ex)
            {
                // A failed first load is shown to the user and the document is closed.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "AlarmPriorityDefaultsViewModel", "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        private async Task LoadAlarmPriorityDefaults()
        {
            try
            {
                AlarmPriorityDefaults = await GlobalContext.GetAlarmPriorityDefaults(Folder);
            }
            catch (Exception ex)
            {
                // During the first load the error is rethrown so Initialize can report it and
                // close; after that it is only handled, and the current list is kept.
                if (!IsInitialized)
                {
                    throw;
                }
                GlobalContext.HandleException(ex, "AlarmPriorityDefaultsViewModel", "LoadAlarmPriorityDefaults");
            }
        }

        public void AddAlarmPriorityDefault()
        {
            // New rows carry the same type name that Saving later uses in RefreshRequired.
            AlarmPriorityDefaults.Add(new AlarmPriorityDefaultItemViewModel { TypeName = "AlarmPriorityDefault" });
        }

        public void DeleteAlarmPriorityDefault(AlarmPriorityDefaultItemViewModel alarmPriorityDefault)
        {
            AlarmPriorityDefaults.Remove(alarmPriorityDefault);
        }

        public override async Task Saving()
        {
            try
            {
                // This also sets IsSubmitting on every tracked row, so the HasErrors check below
                // only finds errors on rows that are in ChangeTrackers.
                IsSubmitting = true;
                if (!AlarmPriorityDefaults.Any(x => x.HasErrors))
                {
                    // A copy is iterated because trackers are removed from the live list inside
                    // the loop.
                    foreach (var tracker in ChangeTrackers.ToList())
                    {
                        var item = ((AlarmPriorityDefaultItemViewModel)(object)tracker.KeepObject).Item;
                        if (tracker.ChangeType == ChangeType.Add)
                        {
                            var itemViewModel = (AlarmPriorityDefaultItemViewModel)(object)tracker.KeepObject;
                            // For an add, the item returned by the server replaces the row's Item.
                            itemViewModel.Item = await GlobalContext.Client.AddGenericAsync(Folder, item);
                        }
                        else if (tracker.ChangeType == ChangeType.Update)
                        {
                            await GlobalContext.Client.UpdateGenericAsync(((AlarmPriorityDefaultItemViewModel)(object)tracker.KeepObject).Item, false);
                        }
                        else if (tracker.ChangeType == ChangeType.Delete)
                        {
                            await GlobalContext.Client.DeleteGenericAsync(item);
                        }

                        ChangeTrackers.Remove(tracker);
                    }
                    // Each tracker is removed once sent, so if a call fails only the unsent ones stay
                    // for a later save.
                    ChangeTrackers.Clear();
                    // Nothing resets IsSubmitting afterwards, so rows keep showing validation
                    // errors as they are edited later.
                    IsDirty = false;
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(GenericInfo),
                        GenericTypeName = "AlarmPriorityDefault"
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure, during validation or a client call, is reported here, and the
                // trackers not yet sent are kept.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "AlarmPriorityDefaultsViewModel", "Saving"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Only rows held by change trackers are switched; OfType skips any other tracked
                // objects.
                foreach (var item in ChangeTrackers.Select(x => x.KeepObject).OfType<AlarmPriorityDefaultItemViewModel>())
                {
                    item.IsSubmitting = value;
                }
            }
        }

        /// <summary>
        /// Virtual, so the ViewModelSource proxy can raise change notifications when the list is
        /// replaced on load.
        /// </summary>
        public virtual ObservableCollection<AlarmPriorityDefaultItemViewModel> AlarmPriorityDefaults { get; set; } = new ObservableCollection<AlarmPriorityDefaultItemViewModel>();

        public AlarmPriorityDefaultsViewModel() : base(null)
        {
        }
    }
}
