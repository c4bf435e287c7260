/*
 * Wraps an AWS Kinesis event destination item so a document window can edit it, with each property
 * reading and writing the wrapped item through GetItemProperty and SetItemProperty. Create builds
 * the DevExpress POCO instance and sets its caption, icon and folder. Saving sets IsSubmitting,
 * which turns on the INotifyDataErrorInfo rule that a display name is required. If that passes and
 * the item is dirty, Saving adds the item when it has no key or updates it otherwise, then
 * broadcasts RefreshRequired and clears IsDirty. Delete wraps the client delete, the refresh
 * message and Close into the action it hands to the base Delete. Failures in loading, saving and
 * deleting are shown in a message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    // Wrapped AwsKinesisEventDestination model object for display/edit in the EventDestination
    //  document window and (eventually) the event destination panel.
    public class AwsKinesisEventDestinationViewModel : DocumentViewModel<AwsKinesisEventDestinationInfo>, INotifyDataErrorInfo
    {
        #region Initialization methods

        #region Constructor and Factory Method

        protected AwsKinesisEventDestinationViewModel(AwsKinesisEventDestinationInfo item) : base(item)
        {
            // Goes through the setter, so the default is written onto the wrapped item. An item
            // holding 0 reads 10000 afterwards, and a nonzero value such as 5000 is kept.
            BatchTimeout = BatchTimeout == 0 ? 10000 : BatchTimeout;
        }
        
        public int BatchTimeout
        {
            get => GetItemProperty(() => BatchTimeout);
            set => SetItemProperty(() => BatchTimeout, value);
        }

        // Factory method - makes a new viewmodel instance, configures it, and returns it in a task.
        public static Task<AwsKinesisEventDestinationViewModel> Create(FolderInfo folder, AwsKinesisEventDestinationInfo item)
        {
            // ViewModelSource generates the POCO subclass, which can reach the protected
            // constructor.
            var viewModel = ViewModelSource.Create(() => new AwsKinesisEventDestinationViewModel(item));
            // Only a null name falls back to the resource string here; an empty name gives an
            // empty caption, unlike the whitespace check in OnPropertyChanged.
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Aws_Kinesis_Event_Destination;
            viewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awskinesis.png"));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }
        #endregion

        #region Panel methods

        #region Common properties
        public bool IncludeLinkedObjects
        {
            get => GetItemProperty(() => IncludeLinkedObjects);
            set => SetItemProperty(() => IncludeLinkedObjects, value);
        }

        #endregion

        #region Initialization methods
        // Load the wrapped item.
        protected override async System.Threading.Tasks.Task Initialize()
        {
            try
            {
                // With one task, WhenAll behaves like awaiting LoadItem directly, and its
                // exception lands in the catch below.
                await Task.WhenAll(LoadItem());
            }
            catch (Exception exception)
            {
                DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(AwsKinesisEventDestinationViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // A failed load closes the document rather than leaving an editor with no loaded
                // item.
                Close();
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            if (e.PropertyName == nameof(CommonName))
            {
                // A name that is null, empty or whitespace-only, such as "  ", restores the
                // generic caption.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.Aws_Kinesis_Event_Destination;
            }
        }

        #endregion

        #region Saving
        public override async System.Threading.Tasks.Task Saving()
        {
            try
            {
                // Must be set before HasErrors is read, because GetErrors reports the missing name
                // only while submitting.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    // A clean document skips the server call but still sends the refresh message
                    // and clears IsDirty.
                    if(IsDirty)
                    {
                        if (Item.Key == null)
                        {
                            // A null Key means the item has not been stored yet. The returned item
                            // replaces Item, so the new Key reaches later saves and the refresh
                            // message.
                            var savedItem = await GlobalContext.Client.AddCustomEventDestinationAsync(Folder, (CustomEventDestinationInfo)Item);
                            Item = savedItem as AwsKinesisEventDestinationInfo;
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateCustomEventDestinationAsync((CustomEventDestinationInfo)Item);
                        }
                    }

                    // Send out a message to refresh the parent folder.
                    Messenger.Default.Send(new RefreshRequired()
                        {FolderKey = Folder.Key, ForType = Item.GetType(), ItemKey = Item.Key, CommonName = Item.CommonName});
                    // Reached only when saving succeeds; an exception skips it and the document
                    // stays dirty.
                    IsDirty = false;
                }
            }
            catch (Exception exception)
            {
                DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(AwsKinesisEventDestinationViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            
           
        }

        // Warens the user, deletes, updates parent folder, and closes the document.
        public override void Delete(Action action)
        {
            // The incoming action is replaced, so base Delete always receives this
            // delete-and-close routine.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteCustomEventDestinationAsync((CustomEventDestinationInfo)Item);
                    // Omits CommonName, unlike the save message, because the item no longer
                    // exists.
                    Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = Item.GetType(), ItemKey = Item.Key });
                    Close();
                }
                catch (Exception exception)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(AwsKinesisEventDestinationViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            };
            
            base.Delete(action);
        }
        #endregion

        #region Validation support
        private bool isSubmitting;
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                // Raising CommonName makes bound editors query GetErrors again, so the
                // required-name error appears or clears when submitting starts.
                RaisePropertyChanged(() => IsSubmitting);
                // Since CommonName can be null with no name but is valid, need to update error state.
                RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// A null propertyName asks for whole-object errors and is treated like CommonName. For
        /// example, with IsSubmitting false an empty name gives no error, so a new document shows
        /// none until the first save.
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
        /// Recomputed on each read from GetErrors(null), so it follows IsSubmitting and CommonName
        /// without stored state.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// This and the following properties pass straight through to the wrapped item's property
        /// of the same name.
        /// </summary>
        public string AssumedRoleArn
        {
            get => GetItemProperty(() => AssumedRoleArn);
            set => SetItemProperty(() => AssumedRoleArn, value);
        }

        public bool Enabled
        {
            get => GetItemProperty(() => Enabled);
            set => SetItemProperty(() => Enabled, value);
        }

        public int MaxBatchSize
        {
            get => GetItemProperty(() => MaxBatchSize);
            set => SetItemProperty(() => MaxBatchSize, value);
        }

        public string StreamName
        {
            get => GetItemProperty(() => StreamName);
            set => SetItemProperty(() => StreamName, value);
        }

        #endregion
        #endregion
    }
}
