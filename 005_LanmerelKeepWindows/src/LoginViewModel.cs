/*
 * Drives the login dialog: the constructor restores saved credentials and connection details from
 * protected JSON files and maps the server address to a known gateway endpoint or a private one,
 * and ShowDialog checks for client updates before showing the view. Ok validates through the
 * IDataErrorInfo indexer and calls GlobalContext.LoginAsync. On failure it passes the returned
 * error code and message to Retry, which calls TryLogin repeatedly to show password-change or
 * one-time-password dialogs until TryLogin returns null. A successful login goes through LoggedIn,
 * which requires EULA acceptance, saves connection details and, when asked, credentials, and then
 * broadcasts the LoggedIn token. The IsLoggingIn flag is shared state: it switches validation on,
 * and Cancel only shuts the application down while it is false.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using Squirrel;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// View model for the login dialog
    /// </summary>
    public class LoginViewModel : ViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Credentials file
        /// </summary>
        private const string LoginSettingsFile = "Credentials.dat";

        /// <summary>
        /// Connection Details file
        /// </summary>
        private const string ConnectionDetailsFile = "ConnectionDetails.dat";

        /// <summary>
        /// Update location
        /// </summary>
        private const string UpdatePath = "https://updates.example/client";

        /// <summary>
        /// Flag indicating a login is in progress
        /// </summary>
        private bool isLoggingIn;

        /// <summary>
        /// Login View
        /// </summary>
        private LoginView LoginView { get; set; }

        /// <summary>
        /// Flag to determine if it's Keep
        /// </summary>
        public virtual bool IsKeep { get { return true; } }

        /// <summary>
        /// Login model
        /// </summary>
        private LoginModel Login { get; }

        /// <summary>
        /// The server address
        /// </summary>
        public string ServerAddress
        {
            // The address is stored in GlobalContext rather than in the Login model, and the
            // setter has no equality check, so every assignment raises a change notification.
            get { return GlobalContext.ServerAddress; }
            set
            {
                GlobalContext.ServerAddress = value;
                RaisePropertyChanged(() => ServerAddress);
            }
        }

        /// <summary>
        /// The Instance Name
        /// </summary>
        public string InstanceName
        {
            get => Login.InstanceName;
            set
            {
                // Assigning the same value again returns early, so no change notification is
                // raised.
                if (Login.InstanceName == value)
                {
                    return;
                }

                Login.InstanceName = value;
                RaisePropertyChanged(() => InstanceName);
            }
        }

        /// <summary>
        /// The user name
        /// </summary>
        public string Username
        {
            get => Login.Username;
            set
            {
                if (Login.Username == value)
                {
                    return;
                }

                Login.Username = value;
                RaisePropertyChanged(() => Username);
            }
        }

        /// <summary>
        /// The user password
        /// </summary>
        public string Password
        {
            get => Login.Password;
            set
            {
                if (Login.Password == value)
                {
                    return;
                }

                Login.Password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// The Language to use
        /// </summary>
        public string Language
        {
            get => GetProperty(() => Language);
            // DevExpress SetProperty calls OnLanguageChanged only when the stored value actually
            // changes, so assigning the same language again does not rewrite user settings.
            set => SetProperty(() => Language, value, OnLanguageChanged);
        }

        /// <summary>
        /// Remember my information
        /// </summary>
        public virtual bool RememberMe { get; set; }

        /// <summary>
        /// Remember me changed handler
        /// </summary>
        public void OnRememberMeChanged()
        {
            // Clearing RememberMe deletes the credentials file immediately. Setting it saves
            // nothing yet; the credentials are written only in LoggedIn.
            if (!RememberMe)
            {
                ObjectPersistence.DeleteJsonFile(Login, LoginSettingsFile);
            }
        }

        /// <summary>
        /// Gets or Sets the caption for the dialog window
        /// </summary>
        public virtual string Caption
        {
            // The caption is the login resource text, two spaces, and the assembly file version.
            // Assigned values are discarded.
            get => Resources.Lanmerel_Login + "  " + Version;
            set => _ = value;
        }

        /// <summary>
        /// Set to true if an update is available
        /// </summary>
        public virtual bool HasUpdate { get; set; }

        /// <summary>
        /// Host has updated
        /// </summary>
        public void OnHasUpdateChanged()
        {
            // Copies the update flag into GlobalContext so code outside this dialog can read it.
            GlobalContext.HasUpdate = HasUpdate;
        }

        /// <summary>
        /// Is in Region Canada
        /// </summary>
        public virtual bool IsRegionCanada { get; set; }

        /// <summary>
        /// Is in Region US
        /// </summary>
        public virtual bool IsRegionUSA { get; set; }

        /// <summary>
        /// Server Endpoint
        /// </summary>
        public virtual int ServerEndpoint
        {
            get => GetProperty(() => ServerEndpoint);
            set
            {
                // Each known endpoint forces its gateway address. Private or any other value keeps
                // the current ServerAddress, so a typed-in private address is not overwritten.
                SetProperty(() => ServerEndpoint, value);
                ServerAddress =
                    value == (int)GobEndpoint.Canada ? "https://ca.gateway.example" :
                    value == (int)GobEndpoint.USA ? "https://gateway.example" :
                    value == (int)GobEndpoint.EU ? "https://eu.gateway.example" :
                    ServerAddress;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// </summary>
        public LoginViewModel()
        {
            // The credentials file supplies the Login model. RememberMe is inferred: a saved
            // instance name means credentials were stored earlier.
            Login = LoadFromUserStorage();
            RememberMe = Login.InstanceName != null;
            // Falls back to the thread culture's two-letter code, for example "fr" for fr-CA.
            // Because the value changes here, OnLanguageChanged also saves the setting and
            // switches the translation culture.
            Language = UserSettings.Default.Language ?? Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

            // A saved connection details file takes precedence over the server address stored with
            // the credentials.
            if (File.Exists(Configuration.SettingsFolder + ConnectionDetailsFile))
            {
                var settings = ObjectPersistence.DeserializeFromProtectedJsonFile(new ConnectionDetailsModel(), ConnectionDetailsFile);
                InstanceName = settings.InstanceName;

                // Legacy addresses are rewritten to their gateway counterparts, so details saved
                // earlier still map to a known endpoint below.
                if (settings.ServerAddress == "https://ca.legacy.example")
                {
                    ServerAddress = "https://ca.gateway.example";
                }
                else if (settings.ServerAddress == "https://legacy.example")
                {
                    ServerAddress = "https://gateway.example";
                }
                else if (settings.ServerAddress == "https://eu.legacy.example")
                {
                    ServerAddress = "https://eu.gateway.example";
                }
                else
                {
                    ServerAddress = settings.ServerAddress;
                }
            }
            else
            {
                // Without connection details, the credentials' address is used only if those
                // credentials were remembered.
                if (RememberMe)
                {
                    ServerAddress = Login.ServerAddress;
                }
            }

            // Derives the endpoint from the address. An empty address gives Canada, and the
            // ServerEndpoint setter then fills in the Canada gateway. An unrecognised address
            // gives Private and is left unchanged.
            ServerEndpoint =
                ServerAddress == "https://ca.gateway.example" ? (int)GobEndpoint.Canada :
                ServerAddress == "https://gateway.example" ? (int)GobEndpoint.USA :
                ServerAddress == "https://eu.gateway.example" ? (int)GobEndpoint.EU :
                string.IsNullOrEmpty(ServerAddress) ? (int)GobEndpoint.Canada : (int)GobEndpoint.Private;
        }

        /// <summary>
        /// Shows the dialog
        /// </summary>
        /// <returns>The LoginViewModel</returns>
        public static async Task<LoginViewModel> ShowDialog(IdpToken idpToken = null)
        {
            // When IsMefNotLoaded is true, an error box is shown, Shutdown is broadcast, and the
            // method returns null.
            if (!GlobalContext.IsMefNotLoaded)
            {
                // Creating through ViewModelSource gives the DevExpress POCO subclass. That
                // subclass supplies change notification for virtual properties and resolves the
                // MessageBoxService property.
                var vm = ViewModelSource.Create(() => new LoginViewModel());
                vm.LoginView = new LoginView { Owner = (Window)GlobalContext.MainView };
                vm.LoginView.DataContext = vm;

                // The update check gets at most ten seconds. WaitAny blocks a pool thread, not the
                // UI thread. After a timeout the check keeps running, so HasUpdate can still
                // change later.
                await Task.Run(() => Task.WaitAny(vm.CheckForUpdate(), Task.Delay(10000)));

                // Without an identity-provider token, the modal login view is shown. With a token,
                // that login is tried first, and the view opens only if it fails.
                if (idpToken == null)
                {
                    vm.LoginView.ShowDialog();
                }
                else
                {
                    if (await GlobalContext.LoginIdpAsync(idpToken))
                    {
                        Messenger.Default.Send(Tokens.LoggedIn, Tokens.LoggedIn);
                        // This path returns without calling LoggedIn, so no EULA prompt appears
                        // and no details are saved.
                        return vm;
                    }

                    vm.LoginView.ShowDialog();
                }

                return vm;
            }
            else
            {
                DXMessageBox.Show(
                    Resources.The_application_could_not_run_due_to_an_environment_error,
                    Resources.Environment_Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                Messenger.Default.Send(Tokens.Shutdown, Tokens.Shutdown);
            }

            return null;
        }

        /// <summary>
        /// Handles the LanguageChanged Event
        /// </summary>
        private void OnLanguageChanged()
        {
            // Persists the choice before switching the culture, so the next start uses the same
            // language.
            UserSettings.Default.Language = Language;
            UserSettings.Default.Save();
            TranslationSource.Instance.CurrentCulture = new CultureInfo(Language);
        }

        /// <summary>
        /// Checks for a new update release
        /// </summary>
        public async Task CheckForUpdate()
        {
            try
            {
                // Skips the check when no update location is configured.
                if (string.IsNullOrWhiteSpace(UpdatePath))
                {
                    return;
                }

                // The Squirrel manager is disposed after one check. HasUpdate becomes true when
                // any release is waiting to be applied. Exceptions are passed to HandleException
                // and leave HasUpdate unchanged.
                using (var manager = new UpdateManager(UpdatePath))
                {
                    var info = await manager.CheckForUpdate();
                    HasUpdate = info.ReleasesToApply.Any();
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, "LoginViewModel", "CheckForUpdate");
            }
        }

        /// <summary>
        /// shows the update dialog
        /// </summary>
        public void Update()
        {
            // IsLoggingIn is true while the view closes, so any call to Cancel during the close
            // does not broadcast Shutdown.
            IsLoggingIn = true;
            LoginView.Close();
            IsLoggingIn = false;
            UpdateViewModel.ShowDialog();

            // A closed WPF window cannot be shown again, so a new LoginView is built and bound to
            // this instance after the update dialog.
            LoginView = new LoginView { Owner = (Window)GlobalContext.MainView };
            LoginView.DataContext = this;
            LoginView.ShowDialog();
        }

        /// <summary>
        /// Gets the messageboxservice
        /// </summary>
        public virtual IMessageBoxService MessageBoxService { get { return null; } }


        /// <summary>
        /// Tries to log in with a QR code
        /// </summary>
        public async Task QRLogin()
        {
            // The backing field is set directly, so no change notification is raised and the
            // validation bindings are not refreshed until the property is reset below.
            isLoggingIn = true;

            await Task.CompletedTask;

            var vm = QrLoginViewModel.Create();
            // The address and token response come from the QR view model's thread object. The
            // LoggedIn token is sent only when this call returns true.
            var result = await GlobalContext.LogQRAsync(vm.QrThread.Address, vm.QrThread.TokenResponse);
            if (result)
            {
                Messenger.Default.Send(Tokens.LoggedIn, Tokens.LoggedIn);
            }

            IsLoggingIn = false;
        }

        /// <summary>
        /// Ok command
        /// </summary>
        public async void Ok()
        {
            // IsLoggingIn must be true before IsValid is read, because the indexer reports errors
            // only while logging in. For example, an empty Username then yields the user-name
            // message, IsValid is false, and no server call is made.
            IsLoggingIn = true;

            if (IsValid)
            {
                try
                {
                    // The last argument is true only for the Private endpoint. Item1 of the result
                    // is success; Item2 and Item3 are the error code and message that Retry reads.
                    var result = await GlobalContext.LoginAsync(InstanceName, Username, Password, null, null, ServerEndpoint == (int)GobEndpoint.Private);
                    // A login that succeeds against a disabled root instance is handled like a
                    // failed one and goes to Retry.
                    if (result.Item1 && !GlobalContext.RootInstance.IsDisabled)
                    {
                        await LoggedIn();
                    }
                    else
                    {
                        await Retry(result);
                    }
                }
                catch (Exception ex)
                {
                    if (ex is FailedOutcomeException)
                    {
                        var outcomeException = (FailedOutcomeException)ex;
                        // A JSON response body is shown through its error_description field. A
                        // non-JSON body is reported as a failure to connect to the instance.
                        if (GlobalContext.IsValidJson(outcomeException.ResponseString))
                        {
                            var error = JsonConvert.DeserializeAnonymousType(outcomeException.ResponseString, new { error_description = string.Empty });
                            if (error != null)
                            {
                                MessageBoxService.Show(error.error_description);
                            }
                        }
                        else
                        {
                            // Server address was not found
                            MessageBoxService.Show(Resources.Unable_to_connect_to + " " + InstanceName);
                        }
                    }
                    else if (ex is ArgumentException) // happens for invalid usernames
                    {
                        // A ParamName of "fullUsername" gets the localized invalid-username text.
                        // Any other argument error shows its own message.
                        if (((ArgumentException)ex).ParamName == "fullUsername")
                        {
                            MessageBoxService.Show(Resources.Username_is_not_valid);
                        }
                        else
                        {
                            MessageBoxService.Show(ex.Message);
                        }
                    }
                    else
                    {
                        // Server address was not found
                        MessageBoxService.Show(Resources.Unable_to_connect_to + " " + InstanceName);
                    }
                }
            }

            // Reset on every path that returns normally, including validation failure, so
            // validation is switched off again.
            IsLoggingIn = false;
        }

        /// <summary>
        /// Retry
        /// </summary>
        /// <param name="result">The result</param>
        public async Task Retry(Tuple<bool, string, string> result)
        {
            // Seeds the loop with the server's error code and message. TryLogin returns null once
            // nothing more is to be tried.
            var retryAndOrError = true;
            var retryArgs = new System.Collections.Generic.Dictionary<string, string>
            {
                { "Error", result.Item2 },
                { "Message", result.Item3 }
            };

            while (retryAndOrError)
            {
                retryArgs = await TryLogin(retryArgs);
                retryAndOrError = retryArgs != null;
            }
        }

        /// <summary>
        /// Tries to login
        /// </summary>
        /// <param name="retryArgs">The retry arguments</param>
        /// <returns>The retry arguments otherwise null</returns>
        public async Task<System.Collections.Generic.Dictionary<string, string>> TryLogin(System.Collections.Generic.Dictionary<string, string> retryArgs)
        {
            // Offer to reset the password
            if (string.Equals(retryArgs["Error"], "new_password_required", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(retryArgs["Error"], "password_expired", StringComparison.OrdinalIgnoreCase))
            {
                // The login view is closed and cleared so the follow-up dialog stands alone. The
                // view is rebuilt further down if the flow ends without a login.
                LoginView?.Close();
                LoginView = null;
                var changePwdVm = ChangePasswordViewModel.ShowDialog(this, retryArgs);

                // A null Result means the dialog produced no outcome, so the code falls through to
                // show the original message.
                if (changePwdVm.Result != null)
                {
                    retryArgs = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "Error", changePwdVm.Result.Item2 },
                        { "Message", changePwdVm.Result.Item3 },
                        { "Password", changePwdVm.NewPassword }
                    };

                    // On success LoggedIn runs and null stops Retry. Any other failure except
                    // invalid_grant is returned, so Retry calls back with the new code. For
                    // example, "one_time_password_required" after a password change opens the
                    // one-time-password dialog next.
                    if (changePwdVm.Result.Item1)
                    {
                        await LoggedIn();
                        return null;
                    }
                    else if (!string.Equals(retryArgs["Error"], "invalid_grant", StringComparison.OrdinalIgnoreCase))
                    {
                        return retryArgs;
                    }
                }
            }

            // Ask for one time password
            else if (string.Equals(retryArgs["Error"], "one_time_password_required", StringComparison.OrdinalIgnoreCase))
            {
                LoginView?.Close();
                LoginView = null;
                var otpVm = TwoFactorAuthenticationViewModel.ShowDialog(this, retryArgs);

                if (otpVm.Result != null)
                {
                    // The new arguments carry the entered one-time password under its own key
                    // alongside the new error code and message.
                    retryArgs = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "Error", otpVm.Result.Item2 },
                        { "Message", otpVm.Result.Item3 },
                        { "OneTimePassword", otpVm.OneTimePassword }
                    };

                    // Handled the same way as the password branch: success ends the flow, and a
                    // non-invalid_grant error is returned for another pass.
                    if (otpVm.Result.Item1)
                    {
                        await LoggedIn();
                        return null;
                    }
                    else if (!string.Equals(retryArgs["Error"], "invalid_grant", StringComparison.OrdinalIgnoreCase))
                    {
                        return retryArgs;
                    }
                }
            }

            // Reached for unknown codes, dismissed dialogs, and invalid_grant. It shows the
            // Message from the current arguments.
            MessageBoxService.Show(retryArgs["Message"]);

            // IsLoggingIn is cleared before the view is rebuilt so Cancel works again. ShowDialog
            // blocks, so TryLogin returns only after the reopened view closes.
            if (LoginView == null)
            {
                IsLoggingIn = false;
                LoginView = new LoginView { Owner = (Window)GlobalContext.MainView };
                LoginView.DataContext = this;
                LoginView.ShowDialog();
            }

            return null;
        }

        /// <summary>
        /// EULA check before canceling
        /// </summary>
        public async Task ShowEula()
        {
            // The prompt appears only for users who have not yet accepted.
            var user = GlobalContext.CurrentUser;
            if (!user.AcceptedEULA)
            {
                // The true argument shows the dialog in forced mode, and its Accepted result is
                // stored on the current user.
                user.AcceptedEULA = EulaViewModel.ShowDialog(true).Accepted; // forced = true
                if (!user.AcceptedEULA)
                {
                    // The field is cleared directly so Cancel sees false and broadcasts Shutdown
                    // when the EULA is declined.
                    isLoggingIn = false;
                    Cancel();
                }
                else
                {
                    // The server is told of acceptance only after the user accepts in the dialog.
                    await GlobalContext.Client.AcceptEulaAsync();
                }

            }
        }

        /// <summary>
        /// Once logged in
        /// </summary>
        private async Task LoggedIn()
        {
           await ShowEula();
            // A declined EULA stops here: nothing is saved and LoggedIn is not broadcast.
            if (!GlobalContext.CurrentUser.AcceptedEULA)
            {
                return;
            }

            // Connection details are saved on every successful login, whatever RememberMe is set
            // to.
            ObjectPersistence.SerializeToProtectedJsonFile(new ConnectionDetailsModel() { ServerAddress = ServerAddress, InstanceName = InstanceName }, ConnectionDetailsFile);

            // Credentials are written when RememberMe is set, and always for the Private endpoint.
            if (RememberMe || ServerEndpoint == (int)GobEndpoint.Private)
            {
                SaveToUserStorage();
            }

            // Reapplies the current language, saving it and setting the translation culture,
            // before the rest of the app is told about the login.
            OnLanguageChanged();
            Messenger.Default.Send(Tokens.LoggedIn, Tokens.LoggedIn);
        }

        /// <summary>
        /// Cancel action
        /// </summary>
        public void Cancel()
        {
            // While a login is in progress, Cancel does nothing.
            if (!IsLoggingIn)
            {
                Messenger.Default.Send(Tokens.Shutdown, Tokens.Shutdown);
            }
        }

        /// <summary>
        /// Is Logging In
        /// </summary>
        public bool IsLoggingIn
        {
            get => isLoggingIn;
            set
            {
                // When the flag turns true, the four fields are re-raised so bindings re-query the
                // indexer and show their errors.
                isLoggingIn = value;

                RaisePropertyChanged(() => IsLoggingIn);

                if (IsLoggingIn)
                {
                    RaisePropertyChanged(() => ServerAddress);
                    RaisePropertyChanged(() => InstanceName);
                    RaisePropertyChanged(() => Username);
                    RaisePropertyChanged(() => Password);
                }
            }
        }

        /// <summary>
        /// Load the login details from the user storage
        /// </summary>
        /// <returns>the login model</returns>
        internal static LoginModel LoadFromUserStorage()
        {
            // Credentials are read from a protected JSON file into a fresh LoginModel.
            return ObjectPersistence.DeserializeFromProtectedJsonFile(new LoginModel(), LoginSettingsFile);
        }

        /// <summary>
        /// Save the login details to the user storage
        /// </summary>
        internal void SaveToUserStorage()
        {
            // The whole Login model is written, password included, to the protected credentials
            // file.
            ObjectPersistence.SerializeToProtectedJsonFile(Login, LoginSettingsFile);
        }

        /// <summary>
        /// Gets the error if any
        /// </summary>
        public string Error { get { return this[null]; } }

        /// <summary>
        /// Gets the errors for the given property name
        /// </summary>
        /// <param name="propertyName">The property name</param>
        /// <returns>A String representing the error if any</returns>
        public string this[string propertyName]
        {
            get
            {
                // A null name checks every field in order and returns the first error found, which
                // is how Error and IsValid work. Outside a login attempt no error is reported.
                if (propertyName == null || propertyName == "ServerAddress")
                {
                    if (IsLoggingIn && string.IsNullOrEmpty(ServerAddress))
                    {
                        return Resources.Please_enter_a_server_address;
                    }

                    if (IsLoggingIn && !Uri.IsWellFormedUriString(ServerAddress, UriKind.Absolute))
                    {
                        return Resources.Please_enter_a_valid_server_address;
                    }
                }

                if (propertyName == null || propertyName == "InstanceName")
                {
                    if (IsLoggingIn && string.IsNullOrEmpty(InstanceName))
                    {
                        return Resources.Please_enter_an_instance_name;
                    }
                }

                if (propertyName == null || propertyName == "Username")
                {
                    if (IsLoggingIn && string.IsNullOrEmpty(Username))
                    {
                        return Resources.Please_enter_a_user_name;
                    }
                }

                if (propertyName == null || propertyName == "Password")
                {
                    if (IsLoggingIn && string.IsNullOrEmpty(Password))
                    {
                        return Resources.Please_enter_a_password;
                    }
                }

                // A null result means no error, so IsValid is true.
                return null;
            }
        }

        /// <summary>
        /// Gets a flag determining if the model is valid
        /// </summary>
        public bool IsValid { get { return string.IsNullOrEmpty(Error); } }

        /// <summary>
        /// Gets the version to display
        /// </summary>
        public string Version
        {
            // The version is read from the file version of the executing assembly's file on disk.
            get => FileVersionInfo.GetVersionInfo(
                        Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Login
        /// </summary>
        public class LoginModel
        {
            /// <summary>
            /// Gets or sets the server address
            /// </summary>
            public string ServerAddress { get; set; }

            /// <summary>
            /// Gets or sets the instance name
            /// </summary>
            public string InstanceName { get; set; }

            /// <summary>
            /// Gets or sets the username
            /// </summary>
            public string Username { get; set; }

            /// <summary>
            /// Gets or sets the password
            /// </summary>
            public string Password { get; set; }
        }

        /// <summary>
        /// Connection details
        /// </summary>
        public class ConnectionDetailsModel
        {
            /// <summary>
            /// Gets or sets the server address
            /// </summary>
            public string ServerAddress { get; set; }

            /// <summary>
            /// Gets or sets the instance name
            /// </summary>
            public string InstanceName { get; set; }
        }
    }
}
