/*
 * Drives a modal dialog where the signed-in user turns two-factor authentication on or off, picks
 * SMS or QR delivery, and confirms a mobile number with a texted code. ShowDialog creates the POCO
 * view model, stores the folder and password, and blocks on the window. Initialize loads the
 * current user and person together, then the person's mobile phone, which needs CurrentPerson.
 * Behaviour hangs off the DevExpress On...Changed callbacks: toggling
 * EnableTwoFactorAuthentication calls the server with Password, while Verify saves an edited
 * number and texts a six-digit Code that ConfirmationCode must match.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents the <see cref="ConfigureTwoFactorAuthenticationViewModel"/> class.
    /// </summary>
    public class ConfigureTwoFactorAuthenticationViewModel : PanelViewModel
    {
        /// <summary>
        /// Gets/Sets the Addresses.
        /// </summary>
        private AddressInfo[] Addresses { get; set; } = new AddressInfo[0];

        /// <summary>
        /// Gets/Sets the MobilePhone.
        /// </summary>
        private PhoneInfo MobilePhone { get; set; } = new PhoneInfo();

        /// <summary>
        /// Gets/Sets the ConfigureTwoFactorAuthenticationView.
        /// </summary>
        private ConfigureTwoFactorAuthenticationView ConfigureTwoFactorAuthenticationView { get; set; }

        /// <summary>
        /// Gets/Sets the ShowLoading.
        /// </summary>
        public override bool ShowLoading => !IsInitialized && (!EnableTwoFactorAuthentication || (EnableTwoFactorAuthentication && QrCode != null));

        /// <summary>
        /// Gets/Sets the CurrentPerson.
        /// </summary>
        private PersonInfo CurrentPerson { get; set; }

        /// <summary>
        /// Gets/Sets the Password.
        /// </summary>
        public virtual string Password { get; set; }

        /// <summary>
        /// Gets/Sets the MobilePhoneNumber.
        /// </summary>
        public virtual string MobilePhoneNumber { get; set; }

        /// <summary>
        /// Gets/Sets the HasMobilePhoneNumber.
        /// </summary>
        public virtual bool HasMobilePhoneNumber { get; set; }

        /// <summary>
        /// Represents the OnMobilePhoneNumberChanged event.
        /// </summary>
        public void OnMobilePhoneNumberChanged()
        {
            // Called by the POCO proxy when MobilePhoneNumber changes; whitespace-only input such
            // as "  " counts as no number, so HasMobilePhoneNumber turns false.
            HasMobilePhoneNumber = !string.IsNullOrWhiteSpace(MobilePhoneNumber);
        }

        /// <summary>
        /// Gets/Sets the ConfirmationCode.
        /// </summary>
        public virtual string ConfirmationCode { get; set; }

        /// <summary>
        /// Represents the OnConfirmationCodeChanged event.
        /// </summary>
        public void OnConfirmationCodeChanged()
        {
            // Exact string match against the code Verify sent, so "42" does not match "000042". A
            // mismatch leaves IsConfirmationCodeValid as it was, so once true it stays true until
            // disabling two-factor resets it.
            if (ConfirmationCode == Code)
            {
                IsConfirmationCodeValid = true;
            }
        }

        /// <summary>
        /// Gets/Sets the Code.
        /// </summary>
        public virtual string Code { get; set; }

        /// <summary>
        /// Gets/Sets the IsConfirmationCodeValid.
        /// </summary>
        public virtual bool IsConfirmationCodeValid { get; set; } = false;

        /// <summary>
        /// Gets/Sets the EnableTwoFactorAuthentication.
        /// </summary>
        public virtual bool EnableTwoFactorAuthentication { get; set; }

        /// <summary>
        /// Gets/Sets the IsSmsEnabled.
        /// </summary>
        public virtual bool IsSmsEnabled { get; set; }

        /// <summary>
        /// Represents the OnIsSmsEnabledChanged event.
        /// </summary>
        public void OnIsSmsEnabledChanged()
        {
            // SMS and QR delivery exclude each other: switching SMS on turns QR off, and the
            // paired handler below does the reverse; switching either off changes nothing, so both
            // may be off.
            if (IsSmsEnabled)
            {
                IsQrCodeEnabled = false;
            }
        }

        /// <summary>
        /// Gets/Sets the IsQrCodeEnabled.
        /// </summary>
        public virtual bool IsQrCodeEnabled { get; set; }

        /// <summary>
        /// Represents the OnIsQrCodeEnabledChanged event.
        /// </summary>
        public void OnIsQrCodeEnabledChanged()
        {
            if (IsQrCodeEnabled)
            {
                IsSmsEnabled = false;
            }
        }

        /// <summary>
        /// Represents the OnEnableTwoFactorAuthenticationChanged event.
        /// </summary>
        public async void OnEnableTwoFactorAuthenticationChanged()
        {
            // Runs each time EnableTwoFactorAuthentication changes, including when LoadCurrentUser
            // copies the server flag into it; being async void, its errors surface only through
            // the catch below.
            try
            {
                if (EnableTwoFactorAuthentication)
                {
                    // The enable call is made only when the cached user shows two-factor off, so
                    // loading an account that already has it on makes no server call.
                    if (!GlobalContext.CurrentUser.TwoFactorEnabled)
                    {
                        await GlobalContext.Client.EnableTfaAsync(Password);
                        // Fetched only after the enable call returns; if either call throws,
                        // QrCode is left as it was and the error is shown.
                        QrCode = await GlobalContext.Client.GetTfaSecretAsQrCodeImage(Password);

                        // ShowLoading is computed and not tracked by the POCO proxy, so it is
                        // raised by hand; with the flag on it is true only while uninitialized and
                        // a QR image exists.
                        RaisePropertyChanged(() => ShowLoading);
                    }
                }
                else
                {
                    // Two-factor is removed on the server first; only when that succeeds are the
                    // cached user flag and local state cleared.
                    await GlobalContext.Client.RemoveTfaAsync(Password);
                    GlobalContext.CurrentUser.TwoFactorEnabled = false;

                    Code = null;
                    // Order matters: with Code already null, clearing ConfirmationCode can make
                    // its handler see null == null and set IsConfirmationCodeValid true, which the
                    // next line resets.
                    ConfirmationCode = null;
                    IsConfirmationCodeValid = false;
                    IsQrCodeEnabled = false;
                    IsSmsEnabled = false;
                    QrCode = null;
                }

                // Sent in both branches so receivers filtering on the user's folder and the
                // UserInfo type can reload that user; an earlier failure skips this message.
                Messenger.Default.Send(new RefreshRequired
                {
                    FolderKey = GlobalContext.CurrentUser.InFolderKey,
                    ForType = typeof(UserInfo),
                    ItemKey = GlobalContext.CurrentUser.Key,
                    CommonName = GlobalContext.CurrentUser.CommonName
                });
            }
            catch (Exception ex)
            {
                global::DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ConfigureTwoFactorAuthenticationViewModel), nameof(OnEnableTwoFactorAuthenticationChanged)), Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Gets/Sets the QrCode.
        /// </summary>
        public virtual byte[] QrCode { get; set; }

        /// <summary>
        /// Shows the <see cref="ConfigureTwoFactorAuthenticationView"/> as a dialog.
        /// </summary>
        /// <param name="folder">The <see cref="FolderInfo"/>.</param>
        /// <param name="password">A password.</param>
        /// <returns>A <see cref="ConfigureTwoFactorAuthenticationViewModel"/>.</returns>
        public static ConfigureTwoFactorAuthenticationViewModel ShowDialog(FolderInfo folder, string password)
        {
            var viewModel = ViewModelSource.Create(() => new ConfigureTwoFactorAuthenticationViewModel());
            viewModel.Folder = folder;
            // Kept for the later enable, QR, remove and login calls, which all pass it to the
            // server.
            viewModel.Password = password;

            viewModel.ConfigureTwoFactorAuthenticationView = new ConfigureTwoFactorAuthenticationView
            {
                Owner = GlobalContext.MainView,
                DataContext = viewModel,
            };

            // ShowDialog blocks until the window closes, so the caller receives the view model in
            // its final state.
            viewModel.ConfigureTwoFactorAuthenticationView.ShowDialog();
            return viewModel;
        }

        /// <summary>
        /// Represents an override of the <see cref="PanelViewModel"/> <see cref="Initialize"/> class.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        protected override async Task Initialize()
        {
            try
            {
                // LoadCurrentPerson reads GlobalContext.CurrentUser as it stands when it runs,
                // since both loads start together.
                await Task.WhenAll(new[]
                {
                    LoadCurrentUser(),
                    LoadCurrentPerson(),
                });

                await LoadMobilePhoneNumber();
            }
            catch (Exception ex)
            {
                // Only LoadCurrentPerson rethrows, so a failed person lookup lands here and closes
                // the dialog; user and phone load errors go to HandleException without a message
                // box and the dialog stays open.
                global::DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ConfigureTwoFactorAuthenticationViewModel), nameof(Initialize)), Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);

                Close();
            }
        }

        /// <summary>
        /// Loads the <see cref="UserInfo"/>.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        private async Task LoadCurrentUser()
        {
            try
            {
                GlobalContext.CurrentUser = await GlobalContext.Client.GetCurrentUserAsync();

                // Setting this fires its change handler; IsConfirmationCodeValid mirrors it so an
                // account that already has two-factor on starts as confirmed.
                EnableTwoFactorAuthentication = GlobalContext.CurrentUser.TwoFactorEnabled;
                IsConfirmationCodeValid = EnableTwoFactorAuthentication;
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ConfigureTwoFactorAuthenticationViewModel), nameof(LoadCurrentPerson));
            }
        }

        /// <summary>
        /// Loads the <see cref="PersonInfo"/>.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        private async Task LoadCurrentPerson()
        {
            try
            {
                // A user with no linked person gets an unsaved placeholder with empty arrays and
                // Key unset, which AddMissingMobilePhoneNumber later replaces with a saved record.
                CurrentPerson = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser) ??
                    new PersonInfo
                    {
                        CardAssignments = new CardAssignmentInfo[0],
                        Addresses = new AddressInfo[0],
                    };
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ConfigureTwoFactorAuthenticationViewModel), nameof(LoadCurrentPerson));
                throw;
            }
        }

        /// <summary>
        /// Loads the mobile phone number for the <see cref="PersonInfo"/>.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        private async Task LoadMobilePhoneNumber()
        {
            try
            {
                if (CurrentPerson.Key != null)
                {
                    var addresses = await GlobalContext.Client.GetAddressesForPersonAsync(CurrentPerson) ?? new AddressInfo[0];
                    // Takes the first PhoneInfo whose Type is "Mobile"; with none, an empty
                    // PhoneInfo stands in, and its Key later decides between adding and updating.
                    MobilePhone = addresses.OfType<PhoneInfo>().Where(x => x.Type == "Mobile").FirstOrDefault() ?? new PhoneInfo();
                    MobilePhoneNumber = MobilePhone.Number;
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(ConfigureTwoFactorAuthenticationViewModel), nameof(LoadCurrentPerson));
            }
        }

        /// <summary>
        /// Verifies that the mobile phone number on file is up to date and allows the user to request a new confirmation code via SMS.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        public async Task Verify()
        {
            try
            {
                // A declined prompt or failed save returns false and skips sending; an unchanged
                // number returns true and goes straight to sending.
                if (await AddMissingMobilePhoneNumber())
                {
                    var randomBytes = new byte[4];
                    using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(randomBytes);
                    }

                    // Four random bytes form a UInt32 reduced into 1..999998 and padded to six
                    // digits; for example 999999 % 999998 = 1, plus 1 = 2, sent as "000002".
                    Code = (1 + BitConverter.ToUInt32(randomBytes, 0) % 999998).ToString().PadLeft(6, '0');
                    // Addressed by CurrentPerson.Key; if sending fails, Code is already set even
                    // though no message went out.
                    await GlobalContext.Client.PushNotificationAsync(Folder, new PushNotificationRequest
                    {
                        PushNotificationType = PushNotificationTypes.Sms,
                        Message = Windows.Properties.Resources.Confirmation_Code + ": " + Code,
                        RecipientKeys = new[] { CurrentPerson.Key },
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError(nameof(ConfigureTwoFactorAuthenticationViewModel), nameof(Verify), ex);
            }
        }

        /// <summary>
        /// Adds a missing mobile number to the current person record.
        /// </summary>
        /// <returns>A <see cref="Task{TResult}"/> representing whether the add was successful.</returns>
        private async Task<bool> AddMissingMobilePhoneNumber()
        {
            try
            {
                // When the stored and edited numbers are equal, nothing is saved and the method
                // returns true without prompting.
                if (MobilePhone.Number != MobilePhoneNumber)
                {
                    // Cancel is the default button; any answer other than OK returns false so no
                    // code is sent.
                    if (global::DevExpress.Xpf.Core.DXMessageBox.Show(Windows.Properties.Resources.Mobile_phone_number_has_been_modified_To_proceed_with_the_verification_process_this_information_must_be_saved_Would_you_like_to_continue, Windows.Properties.Resources.Update, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Cancel) == System.Windows.MessageBoxResult.OK)
                    {
                        // A person without a Key has no saved record, so one is created, named
                        // after the username, and linked to the current user before a phone is
                        // attached.
                        if (CurrentPerson.Key == null)
                        {
                            CurrentPerson = await GlobalContext.Client.AddPersonAsync(Folder, new PersonInfo { GivenName = GlobalContext.CurrentUser.Username }, saveUser: false, saveMemberships: false);
                            await GlobalContext.Client.SetUserForPersonAsync(CurrentPerson, GlobalContext.CurrentUser);
                        }

                        // Without a Key the phone is added as a new Mobile entry; otherwise the
                        // existing one is updated in place, so MobilePhone.Number matches
                        // MobilePhoneNumber and the next Verify does not prompt again.
                        if (MobilePhone.Key == null)
                        {
                            MobilePhone = (PhoneInfo)await GlobalContext.Client.AddAddressAsync(CurrentPerson, new PhoneInfo
                            {
                                Type = "Mobile",
                                Number = MobilePhoneNumber,
                            });
                        }
                        else
                        {
                            MobilePhone.Number = MobilePhoneNumber;
                            await GlobalContext.Client.UpdateAddressAsync(MobilePhone);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError(nameof(ConfigureTwoFactorAuthenticationViewModel), nameof(AddMissingMobilePhoneNumber), ex);
                return false;
            }

            // Errors are shown and return false, so Verify sends no code.
            return true;
        }

        /// <summary>
        /// Sends a request to allow the user to update the two-factor settings.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        public async Task Send()
        {
            try
            {
                // Logs in again with the stored Password; any failure is shown in a message box
                // and nothing else changes.
                await GlobalContext.Client.LoginAsync(
                    GlobalContext.RootInstance.FullyQualifiedDomainName,
                    GlobalContext.FullUsername,
                    Password,
                    null,
                    null,
                    true
                );
            }
            catch (Exception ex)
            {
                global::DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ConfigureTwoFactorAuthenticationViewModel), nameof(Send)), Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Closes the <see cref="ConfigureTwoFactorAuthenticationView"/>.
        /// </summary>
        public void Ok()
        {
            // Only closes the window; enable and remove calls were already sent by
            // OnEnableTwoFactorAuthenticationChanged.
            ConfigureTwoFactorAuthenticationView.Close();
        }
    }
}
