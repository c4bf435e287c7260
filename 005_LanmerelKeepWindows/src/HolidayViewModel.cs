/*
 * Edits one holiday document: it loads the item, wraps each of its durations in a
 * HolidayDurationViewModel, and saves or deletes it through the client in GlobalContext. Saving
 * sets IsSubmitting, which is pushed down to every duration, and saves only if neither the
 * holiday's name nor any duration reports an error. After a successful add, update or delete, a
 * RefreshRequired message is sent so other parts of the UI can reload the folder. Errors from
 * loading, saving and deleting are shown in a message box rather than rethrown.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;

using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class HolidayViewModel : DocumentViewModel<HolidayInfo>, INotifyDataErrorInfo
    {
        private bool isSubmitting;

        /// <summary>
        /// Virtual so the DevExpress POCO proxy built in Create can raise change notification when
        /// Initialize replaces the collection.
        /// </summary>
        public virtual ObservableCollection<HolidayDurationViewModel> HolidayDurationViewModels { get; set; } = new ObservableCollection<HolidayDurationViewModel>();

        /// <summary>
        /// Protected because instances come from ViewModelSource.Create, which builds a runtime
        /// subclass of this type.
        /// </summary>
        protected HolidayViewModel(HolidayInfo item) : base(item) { }

        public static Task<HolidayViewModel> Create(FolderInfo folder, HolidayInfo holiday = null)
        {
            var documentViewModel = ViewModelSource.Create(() => new HolidayViewModel(holiday));

            // Here only a null name falls back to the New_Holiday caption; OnPropertyChanged also
            // treats blank names that way when the name changes.
            documentViewModel.Caption = documentViewModel.CommonName?? Resources.New_Holiday;
            documentViewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png");
            documentViewModel.Folder = folder;
            // Reset after the assignments above so the document opens as unchanged.
            documentViewModel.IsDirty = false;

            return Task.FromResult(documentViewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadItem();
                // Each loaded duration gets its own wrapper; the handler is attached after the
                // replacement so it listens to the new collection instance.
                HolidayDurationViewModels = new ObservableCollection<HolidayDurationViewModel>(Item.HolidayDurations.Select(x => new HolidayDurationViewModel(x)));
                this.AddCollectionChangedEventHandler(HolidayDurationViewModels);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(HolidayViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);

                // A failed load closes the document instead of leaving it open without an item.
                Close();
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Holiday;
            }
        }

        public void AddDuration()
        {
            // A new row starts with IsSubmitting false and today's dates, so it shows no errors
            // until the next save sets the flag again.
            HolidayDurationViewModels.Add(new HolidayDurationViewModel());
        }

        public void DeleteDuration(HolidayDurationViewModel holidayDurationViewModel)
        {
            HolidayDurationViewModels.Remove(holidayDurationViewModel);
        }

        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;
                // If any check fails, nothing is sent and IsSubmitting stays true, which keeps the
                // error messages visible on the name and on the durations.
                if (!HasErrors && !HolidayDurationViewModels.Any(x => x.HasErrors))
                {
                    // The item's durations are rebuilt from the wrappers, so rows added or deleted
                    // in the UI are saved as well.
                    Item.HolidayDurations = HolidayDurationViewModels.Select(x => x.Item).ToArray();

                    // With no Href the holiday is added and the returned item replaces Item, so
                    // the message below carries its key; otherwise it is updated in place.
                    if (string.IsNullOrEmpty(Href))
                    {
                        Item = await GlobalContext.Client.AddHolidayAsync(Folder, Item);
                    }
                    else
                    {
                        await GlobalContext.Client.UpdateHolidayAsync(Item);
                    }

                    IsDirty = false;
                    Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(HolidayInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                    ChangeTrackers.Clear();
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(HolidayViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override void Delete(Action action)
        {
            // The caller's action is ignored and replaced, so base.Delete runs this holiday's own
            // deletion.
            action = () => DeleteAction();
            base.Delete(action);
        }

        /// <summary>
        /// Declared async void, so exceptions must be caught here; a failure shows a message and
        /// leaves the document open.
        /// </summary>
        private async void DeleteAction()
        {
            try
            {
                await GlobalContext.Client.DeleteHolidayAsync(Item);
                Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(HolidayInfo), ItemKey = Item.Key });
                Close();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(HolidayViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region INotifyDataErrorInfo

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                // Children are updated before this object's notifications, so each row re-raises
                // its own and rechecks its name and dates.
                foreach (var holidayDurationViewModel in HolidayDurationViewModels)
                {
                    holidayDurationViewModel.IsSubmitting = value;
                }

                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// Checks only the holiday's name; duration errors are checked separately in Saving through
        /// each row's HasErrors.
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

        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion INotifyDataErrorInfo
    }
}
