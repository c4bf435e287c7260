/*
 * View model for editing one SNS alarm action item kept in a folder. Create builds the DevExpress
 * POCO instance and sets its caption, icon and folder, and Initialize then loads the item, closing
 * the document if that throws. Saving switches on IsSubmitting so GetErrors can reject an empty
 * display name, then adds or updates the action through GlobalContext.Client and broadcasts
 * RefreshRequired. Delete hands the base a routine that removes the action, broadcasts the refresh
 * and closes.
 */
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    public class AwsSnsAlarmActionViewModel : DocumentViewModel<AwsSnsAlarmActionInfo>, INotifyDataErrorInfo
    {
        protected AwsSnsAlarmActionViewModel(AwsSnsAlarmActionInfo item) : base(item)
        {

        }

        /// <summary>
        /// ViewModelSource builds the DevExpress POCO proxy around the protected constructor. The
        /// work is synchronous, so the finished instance is wrapped in Task.FromResult. Only a null
        /// CommonName gets the new-item caption; an empty one is shown as it is.
        /// </summary>
        public static Task<AwsSnsAlarmActionViewModel> Create(FolderInfo folder, AwsSnsAlarmActionInfo item)
        {
            var viewModel = ViewModelSource.Create<AwsSnsAlarmActionViewModel>(() => new AwsSnsAlarmActionViewModel(item));
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Aws_Sns_Alarm_Action;
            viewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awssns.png"));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// If loading throws, the error text from GlobalContext.HandleException is shown and the
        /// document closes instead of staying open without its data.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(LoadItem());
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsSnsAlarmActionViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                Close();
            }

        }

        /// <summary>
        /// Keeps the caption in step with the name; a whitespace-only name such as "  " falls back
        /// to the generic SNS action text.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.Aws_Sns_Alarm_Action;
            }
        }

        /// <summary>
        /// IsSubmitting must be set before HasErrors is read, since the empty-name rule only
        /// applies while submitting. On errors nothing is sent and IsDirty is left as it is;
        /// otherwise RefreshRequired goes out even for an unchanged item.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;

                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // A null Key marks an item not yet stored: it is added under Folder and
                        // Item becomes the returned copy, whose key the refresh message then
                        // carries.
                        if (Item.Key == null)
                        {

                            AlarmActionInfo alarmActionInfo = await GlobalContext.Client.AddAlarmActionAsync(Folder, Item);
                            Item = alarmActionInfo as AwsSnsAlarmActionInfo;
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateAlarmActionAsync(Item);
                        }
                    }

                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(AwsSnsAlarmActionInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                    
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsSnsAlarmActionViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override void Delete(Action action)
        {
            // The async lambda becomes an Action that no caller awaits, so failures are caught and
            // shown inside it; Close runs only after the delete and the refresh succeed.
            action = new Action(async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteAlarmActionAsync(Item);

                    // send message to update the folder explorer tree for any folder open

                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(AwsSnsAlarmActionInfo), ItemKey = Item.Key });

                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsSnsAlarmActionViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            });

            base.Delete(action);
        }

        #region AwsSnsAlarmActionInfo Properties

        // note: can still use NotifyDataErrorInfo with properties not tied to the info object underneath

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                // Raising CommonName as well makes bound editors query GetErrors again. Nothing in
                // this class resets the flag to false, so after a first save an emptied name is
                // flagged at once.
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName); // updates the errors
            }
        }
        private bool isSubmitting;

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for whole-object errors and counts like CommonName. No error
            // returns null, which HasErrors relies on. With IsSubmitting true, CommonName "" gives
            // one message, while "  " passes because only null or empty is rejected.
            if (propertyName == null || string.Compare(propertyName, nameof(CommonName)) == 0)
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
        #endregion

        /// <summary>
        /// These properties hold no fields here; each reads and writes the wrapped item through the
        /// base GetItemProperty and SetItemProperty helpers.
        /// </summary>
        public string AssumedRoleArn
        {
            get => GetItemProperty(() => AssumedRoleArn);
            set => SetItemProperty(() => AssumedRoleArn, value);
        }
  
        public int RelayInterval
        {
            get => GetItemProperty(() => RelayInterval);
            set => SetItemProperty(() => RelayInterval, value);
        }

        public int MaxBatchSize
        {
            get => GetItemProperty(() => MaxBatchSize);
            set => SetItemProperty(() => MaxBatchSize, value);
        }
  
        public string TopicArn
        {
            get => GetItemProperty(() => TopicArn);
            set => SetItemProperty(() => TopicArn, value);
        }

        public TimeSpan? GracePeriod
        {
            get => GetItemProperty(() => GracePeriod);
            set => SetItemProperty(() => GracePeriod, value);
        }

        public bool IsEnabled
        {
            get => GetItemProperty(() => IsEnabled);
            set => SetItemProperty(() => IsEnabled, value);
        }

        public bool Logged
        {
            get => GetItemProperty(() => Logged);
            set => SetItemProperty(() => Logged, value);
        }
    }
}
