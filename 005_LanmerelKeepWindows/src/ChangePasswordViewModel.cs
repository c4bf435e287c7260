/*
 * Runs the modal change-password dialog in two modes. When a LoginViewModel is passed, the new
 * password is sent through a fresh login; otherwise the dialog resets the signed-in user's
 * password. ShowDialog wires up the view and blocks. Initialize loads the password policy for a
 * reset and sets CanChange, and each NewPassword change reruns CheckNewPassword, which refreshes
 * the requirement icons and CanChange. Ok validates the three fields through GetErrors, closes the
 * dialog on success or on any login result other than a complexity rejection, and leaves Result
 * for the caller.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;


namespace Lanmerel.Keep.Windows
{
    public class ChangePasswordViewModel : PanelViewModel, INotifyDataErrorInfo
    {
        private ChangePasswordView ChangePasswordView { get; set; }
        private LoginViewModel LoginViewModel { get; set; }
        public virtual string OldPassword { get; set; }
        /// <summary>
        /// The setter reruns CheckNewPassword on every assignment, so icons and CanChange track
        /// typing; until the first assignment the icons stay unset.
        /// </summary>
        public virtual string NewPassword
        {
            get => GetProperty(() => NewPassword);
            set
            {
                SetProperty(() => NewPassword, value);
                CheckNewPassword();
            }
        }
        private string OneTimePassword { get; set; }
        public virtual string ConfirmPassword { get; set; }
        /// <summary>
        /// Holds the LoginAsync result; Item2 carries the outcome code checked in Ok and Item3 the
        /// text shown for it.
        /// </summary>
        public Tuple<bool, string, string> Result { get; set; }
        public bool IsPasswordReset { get; set; }
        /// <summary>
        /// E.g. a minimum of 8 yields the first resource text, then 8, then the characters text;
        /// with no policy the number is 0.
        /// </summary>
        public string PasswordMinLength => $"{Properties.Resources.Password_length_must_be_at_least} {PasswordPolicy?.MinimumPasswordLength ?? 0} {Properties.Resources.characters}" ;
        public bool RequiresMinLength => (PasswordPolicy?.MinimumPasswordLength ?? 0) > 0;
        /// <summary>
        /// Comparing with true turns a missing policy into false, so nothing is required without
        /// one.
        /// </summary>
        public bool RequiresUpper => PasswordPolicy?.PasswordComplexity.HasFlag(PasswordComplexity.Upper) == true;
        public bool RequiresLower => PasswordPolicy?.PasswordComplexity.HasFlag(PasswordComplexity.Lower) == true;
        public bool RequiresNumber => PasswordPolicy?.PasswordComplexity.HasFlag(PasswordComplexity.Number) == true;
        public bool RequiresSpecial => PasswordPolicy?.PasswordComplexity.HasFlag(PasswordComplexity.Special) == true;
        /// <summary>
        /// Without a policy the minimum is 0, so this holds even for an empty password.
        /// </summary>
        public bool HasMinLength => (PasswordPolicy?.MinimumPasswordLength ?? 0) <= (NewPassword?.Length ?? 0);
        public bool HasUpper => !string.IsNullOrEmpty(NewPassword) && Regex.IsMatch(NewPassword, @"[A-Z]");
        public bool HasLower => !string.IsNullOrEmpty(NewPassword) && Regex.IsMatch(NewPassword, @"[a-z]");
        public bool HasNumber => !string.IsNullOrEmpty(NewPassword) && Regex.IsMatch(NewPassword, @"[\d]");
        /// <summary>
        /// Any character that is neither an ASCII letter nor a digit counts, so a space or 'é'
        /// satisfies the special-character rule.
        /// </summary>
        public bool HasSpecial => !string.IsNullOrEmpty(NewPassword) && Regex.IsMatch(NewPassword, @"[^\da-zA-Z]");
        public PasswordPolicy PasswordPolicy { get; set; }
        public bool CanChange { get; set; }
        public ImageSource UpperIcon { get; set; }
        public ImageSource LowerIcon { get; set; }
        public ImageSource SpecialIcon { get; set; }
        public ImageSource NumberIcon { get; set; }
        public ImageSource MinLengthIcon { get; set; }

        public static ChangePasswordViewModel ShowDialog(LoginViewModel loginViewModel = null, Dictionary<string,string> retryArgs = null, FolderInfo folder = null)
        {
            var vm = ViewModelSource.Create(() => new ChangePasswordViewModel());
            vm.LoginViewModel = loginViewModel;
            vm.IsPasswordReset = loginViewModel == null;
            vm.Folder = folder;
            // A one-time password from the retry arguments is passed to LoginAsync in Ok; without
            // that key it stays null.
            vm.OneTimePassword = retryArgs?.ContainsKey("OneTimePassword") == true ? retryArgs["OneTimePassword"] : null;
            vm.ChangePasswordView = new ChangePasswordView() { Owner = GlobalContext.MainView };

            vm.ChangePasswordView.DataContext = vm;
            vm.ChangePasswordView.ShowDialog();

            return vm;
        }

        protected override async Task Initialize()
        {
            if (IsPasswordReset)
            {
                // The signed-in user's policy wins; the folder's instance policy is fetched only
                // when the user has none.
                PasswordPolicy = GlobalContext.CurrentUser?.PasswordPolicy 
                    ?? (await GlobalContext.GetInstanceForFolder(Folder))?.PasswordPolicy;

                // Reset mode stays on only when the policy demands something, e.g. complexity None
                // with a minimum of 0 turns it off.
                IsPasswordReset = PasswordPolicy != null && (PasswordPolicy.PasswordComplexity > PasswordComplexity.None || PasswordPolicy.MinimumPasswordLength != 0);

                RaisePropertyChanged(() => IsPasswordReset);

                SetPolicy();
            }

            // When a policy applies, changing starts disabled until CheckNewPassword finds every
            // requirement met; otherwise it is allowed at once.
            CanChange = !IsPasswordReset;
            RaisePropertyChanged(() => CanChange);
        }

        public async Task Ok()
        {
            try
            {
                // Setting this first makes GetErrors report empty fields, which it ignores until a
                // submit.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (LoginViewModel != null)
                    {
                        Result = (await GlobalContext.LoginAsync(LoginViewModel.InstanceName, LoginViewModel.Username,
                            OldPassword, NewPassword, OneTimePassword, LoginViewModel.ServerEndpoint != (int)GobEndpoint.Private));
                        // A complexity rejection is shown with the server's text and keeps the
                        // dialog open; any other result closes it.
                        if (Result.Item2 == "password_doesnot_meet_complexity_rule")
                        {
                            DXMessageBox.Show(Result.Item3, Properties.Resources.Change_Password,
                                MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                            return;
                        }
                    }
                    else
                    {
                        await GlobalContext.Client.ResetPasswordAsync(OldPassword, NewPassword);
                    }

                    ChangePasswordView.Close();
                }
            }             
            catch (FailedOutcomeException e)
            {
                // Every failed outcome is reported and the dialog stays open.
                GlobalContext.DisplayError(nameof(ChangePasswordViewModel), nameof(GlobalContext.Client.ResetPasswordAsync), e);
            }
            catch (Exception)
            {
                // Any other failure is reported as a wrong old password; IsSubmitting stays set,
                // so field errors keep showing.
                DXMessageBox.Show(Properties.Resources.Unable_to_change_password_Old_password_is_incorrect, 
                    Properties.Resources.Change_Password, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }

        }

        public void SetPolicy()
        {
            // Without a policy the requirement properties have nothing new to report.
            if (PasswordPolicy == null)
            {
                return;
            }

            RaisePropertiesChanged(nameof(RequiresUpper), nameof(RequiresLower), nameof(RequiresNumber), nameof(RequiresSpecial),
                nameof(RequiresMinLength), nameof(PasswordMinLength));
        }

        public void CheckNewPassword()
        {
            MinLengthIcon = HasMinLength ? DXImageHelper.GetImageSource("/Images/Actions/Apply_16x16.png") : DXImageHelper.GetImageSource("/Images/Actions/Cancel_16x16.png");
            UpperIcon = HasUpper ? DXImageHelper.GetImageSource("/Images/Actions/Apply_16x16.png") : DXImageHelper.GetImageSource("/Images/Actions/Cancel_16x16.png");
            LowerIcon = HasLower ? DXImageHelper.GetImageSource("/Images/Actions/Apply_16x16.png") : DXImageHelper.GetImageSource("/Images/Actions/Cancel_16x16.png");
            NumberIcon = HasNumber ? DXImageHelper.GetImageSource("/Images/Actions/Apply_16x16.png") : DXImageHelper.GetImageSource("/Images/Actions/Cancel_16x16.png");
            SpecialIcon = HasSpecial ? DXImageHelper.GetImageSource("/Images/Actions/Apply_16x16.png") : DXImageHelper.GetImageSource("/Images/Actions/Cancel_16x16.png");

            RaisePropertiesChanged(nameof(UpperIcon), nameof(LowerIcon), nameof(NumberIcon), nameof(SpecialIcon), nameof(MinLengthIcon));

            // Each requirement passes when not demanded or when met, e.g. with Upper and Number
            // required and a minimum of 8, "Password1" passes while "password1" fails for lack of
            // an uppercase letter.
            CanChange = (!RequiresLower || HasLower) && (!RequiresUpper || HasUpper) && (!RequiresSpecial || HasSpecial) &&
                        (!RequiresNumber || HasNumber) && (!RequiresMinLength || HasMinLength);

            RaisePropertyChanged(() => CanChange);
        }
        
        public void Cancel()
        {
            ChangePasswordView.Close();
        }

        #region IsSubmitting

        private bool isSubmitting;
        public bool IsSubmitting 
        { 
            get => isSubmitting; 
            set 
            { 
                // Raising all three password fields lets their bindings pick up the submit-time
                // errors.
                isSubmitting = value; 
                RaisePropertyChanged(() => IsSubmitting); 
                RaisePropertyChanged(() => OldPassword);
                RaisePropertyChanged(() => NewPassword);
                RaisePropertyChanged(() => ConfirmPassword);
            } 
        }
        public IEnumerable GetErrors(string propertyName)
        {
            // With a null name every block runs and the first failure wins, in the order old, new,
            // empty confirmation, mismatch; so with old and new both empty, HasErrors sees only
            // the old-password error.
            if (propertyName == null || propertyName == nameof(OldPassword))
            {
                if (IsSubmitting)
                {
                    if (string.IsNullOrEmpty(OldPassword))
                    {
                        return new[] { Properties.Resources.Please_enter_your_old_password };
                    }
                }
            }

            if (propertyName == null || propertyName == nameof(NewPassword))
            {
                if (IsSubmitting)
                {
                    if (string.IsNullOrEmpty(NewPassword))
                    {
                        return new[] { Properties.Resources.Please_enter_a_new_password };
                    }
                }
            }

            if (propertyName == null || propertyName == nameof(ConfirmPassword))
            {
                if (IsSubmitting)
                {
                    if (string.IsNullOrEmpty(ConfirmPassword))
                    {
                        return new[] { Properties.Resources.Please_confirm_your_password };
                    }
                }
                if (IsSubmitting)
                {
                    // A mismatch such as "abc" against "abd" is reported on ConfirmPassword, not
                    // on NewPassword.
                    if (NewPassword != ConfirmPassword)
                    {
                        return new[] { Properties.Resources.Password_doesnt_match_confirm_password };
                    }
                }
            }

            return null;
        }
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

        #endregion
    }
}
