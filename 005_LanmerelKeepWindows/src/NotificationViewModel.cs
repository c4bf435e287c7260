/*
 * Edits one notification alarm action: Initialize loads the item, the folder's message templates
 * (HTML ones as email, the others as SMS), the template currently assigned to the notification and
 * its connected Person recipients, all at once. SendEmail and SendSms are kept mutually exclusive,
 * and each one clears the other's template key. Saving turns on validation, adds or updates the
 * action, swaps the assigned template when the local keys differ from the server's, and replays
 * recorded recipient changes as connect and disconnect calls. It then broadcasts RefreshRequired,
 * the same message the constructor listens for to reload templates and rename recipients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Validation through INotifyDataErrorInfo reports nothing until IsSubmitting is true, so a new
    /// form shows no errors before the first save.
    /// </summary>
    public class NotificationViewModel : DocumentViewModel<NotificationActionInfo>, INotifyDataErrorInfo
    {
        #region Data Binding Handlers
        public bool SendEmail
        {
            get => GetItemProperty(() => SendEmail);
            set { SetItemProperty(() => SendEmail, value); OnSendEmailChanged(); }
        }
        /// <summary>
        /// Runs after every SendEmail set. If SendSms was true and email is ticked, SendSms becomes
        /// false and its key is cleared. That nested set calls OnSendSmsChanged, which finds
        /// SendSms false and stops, so the two handlers cannot loop.
        /// </summary>
        public void OnSendEmailChanged()
        {
            if (SendEmail && SendSms)
            {
                SendSms = false;
                AssignedSmsTemplateKey = null;
            }
        }
        /// <summary>
        /// Virtual, so the POCO proxy built by ViewModelSource raises change notification for it.
        /// Saving compares it with the template the server reports.
        /// </summary>
        public virtual string AssignedEmailTemplateKey { get; set; }

        public bool SendSms
        {
            get => GetItemProperty(() => SendSms);
            set { SetItemProperty(() => SendSms, value); OnSendSmsChanged(); }
        }
        /// <summary>
        /// Mirror of OnSendEmailChanged: ticking SMS while email is on clears SendEmail and
        /// AssignedEmailTemplateKey.
        /// </summary>
        public void OnSendSmsChanged()
        {
            if (SendEmail && SendSms)
            {
                SendEmail = false;
                AssignedEmailTemplateKey = null;
            }
        }
        public virtual string AssignedSmsTemplateKey { get; set; }

        /// <summary>
        /// Nullable; validation rejects only an exact TimeSpan.Zero, so null passes.
        /// </summary>
        public TimeSpan? GracePeriod { get => GetItemProperty(() => GracePeriod); set => SetItemProperty(() => GracePeriod, value); }

        public bool IsEnabled { get => GetItemProperty(() => IsEnabled); set => SetItemProperty(() => IsEnabled, value); }

        /// <summary>
        /// Filled from GlobalContext.HasSMS(Folder) at the end of a successful Initialize.
        /// </summary>
        public virtual bool SmsEnabled { get; set; }
        public bool Logged { get => GetItemProperty(() => Logged); set => SetItemProperty(() => Logged, value); }

        public bool RecipientFromEvent { get => GetItemProperty(() => RecipientFromEvent); set => SetItemProperty(() => RecipientFromEvent, value); }

        /// <summary>
        /// Invoked with the null-conditional operator in Saving, before tracked changes are
        /// replayed, so it may be left unset.
        /// </summary>
        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }

        #endregion " Data Binding Handlers "

        #region Private Observable Collections
        /// <summary>
        /// LoadMessageTemplates replaces this collection instead of filling it, and
        /// OnPropertyChanged does not forward that replacement to the base class.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<MessageTemplateInfo>> EmailTemplates { get; set; } = new ObservableCollection<BaseViewModel<MessageTemplateInfo>>();
        public virtual ObservableCollection<BaseViewModel<MessageTemplateInfo>> SmsTemplates { get; set; } = new ObservableCollection<BaseViewModel<MessageTemplateInfo>>();
        /// <summary>
        /// LoadAssignedRecipients replaces this instance, which is why Initialize attaches the
        /// change handler only after loading.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedRecipients { get; set; } = new ObservableCollection<AssociationViewModel>();
        #endregion

        #region Constructor
        /// <summary>
        /// Protected, so instances come from Create through ViewModelSource. The messenger handler
        /// reads Folder, which Create assigns right after construction.
        /// </summary>
        protected NotificationViewModel(NotificationActionInfo item) : base(item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async (RefreshRequired x) =>
            {
                // Refresh all message templates if they are changed elsewhere
                if (x.FolderKey == Folder.Key && x.ForType == typeof(MessageTemplateInfo))
                {
                    await LoadMessageTemplates();
                }
                // Renaming does not check ForType: any RefreshRequired that carries both an item
                // key and a name renames matching recipients.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    // Update names for any of the connected People
                    foreach (var recipient in AssignedRecipients.Where(y => y.Key == x.ItemKey))
                    {
                        recipient.CommonName = x.CommonName;
                    }
                }
            });
        }
        #endregion " Constructor "

        #region Construction
        /// <summary>
        /// Loading does not happen here, so the task is already complete; Initialize does the
        /// server work. A null or unsaved notification has no Key and starts with Logged and
        /// IsEnabled turned on.
        /// </summary>
        public static Task<NotificationViewModel> Create(FolderInfo folder, NotificationActionInfo notification = null)
        {
            var vm = ViewModelSource.Create(() => new NotificationViewModel(notification));
            vm.Caption = vm.CommonName ?? Resources.New_Notification;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Mail/Send_16x16.png");
            vm.Folder = folder;
            if (vm.Key == null)
            {
                vm.Logged = true;
                vm.IsEnabled = true;
            }
            return Task.FromResult(vm);
        }

        protected override async Task Initialize()
        {
            try
            {
                // While IsInitialized is false the loaders rethrow, so any load failure lands in
                // the catch below, which shows the error and closes the document.
                await Task.WhenAll(LoadItem(), LoadMessageTemplates(), LoadAssignedMessageTemplate(), LoadAssignedRecipients());
                // Attached to the collection instance that LoadAssignedRecipients just created,
                // since the instance from the initializer has been replaced.
                AddCollectionChangedEventHandler(AssignedRecipients);
                // Clears the dirty state that the property sets made while loading, so an
                // untouched document does not count as edited.
                IsDirty = false;
                SmsEnabled = GlobalContext.HasSMS(Folder);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "PersonViewModel", "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }
        #endregion " Construction "

        #region OnPropertyChanged Event
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Do not pass on changes of the template collections as they are simply UI bindings
            if (e.PropertyName != nameof(EmailTemplates) && e.PropertyName != nameof(SmsTemplates))
            {
                base.OnPropertyChanged(sender, e);
            }

            // A name made only of whitespace also falls back to the New_Notification caption.
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = (!string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Notification);
            }
        }
        #endregion " OnPropertyChanged Event "

        #region Load Item Detail
        /// <summary>
        /// Without read permission on MessageTemplate both lists keep their current contents.
        /// Templates are sorted by CommonName once, and both filtered lists keep that order.
        /// </summary>
        private async Task LoadMessageTemplates()
        {
            try
            {
                if (GlobalContext.HasReadPermission("MessageTemplate"))
                {
                    var templates = (await GlobalContext.Client.GetMessageTemplatesAsync(Folder)).OrderBy(x => x.CommonName);
                    // UI Only
                    EmailTemplates = new ObservableCollection<BaseViewModel<MessageTemplateInfo>>(templates.Where(x => x.IsHtml == true).Select(x => new BaseViewModel<MessageTemplateInfo>(x)));
                    SmsTemplates = new ObservableCollection<BaseViewModel<MessageTemplateInfo>>(templates.Where(x => x.IsHtml == false).Select(x => new BaseViewModel<MessageTemplateInfo>(x)));
                }
            }
            catch (Exception Ex)
            {
                // During initialization the error goes up to Initialize; after that it is only
                // handled, so a later refresh from the messenger cannot break the open document.
                if (!IsInitialized)
                    throw Ex;
                else
                    GlobalContext.HandleException(Ex, "AlarmDefinitionViewModel", "LoadMessageTemplates");
            }
        }

        /// <summary>
        /// A new notification has no Key, so there is nothing to fetch. The server's template sets
        /// the email key if IsHtml is true and the SMS key otherwise.
        /// </summary>
        private async Task LoadAssignedMessageTemplate()
        {
            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission("MessageTemplate"))
                {
                    MessageTemplateInfo template = await GlobalContext.Client.GetMessageTemplateForNotificationAsync(Item);
                    if (template.IsHtml)
                    {
                        AssignedEmailTemplateKey = template.Key;
                    }
                    else
                    {
                        AssignedSmsTemplateKey = template.Key;
                    }
                }
            }
            catch (Exception Ex)
            {
                //Eat the exception if its caused by there beng no assigned Template to the Notification
                if ((Ex is FailedOutcomeException failureEx) && (failureEx.HttpStatus == HttpStatusCode.NotFound))
                {
                    return;
                }
                if (!IsInitialized)
                    throw Ex;
                else
                    GlobalContext.HandleException(Ex, "AlarmDefinitionViewModel", "LoadAssignedMessageTemplate");
            }
        }

        /// <summary>
        /// Only PersonInfo objects among the connected "Person" objects are kept, sorted by name. A
        /// new notification leaves the list empty.
        /// </summary>
        private async Task LoadAssignedRecipients()
        {
            try
            {
                if (Item.Key != null)
                {
                    var assignedRecipients = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Person");
                    AssignedRecipients = new ObservableCollection<AssociationViewModel>(assignedRecipients.OfType<PersonInfo>().OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception Ex)
            {
                if (!IsInitialized)
                    throw Ex;
                else
                    GlobalContext.HandleException(Ex, "AlarmDefinitionViewModel", "LoadAssignedMessageTemplate");
            }
        }

        /// <summary>
        /// Every exception, including NotFound, becomes null, so Saving treats a failed lookup as
        /// no template assigned.
        /// </summary>
        private async Task<MessageTemplateInfo> GetAssignedMessageTemplate()
        {
            try
            {
                return await GlobalContext.Client.GetMessageTemplateForNotificationAsync(Item);
            }
            catch
            {
                return null;
            }

        }
        #endregion " Load Item Detail "

        #region Save Item Detail
        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;
                // IsSubmitting is already true here, so a blank name or a zero grace period makes
                // HasErrors true and the save stops. The setter has just raised change
                // notification so that those fields show their errors.
                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // An empty Href means the action is not on the server yet. The added item
                        // replaces Item, so the template and recipient calls below use the new
                        // key.
                        if (string.IsNullOrEmpty(Href))
                        {
                            var item = await GlobalContext.Client.AddAlarmActionAsync(Folder, Item);
                            Item = (NotificationActionInfo)item;
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateAlarmActionAsync(Item);
                        }
                    }
                    // Find the assigned Message Template
                    MessageTemplateInfo assignedTemplate = await GetAssignedMessageTemplate();

                    // Skipped only when both local keys equal the server template's key, so with
                    // both keys null it is skipped only if the server has no template either.
                    // Otherwise the old template is removed before the new one is added.
                    if (AssignedEmailTemplateKey != assignedTemplate?.Key || AssignedSmsTemplateKey != assignedTemplate?.Key)
                    {
                        // Remove previously assigned Message Template (if any)
                        if (assignedTemplate != null)
                        {
                            await GlobalContext.Client.RemoveMessageTemplateFromNotificationAsync(Item, assignedTemplate);
                        }
                        // Insert Message Template (if any assigned)
                        if (AssignedEmailTemplateKey != null)
                        {
                            // The key is looked up in the loaded list; if it is missing, nothing
                            // is added. SingleOrDefault throws on duplicate keys, and the outer
                            // catch reports that.
                            var messageTemplate = EmailTemplates.SingleOrDefault(x => x.Key == AssignedEmailTemplateKey);
                            if (messageTemplate != null)
                            {
                                await GlobalContext.Client.AddMessageTemplateToNotificationAsync(Item, messageTemplate.Item);
                            }
                        }
                        else if (AssignedSmsTemplateKey != null)
                        {
                            var messageTemplate = SmsTemplates.SingleOrDefault(x => x.Key == AssignedSmsTemplateKey);
                            if (messageTemplate != null)
                            {
                                await GlobalContext.Client.AddMessageTemplateToNotificationAsync(Item, messageTemplate.Item);
                            }
                        }
                    }
                    //Refresh the child collections and apply the tracked changes
                    RefreshAssociationsCommand?.Execute(null);
                    // A snapshot is needed because Remove inside the loop would otherwise change
                    // the collection while it is being enumerated.
                    foreach (var change in ChangeTrackers.ToList())
                    {
                        // Assigned Recipients
                        if (change.KeepObject.GetType() == typeof(AssociationViewModel))
                        {
                            var association = change.KeepObject as AssociationViewModel;
                            if (association != null)
                            {
                                if (association.Item is PersonInfo)
                                {
                                    if (change.ChangeType == ChangeType.Insert)
                                    {
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item as PersonInfo, "Person", false);
                                    }
                                    else if (change.ChangeType == ChangeType.Update)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.PreviousItem as PersonInfo, "Person");
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item as PersonInfo, "Person", false);
                                    }
                                    else if (change.ChangeType == ChangeType.Delete)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.Item as PersonInfo, "Person");
                                    }
                                }
                                // Cleared for every association processed, whatever the change
                                // type, so the next update starts fresh.
                                association.PreviousItem = null;
                            }
                        }

                        ChangeTrackers.Remove(change);
                    }
                    // Trigger a refresh
                    Messenger.Default.Send<RefreshRequired>(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(NotificationActionInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName
                    });
                    ChangeTrackers.Clear();
                    IsDirty = false;
                }
            }
            catch (Exception Ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(Ex, "NotificationViewModel", "Saving"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        #endregion " Save Item Detail "

        #region Delete Item
        /// <summary>
        /// The incoming action is replaced, not wrapped: base.Delete receives an action that
        /// deletes on the server, broadcasts a refresh without a name and closes the document.
        /// Errors are shown and the document stays open.
        /// </summary>
        public override void Delete(Action action)
        {
            action = new Action(async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteAlarmActionAsync(Item);
                    // Trigger a refresh on the folder panel
                    Messenger.Default.Send<RefreshRequired>(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(NotificationActionInfo),
                        ItemKey = Item.Key
                    });
                    Close();
                }
                catch (Exception Ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(Ex, "NotificationViewModel", "Delete"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            });
            base.Delete(action);
        }
        #endregion

        #region INotifyDataErrorInfo Members
        private bool isSubmitting;

        /// <summary>
        /// Besides IsSubmitting, it also raises change notification for CommonName and GracePeriod,
        /// so the bindings on those two fields update their error state.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => GracePeriod);
            }
        }
        /// <summary>
        /// A null property name checks both fields and returns only the first error found. For
        /// example, an empty name together with a zero grace period returns just the name message.
        /// Null means no errors.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if ((propertyName == null) || (propertyName == nameof(CommonName)))
            {
                if (IsSubmitting && String.IsNullOrEmpty(CommonName))
                {
                    return new string[] { Resources.Please_enter_a_display_name };
                }
            }
            if ((propertyName == null) || (propertyName == nameof(GracePeriod)))
            {
                if (IsSubmitting && GracePeriod == TimeSpan.Zero)
                {
                    return new string[] { Resources.Grace_period_cannot_be_zero };
                }
            }
            return null;
        }

        /// <summary>
        /// Calls GetErrors(null), so it is true only while IsSubmitting is true and one of the two
        /// rules fails.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
