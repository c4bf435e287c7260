/*
 * Edits a web hook alarm action shown as a document. Most properties read and write the wrapped
 * WebHookInfo through base helpers, and the derived or read-only values raise their notifications
 * by hand. Create builds a DevExpress POCO proxy, sets caption and folder, and switches logging
 * and enabling on for items without a key. Saving validates the URL asynchronously and then sets
 * IsSubmitting, which is what makes GetErrors start reporting. Only an error-free, dirty item is
 * then added or updated through the client, and a RefreshRequired message is sent.
 */
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows
{
    public class WebHookViewModel : DocumentViewModel<WebHookInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Result of the last ValidateUrl run, null when the URL passed; GetErrors reports it only
        /// while IsSubmitting is true.
        /// </summary>
        private string UrlError;

        /// <summary>  
        /// URL to be triggered
        /// </summary>  
        public string Url
        {
            get => GetItemProperty(() => Url);
            set => SetItemProperty(() => Url, value);
        }
        
        /// <summary>  
        /// Authentication method to be used when attempting to trigger the Web Hook
        /// </summary>  
        public AuthenticationMethods AuthenticationMethod
        {
            get => GetItemProperty(() => AuthenticationMethod);
            set
            {
                SetItemProperty(() => AuthenticationMethod, value);
                // IsAuthenticationMethodSelected has no value of its own, so bindings to it are
                // told to re-read whenever the method changes.
                RaisePropertyChanged(() => IsAuthenticationMethodSelected);
            }
        }

        public bool IsAuthenticationMethodSelected => AuthenticationMethod != AuthenticationMethods.None;

        /// <summary>  
        /// Username for authentication method that requires it
        /// </summary>  
        public string Username
        {
            get => GetItemProperty(() => Username);
            set => SetItemProperty(() => Username, value);
        }

        /// <summary>  
        /// Password for authentication method that requires it
        /// </summary>  
        public string Password
        {
            get => GetItemProperty(() => Password);
            set => SetItemProperty(() => Password, value);
        }

        /// <summary>  
        /// The minimum amount of time the event must exist for the Web Hook to be triggered
        /// </summary>  
        public TimeSpan? GracePeriod
        {
            get => GetItemProperty(() => GracePeriod);
            set => SetItemProperty(() => GracePeriod, value);
        }

        /// <summary>  
        /// Whether the Web Hook is enabled
        /// </summary>  
        public bool IsEnabled
        {
            get => GetItemProperty(() => IsEnabled);
            set => SetItemProperty(() => IsEnabled, value);
        }

        /// <summary>  
        /// Whether failed calls should be logged
        /// </summary>  
        public bool Logged
        {
            get => GetItemProperty(() => Logged);
            set => SetItemProperty(() => Logged, value);
        }

        /// <summary>  
        /// Date and time the last failed to trigger went off
        /// </summary>  
        public DateTime? LastFailedOn
        {
            get
            {
                // The stored value is converted with ToLocalTime for display; null stays null.
                var utcDateTime = GetItemProperty(() => LastFailedOn);

                if (utcDateTime == null)
                    return null;
                else
                    return utcDateTime.Value.ToLocalTime();
            }
        }

        /// <summary>  
        /// Number of times action failed to post
        /// </summary>  
        public int? FailedCount
        {
            get
            {
                // A missing count is shown as 0, so this nullable property does not return null.
                return Item.FailedCount ?? 0;
            }
        }

        public bool IncludeLinkedObjects
        {
            get => GetItemProperty(() => IncludeLinkedObjects);
            set
            {
                SetItemProperty(() => IncludeLinkedObjects, value);

                // The warning shows on every set to true, even when the value was already true,
                // because this call does not depend on a change.
                OnIncludeLinkedObjectsChanged();
            }
        }

        /// <summary>
        /// Call when the including of linked objects is changed.
        /// </summary>  
        public void OnIncludeLinkedObjectsChanged()
        {
            if (IncludeLinkedObjects)
            {
                DXMessageBox.Show(Resources.By_sending_Linked_Objects_all_objects_linked_to_the_event_will_be_sent_along_with_the_event_data_This_may_include_data_of_a_personal_nature_By_clicking_on_this_option_you_accept_this_risk, Resources.Warning,
                           MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        protected WebHookViewModel(WebHookInfo item)
            : base(item)
        {
        }

        public async static Task<WebHookViewModel> Create(FolderInfo folder, WebHookInfo webHook)
        {
            // The constructor is protected, so instances come through this DevExpress proxy
            // factory.
            var document = ViewModelSource.Create(() => new WebHookViewModel(webHook));

            document.Caption = document.CommonName ?? Resources.New_Web_Hook;
            document.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/link.png"));
            document.Folder = folder;

            // Only items without a key get these defaults; loaded items keep their stored values.
            if (document.Key == null)
            {
                document.Logged = true;
                document.IsEnabled = true;
            }

            return await Task.FromResult(document);
        }

        protected override async Task Initialize()
        {
            await base.LoadItem();
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CommonName))
            {
                // Blank or whitespace-only names fall back to the default caption, whereas Create
                // falls back only on null.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Web_Hook;
            }
        }

        private async Task ValidateUrl()
        {
            if (Url == null)
            {
                UrlError = Resources.Please_enter_a_url;
                return;
            }

            try
            {
                var uri = new Uri(Url);
                if (uri.Scheme != "http" && uri.Scheme != "https")
                {
                    UrlError = Resources.Url_scheme_must_be_http_or_https;
                    return;
                }

                // The lookup uses the punycode form of the host, so internationalised names
                // resolve; it needs the network and can delay saving.
                await Dns.GetHostEntryAsync(uri.IdnHost);
                UrlError = null;
            }
            catch (SocketException)
            {
                UrlError = Resources.No_such_host_is_known;
            }
            catch
            {
                UrlError = Resources.Please_enter_a_valid_url;
            }
        }

        public async override Task Saving()
        {
            try
            {
                // Validation finishes before IsSubmitting is set, because that setter raises a
                // notification for Url and the error text must already be current.
                await ValidateUrl();
                IsSubmitting = true;

                // HasErrors calls GetErrors(null), which reports nothing unless IsSubmitting is
                // true, as it now is.
                if (!HasErrors && IsDirty)
                {
                    // An empty Href takes the add path, and the item is replaced by the returned
                    // action cast to WebHookInfo.
                    if (string.IsNullOrEmpty(Href))
                    {
                        var alarmAction = await GlobalContext.Client.AddAlarmActionAsync(Folder, Item);
                        Item = (WebHookInfo)alarmAction;
                    }
                    else
                    {
                        await GlobalContext.Client.UpdateAlarmActionAsync(Item);
                    }

                    IsDirty = false;
                    Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(WebHookInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                }
            }
            catch (Exception ex)
            {
                // Any failure from validation or the client calls is shown in an error box rather
                // than thrown; IsDirty stays set in that case.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(WebHookViewModel), nameof(Saving)),
                           Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override void Delete(System.Action action)
        {
            // The action given to the base Delete deletes through the client, sends a refresh
            // without a name, and closes the document; errors are shown instead of thrown.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteAlarmActionAsync(Item);
                    Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(WebHookInfo), ItemKey = Item.Key });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(WebHookViewModel), nameof(Delete)),
                               Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };

            base.Delete(action);
        }

        public void Reset()
        {
            // Only the local item is cleared here. FailedCount and LastFailedOn have no setters,
            // so their notifications are raised by hand.
            Item.FailedCount = 0;
            Item.LastFailedOn = null;

            RaisePropertyChanged(() => FailedCount);
            RaisePropertyChanged(() => LastFailedOn);
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                // Besides its own notification, it raises the three properties whose errors depend
                // on this flag.
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => GracePeriod);
                RaisePropertyChanged(() => Url);
            }
        }
        private bool isSubmitting;

        /// <summary>
        /// With a null name all three checks run and the first error found is returned, so an empty
        /// name plus a bad URL give only the name message. A null GracePeriod passes, because only
        /// exactly zero fails.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new string[] { Resources.Please_enter_a_display_name };
            }

            if (propertyName == null || propertyName == nameof(GracePeriod))
            {
                if (IsSubmitting && GracePeriod == TimeSpan.Zero)
                    return new string[] { Resources.Grace_period_cannot_be_zero };
            }

            if (propertyName == null || propertyName == nameof(Url))
            {
                if (IsSubmitting && UrlError != null)
                    return new string[] { UrlError };
            }

            return null;
        }
        
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }
}
