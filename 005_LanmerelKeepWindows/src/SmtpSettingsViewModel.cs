/*
 * An editor for the server's outgoing mail settings that loads them, binds their fields, validates
 * them and saves them. Initialize fetches the settings, or starts from an empty object when the
 * server returns none, and then refreshes every binding. Each property reads and writes through
 * that one SmtpSettings instance. Saving turns on validation, writes the settings back, calls
 * SetSmtpToLocalAsync and closes the window. A load failure shows an error and closes the
 * document.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.RichEdit;
using System.IO;
using DevExpress.Xpf.Core.Native;
using Lanmerel.Keep.WebApi.Model;
using WebApiWrapper = Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using System.Text.RegularExpressions;

namespace Lanmerel.Keep.Windows
{
    public class SmtpSettingsViewModel : DocumentViewModel<BaseInfo>, INotifyDataErrorInfo
    {
        #region Private Fields

        SmtpSettingsView SmtpSettingsView;

        bool isSubmitting;

        #endregion

        #region Private Properties

        SmtpSettings SmtpSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Passes null to the base document view model. The settings are fetched in Initialize
        /// instead.
        /// </summary>
        public SmtpSettingsViewModel() : base(null)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Before the settings load, the getter returns null and the setter drops the value, but a
        /// change notification is still raised. The other wrapped properties follow the same
        /// pattern.
        /// </summary>
        public string FromName { get => SmtpSettings?.FromName; set { if (SmtpSettings != null) { SmtpSettings.FromName = value; } RaisePropertyChanged(() => FromName);  } }

        public string FromAddress { get => SmtpSettings?.FromAddress; set { if (SmtpSettings != null) { SmtpSettings.FromAddress = value; } RaisePropertyChanged(() => FromAddress); } }

        public string Username { get => SmtpSettings?.Username; set { if (SmtpSettings != null) { SmtpSettings.Username = value; } RaisePropertyChanged(() => Username); } }

        public string Password { get => SmtpSettings?.Password; set { if (SmtpSettings != null) { SmtpSettings.Password = value; } RaisePropertyChanged(() => Password); } }

        public virtual bool ShowPassword { get; set; }

        public int Port { get => SmtpSettings?.Port ?? 0; set { if (SmtpSettings != null) { SmtpSettings.Port = value; } RaisePropertyChanged(() => Port); } }

        public string SmtpHost { get => SmtpSettings?.SmtpHost; set { if (SmtpSettings != null) { SmtpSettings.SmtpHost = value; } RaisePropertyChanged(() => SmtpHost); } }

        /// <summary>
        /// Before loading, this reports the enum's default value rather than null.
        /// </summary>
        public SecureSocketOptions SecureSocketOptions { get => SmtpSettings?.SecureSocketOptions ?? default(SecureSocketOptions); set { if (SmtpSettings != null) { SmtpSettings.SecureSocketOptions = value; } RaisePropertyChanged(() => SecureSocketOptions); } }

        #endregion

        #region Public Static Methods

        public static SmtpSettingsViewModel ShowDialog()
        {
            var viewModel = ViewModelSource.Create<SmtpSettingsViewModel>();

            viewModel.SmtpSettingsView = new SmtpSettingsView()
            {
                Owner = GlobalContext.MainView
            };

            viewModel.SmtpSettingsView.DataContext = viewModel;
            // The window opens non-modally. The settings arrive later through Initialize.
            viewModel.SmtpSettingsView.Show();

            return viewModel;
        }

        #endregion

        #region Protected Methods

        protected async override Task Initialize()
        {
            await LoadSmtpSettings();
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Password visibility is view state only, so this change does not reach the base
            // class's property-change handling.
            if (e.PropertyName == nameof(ShowPassword))
                return;
            base.OnPropertyChanged(sender, e);
        }

        #endregion

        #region Private Methods

        async Task LoadSmtpSettings()
        {
            try
            {
                var smtpSettings = await GlobalContext.Client.GetSmtpSettingsAsync();

                SmtpSettings = smtpSettings ?? new SmtpSettings();

                // An empty property name tells WPF bindings that every property changed, so all
                // fields re-read the loaded values.
                RaisePropertyChanged(string.Empty);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SmtpSettingsViewModel), nameof(LoadSmtpSettings)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Close();
            }
        }

        #endregion

        #region Public Methods

        public void ToggleShowPassword()
        {
            ShowPassword = !ShowPassword;
        }

        public override async Task Saving()
        {
            try
            {
                // Setting this raises notifications so bound fields re-query GetErrors and show
                // any messages before HasErrors is checked.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    await GlobalContext.Client.SetSmtpSettingsAsync(SmtpSettings);
                    // Runs only after SetSmtpSettingsAsync succeeds. If either call throws, the
                    // catch reports it and the window stays open with IsDirty unchanged.
                    await GlobalContext.Client.SetSmtpToLocalAsync();

                    IsDirty = false;
                    SmtpSettingsView.Close();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SmtpSettingsViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        public void Cancel()
        {
            SmtpSettingsView.Close();
        }

        #endregion

        #region INotifyDataErrorInfo Implementation

        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => FromName);
                RaisePropertyChanged(() => FromAddress);
                RaisePropertyChanged(() => Username);
                RaisePropertyChanged(() => SmtpHost);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns only the first failing rule in the order from name, from address, then host.
            // Port, username and password are never validated.
            if ((propertyName == null || propertyName == nameof(FromName)) && IsSubmitting && string.IsNullOrEmpty(FromName))
                return new string[] { Resources.Please_enter_a_from_name };

            if (propertyName == null || propertyName == nameof(FromAddress))
            {
                if (IsSubmitting && string.IsNullOrEmpty(FromAddress))
                    return new string[] { Resources.Please_enter_a_from_email };

                if (IsSubmitting && !Regex.IsMatch(FromAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                    return new string[] { Resources.Please_enter_a_valid_email_address };
            }

            if ((propertyName == null || propertyName == nameof(SmtpHost)) && IsSubmitting && string.IsNullOrEmpty(SmtpHost))
                return new string[] { Resources.Please_enter_a_SMTP_host };

            return null;
        }

        /// <summary>
        /// True whenever any rule fails. Every rule requires IsSubmitting, so this is always false
        /// before the first save.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged = delegate { };

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion
    }
}
