/*
 * Edits one AWS Kinesis alarm action held in a folder, exposing the item's fields as bindable
 * properties stored on the wrapped item through GetItemProperty and SetItemProperty. Create builds
 * the proxied view model with its caption, icon and folder, and Initialize then loads the item,
 * closing the document if loading fails. Saving turns on submit mode so the display-name check
 * becomes active, adds or updates the item through the shared web client, and broadcasts
 * RefreshRequired. Delete packages the server delete, refresh message and close into an action for
 * the base class.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm;
    using DevExpress.Xpf.Core;
    using Lanmerel.Keep.Windows.Properties;
    using System;
    using System.Collections;
    using System.ComponentModel.DataAnnotations;
    using System.Windows;

    public class AwsKinesisAlarmActionViewModel : DocumentViewModel<AwsKinesisAlarmActionInfo>, System.ComponentModel.INotifyDataErrorInfo
    {
        protected AwsKinesisAlarmActionViewModel(AwsKinesisAlarmActionInfo item) : base(item)
        {

        }

        /// <summary>
        /// ViewModelSource.Create returns a DevExpress runtime proxy, which adds change
        /// notification; when CommonName is null the caption falls back to the generic new-item
        /// text, and the result is returned as an already completed Task.
        /// </summary>
        public static Task<AwsKinesisAlarmActionViewModel> Create(FolderInfo folder, AwsKinesisAlarmActionInfo item)
        {
            var viewModel = ViewModelSource.Create(() => new AwsKinesisAlarmActionViewModel(item));
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Aws_Kinesis_Alarm_Action;
            viewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awskinesis.png"));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(LoadItem());
            }
            catch (Exception ex)
            {
                // Any load failure is reported and the document is closed rather than left showing
                // a partly loaded item.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsKinesisAlarmActionViewModel), nameof(Initialize)),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            if (e.PropertyName == nameof(CommonName))
            {
                // Keeps the tab caption in step with the name as it is typed; a blank or
                // whitespace-only name shows the generic type label instead.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.Aws_Kinesis_Alarm_Action;
            }
        }

        public async override Task Saving()
        {
            try
            {
                // Setting this first makes GetErrors report an empty display name, so the
                // HasErrors check below can stop the save.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // A null Key marks an item not yet stored on the server, so it is added to
                        // the folder; the returned item replaces Item so the Key sent in the
                        // refresh message is the newly assigned one.
                        if (Item.Key == null)
                        {
                            var result = await GlobalContext.Client.AddAlarmActionAsync(Folder, Item);
                            Item = result as AwsKinesisAlarmActionInfo;
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateAlarmActionAsync(Item);
                        }
                    }
                    // Sent even when nothing was dirty, so listeners reload after every save that
                    // passes validation.
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(AwsKinesisAlarmActionInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName,
                    });
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsKinesisAlarmActionViewModel), nameof(Saving)),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override void Delete(Action action)
        {
            // The server delete, refresh message and close are packaged into this action and
            // passed to base.Delete; on failure the error is shown and the document stays open.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteAlarmActionAsync(Item);
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(AwsKinesisAlarmActionInfo),
                        ItemKey = Item.Key
                    });
                    Close();
                }
                catch (Exception ex)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsKinesisAlarmActionViewModel), nameof(Delete)),
                        Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }

        bool isSubmitting = false;
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            // Raising CommonName as well prompts bindings to refresh that field when submit mode
            // changes.
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// Validation is silent until submit mode is on; a null propertyName asks for all errors,
        /// which here is only the empty-display-name message, returned as a one-element array,
        /// otherwise null.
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
        /// Derived from GetErrors(null): true only while submitting with an empty CommonName.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new System.ComponentModel.DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Like the properties below, this keeps no backing field and delegates storage to the base
        /// class helpers, identified by the property expression.
        /// </summary>
        public string AssumedRoleArn
        {
            get => GetItemProperty<string>(() => AssumedRoleArn);
            set => SetItemProperty(() => AssumedRoleArn, value);
        }

        public int RelayInterval
        {
            get => GetItemProperty<int>(() => RelayInterval);
            set => SetItemProperty(() => RelayInterval, value);
        }

        public int MaxBatchSize
        {
            get => GetItemProperty<int>(() => MaxBatchSize);
            set => SetItemProperty(() => MaxBatchSize, value);
        }

        public string StreamName
        {
            get => GetItemProperty<string>(() => StreamName);
            set => SetItemProperty(() => StreamName, value);
        }

        public TimeSpan? GracePeriod
        {
            get => GetItemProperty<TimeSpan?>(() => GracePeriod);
            set => SetItemProperty(() => GracePeriod, value);
        }

        public bool IsEnabled
        {
            get => GetItemProperty<bool>(() => IsEnabled);
            set => SetItemProperty(() => IsEnabled, value);
        }

        public bool Logged
        {
            get => GetItemProperty<bool>(() => Logged);
            set => SetItemProperty(() => Logged, value);
        }
    }
}
