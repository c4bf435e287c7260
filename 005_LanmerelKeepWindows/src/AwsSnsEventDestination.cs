/*
 * Provides editors for two kinds of custom event destination records, plus two user controls that
 * hand their Loaded and Unloaded events to a PanelViewModel. Each editor wraps one item and
 * exposes its fields through GetItemProperty and SetItemProperty. Initialize loads the item.
 * Saving adds the item to Folder when it has no key, or updates it otherwise, then broadcasts
 * RefreshRequired. Delete hands the base class a lambda that deletes the item, broadcasts and
 * closes. Validation uses INotifyDataErrorInfo, and its only rule, a required display name, stays
 * silent until a save has been attempted.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The only error it reports is a missing display name, and that error appears only once
    /// IsSubmitting is true.
    /// </summary>
    public class AwsSnsEventDestinationViewModel : DocumentViewModel<AwsSnsEventDestinationInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backs IsSubmitting. It starts false, so a fresh editor with an empty name shows no
        /// error.
        /// </summary>
        private bool isSubmitting;

        protected AwsSnsEventDestinationViewModel(AwsSnsEventDestinationInfo item) :
            base(item)
        {
            // An unset value of 0 becomes 10000 and any other value is kept, so 5000 stays 5000.
            // The assignment goes through the setter, the same path as a user edit.
            BatchTimeout = BatchTimeout == 0 ? 10000 : BatchTimeout;
        }

        public int BatchTimeout
        {
            get { return GetItemProperty(() => BatchTimeout); }
            set { SetItemProperty(() => BatchTimeout, value); }
        }

        public bool IncludeLinkedObjects
        {
            get { return GetItemProperty(() => IncludeLinkedObjects); }
            set { SetItemProperty(() => IncludeLinkedObjects, value); }
        }

        public static Task<AwsSnsEventDestinationViewModel> Create(FolderInfo folder, AwsSnsEventDestinationInfo item)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy around the protected
            // constructor, so instances come from this factory rather than from new.
            var viewModel = ViewModelSource.Create(() => new AwsSnsEventDestinationViewModel(item));
            // The ?? operator only catches null. A null name gives the "new" caption, but an empty
            // string gives an empty caption until CommonName changes.
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Aws_Sns_Event_Destination;
            viewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/AwsSns.png"));
            viewModel.Folder = folder;
            // Nothing is awaited here, so the task is already complete. The item is loaded later,
            // in Initialize.
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // With a single task, WhenAll acts like awaiting LoadItem directly, and any
                // failure lands in the catch below.
                await Task.WhenAll(LoadItem());
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex,
                    nameof(AwsSnsEventDestinationViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK);
                // After a failed load the message box is shown and the document is closed, so the
                // user cannot edit a partly loaded item.
                Close();
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            if (e.PropertyName == nameof(CommonName))
            {
                // Unlike Create, this falls back to the plain title for blank or whitespace-only
                // names as well as null.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.Aws_Sns_Event_Destination;
            }
        }

        public override async Task Saving()
        {
            try
            {
                // This is set before HasErrors is read so that GetErrors starts reporting an empty
                // name. This method does not clear it afterwards, so the error stays visible.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // A null Key marks an item that is not yet stored. It is added to Folder
                        // and replaced by the returned object, whose Key and CommonName the
                        // message below then uses; otherwise the existing item is updated.
                        if (Item.Key == null)
                        {
                            var key = await GlobalContext.Client.AddCustomEventDestinationAsync(Folder, Item);
                            Item = key as AwsSnsEventDestinationInfo;

                        }
                        else
                            await GlobalContext.Client.UpdateCustomEventDestinationAsync(Item);
                    }
                    // This is sent whenever validation passes, even when nothing was dirty.
                    // Listeners receive the folder key, the item type, the item key and the name.
                    Messenger.Default.Send(new RefreshRequired {FolderKey = Folder.Key, ForType = Item.GetType(), ItemKey = Item.Key, CommonName = Item.CommonName});
                    // This is reached only if the client calls succeed. An exception skips to the
                    // catch and leaves IsDirty as it was.
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsSnsEventDestinationViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override void Delete(Action action)
        {
            // The incoming action is overwritten, so base.Delete receives this lambda instead of
            // the caller's action. As an async lambda, it sends the refresh message (without a
            // name) and closes only after the server delete completes. On an error it shows a
            // message and leaves the document open.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteCustomEventDestinationAsync(Item);
                    Messenger.Default.Send(new RefreshRequired() {FolderKey = Folder.Key, ForType = Item.GetType(), ItemKey = Item.Key});
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsSnsEventDestinationViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }

        #region INotifyDataErrorInfo Support

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Raising CommonName as well lets bindings on the name re-read GetErrors when the
                // flag flips.
                RaisePropertyChanged(() => CommonName);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null property name asks for object-level errors. The name check answers both that
            // query and one for CommonName; every other property gets null.
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                // IsNullOrEmpty lets a whitespace-only name such as "  " pass, although
                // OnPropertyChanged gives it the fallback caption.
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new[] {Resources.Please_enter_a_display_name};
            }
            return null;
        }

        /// <summary>
        /// Derived from GetErrors(null), so it is true only while submitting with a null or empty
        /// name.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Like the other item-backed properties, this has no format check of its own. Only the
        /// display name is validated.
        /// </summary>
        public string AssumedRoleArn
        {
            get { return GetItemProperty(() => AssumedRoleArn); }
            set { SetItemProperty(() => AssumedRoleArn, value); }
        }

        public bool Enabled
        {
            get { return GetItemProperty(() => Enabled); }
            set { SetItemProperty(() => Enabled, value); }
        }

        public int MaxBatchSize
        {
            get { return GetItemProperty(() => MaxBatchSize); }
            set { SetItemProperty(() => MaxBatchSize, value); }
        }

        public string TopicArn
        {
            get { return GetItemProperty(() => TopicArn); }
            set { SetItemProperty(() => TopicArn, value); }
        }
    }

    public partial class AwsSqsEventDestinationView : UserControl
    {
        /// <summary>
        /// The DataContext must be a PanelViewModel whenever Loaded or Unloaded fires, or the casts
        /// throw.
        /// </summary>
        public AwsSqsEventDestinationView()
        {
            InitializeComponent();
            // Loaded is awaited inside an async event handler, so the control does not wait for
            // the view model to finish loading.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }

    /// <summary>
    /// Mirrors the editor above, differing in item type, caption resources, icon, and QueueUri in
    /// place of TopicArn.
    /// </summary>
    public class AwsSqsEventDestinationViewModel : DocumentViewModel<AwsSqsEventDestinationInfo>, INotifyDataErrorInfo
    {
        #region Initialization
        private bool isSubmitting;

        protected AwsSqsEventDestinationViewModel(AwsSqsEventDestinationInfo item) :
            base(item)
        {
            // Same default as above: 0 becomes 10000 and any other value is kept.
            BatchTimeout = BatchTimeout == 0 ? 10000 : BatchTimeout;
        }

        public int BatchTimeout
        {
            get { return GetItemProperty(() => BatchTimeout); }
            set { SetItemProperty(() => BatchTimeout, value); }
        }

        public bool IncludeLinkedObjects
        {
            get { return GetItemProperty(() => IncludeLinkedObjects); }
            set { SetItemProperty(() => IncludeLinkedObjects, value); }
        }

        public static Task<AwsSqsEventDestinationViewModel> Create(FolderInfo folder, AwsSqsEventDestinationInfo item)
        {
            var viewModel = ViewModelSource.Create(() => new AwsSqsEventDestinationViewModel(item));
            // A null name gives the "new" caption. An empty string is not caught by ?? and
            // produces an empty caption.
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Aws_Sqs_Event_Destination;
            viewModel.CaptionImage =
                new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/AwsSqs.png"));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // Awaiting the single LoadItem task through WhenAll lets any load failure reach
                // the catch, which reports it and closes.
                await Task.WhenAll(LoadItem());
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex,
                    nameof(AwsSqsEventDestinationViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.Aws_Sqs_Event_Destination;
            }
        }

        public override async Task Saving()
        {
            try
            {
                // Enables the name check before HasErrors is read. The flag is left true
                // afterwards.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // With no Key, the item is added to Folder and replaced by the returned
                        // object, which supplies the key for the message below. With a Key, the
                        // item is updated in place.
                        if (Item.Key == null)
                        {
                            var key = await GlobalContext.Client.AddCustomEventDestinationAsync(Folder, Item);
                            Item = key as AwsSqsEventDestinationInfo;

                        }
                        else
                            await GlobalContext.Client.UpdateCustomEventDestinationAsync(Item);
                    }
                    // Broadcast after every save that passes validation, even when IsDirty was
                    // false.
                    Messenger.Default.Send(new RefreshRequired {FolderKey = Folder.Key, ForType = Item.GetType(), ItemKey = Item.Key, CommonName = Item.CommonName});
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsSqsEventDestinationViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override void Delete(Action action)
        {
            // Replaces the caller's action. The refresh message and Close run only after the
            // delete call succeeds, and a failure keeps the document open.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteCustomEventDestinationAsync(Item);
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = Item.GetType(), ItemKey = Item.Key });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AwsSqsEventDestinationViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }

        #endregion


        #region INotifyDataErrorInfo Support

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Raising CommonName makes bindings on the name re-query GetErrors as soon as
                // submission starts.
                RaisePropertyChanged(() => CommonName);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                // Reports only while submitting. A null or empty name yields the single
                // required-name message, and whitespace passes.
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new[] {Resources.Please_enter_a_display_name};
            }
            return null;
        }

        /// <summary>
        /// Computed on each read from GetErrors(null), so it changes with both IsSubmitting and
        /// CommonName.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion

        public string AssumedRoleArn
        {
            get { return GetItemProperty(() => AssumedRoleArn); }
            set { SetItemProperty(() => AssumedRoleArn, value); }
        }

        public bool Enabled
        {
            get { return GetItemProperty(() => Enabled); }
            set { SetItemProperty(() => Enabled, value); }
        }

        public int MaxBatchSize
        {
            get { return GetItemProperty(() => MaxBatchSize); }
            set { SetItemProperty(() => MaxBatchSize, value); }
        }

        /// <summary>
        /// Stored and read through the item accessors with no validation here.
        /// </summary>
        public string QueueUri
        {
            get { return GetItemProperty(() => QueueUri); }
            set { SetItemProperty(() => QueueUri, value); }
        }
    }

    public partial class GatewayView : UserControl
    {
        /// <summary>
        /// Wired the same way as AwsSqsEventDestinationView, so its DataContext must also be a
        /// PanelViewModel.
        /// </summary>
        public GatewayView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
