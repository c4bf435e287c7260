/*
 * Collects a one-time password as the second step of signing in. ShowDialog opens the modal window
 * for an existing LoginViewModel and can take a password from retry arguments, which then takes
 * priority over the login form's password. Send asks the server to issue a code and closes early
 * with a retry message when the server answers invalid_grant. Ok submits the code through
 * GlobalContext.LoginAsync and keeps the outcome in Result. INotifyDataErrorInfo validation stays
 * silent until IsSubmitting is set, then reports a missing code or a failed login, and the window
 * closes only when no error remains.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class TwoFactorAuthenticationViewModel : PanelViewModel, INotifyDataErrorInfo
    {
        private bool isSubmitting;
        private TwoFactorAuthenticationView TwoFactorAuthenticationView { get; set; }

        private LoginViewModel LoginViewModel { get; set; }

        public virtual string OneTimePassword { get; set; }

        private string Password { get; set; }

        /// <summary>
        /// Item1 is the success flag that GetErrors checks, Item2 is compared with invalid_grant,
        /// and Item3 is replaced with a user message. Cancel sets the whole result to null.
        /// </summary>
        public Tuple<bool, string, string> Result { get; set; }

        public static TwoFactorAuthenticationViewModel ShowDialog(LoginViewModel loginViewModel, Dictionary<string, string> retryArgs = null)
        {
            var viewModel = ViewModelSource.Create<TwoFactorAuthenticationViewModel>(() => new TwoFactorAuthenticationViewModel
            {
                LoginViewModel = loginViewModel,
                Password = (retryArgs != null && retryArgs.ContainsKey("Password")) ? retryArgs["Password"] : null,
                TwoFactorAuthenticationView = new TwoFactorAuthenticationView()
                {
                    Owner = GlobalContext.MainView
                }
            });
            viewModel.TwoFactorAuthenticationView.DataContext = viewModel;
            viewModel.TwoFactorAuthenticationView.ShowDialog();

            return viewModel;
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }
        public async Task Send()
        {
            try
            {
                Result = await GlobalContext.Client.LoginAsync(LoginViewModel.InstanceName, LoginViewModel.Username, Password ?? LoginViewModel.Password, null, null, true);

                // The comparison ignores case. The success flag and error code are kept, the third
                // item becomes the localized retry message, and the dialog closes so the caller
                // can show that message.
                if (string.Equals(Result.Item2, "invalid_grant", StringComparison.OrdinalIgnoreCase))
                {
                    Result = new Tuple<bool, string, string>(Result.Item1, Result.Item2, Properties.Resources.Unable_to_send_one_time_password_please_try_again);
                    TwoFactorAuthenticationView.Close();
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "PasswordViewModel", "Send"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        public async Task Ok()
        {
            try
            {
                // The last argument is true only when the login form selected the private server
                // endpoint.
                Result = await GlobalContext.LoginAsync(LoginViewModel.InstanceName, LoginViewModel.Username, Password ?? LoginViewModel.Password, null, OneTimePassword, LoginViewModel.ServerEndpoint == (int)GobEndpoint.Private);

                // Set after the result arrives so that GetErrors can check Result.Item1. The
                // setter also notifies for OneTimePassword, the only property GetErrors validates.
                IsSubmitting = true;
                // For example, a blank code yields the "please enter" error, and a wrong code
                // whose result has Item1 false yields "incorrect"; in both cases the window stays
                // open.
                if (!HasErrors)
                {
                    TwoFactorAuthenticationView.Close();
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "PasswordViewModel", "Ok"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        public void Cancel()
        {
            Result = null;
            TwoFactorAuthenticationView.Close();
        }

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
                RaisePropertyChanged(() => OneTimePassword);
            }
        }


        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for errors on the whole object, which is how HasErrors calls it.
            // The blank-code check runs first, so an empty field reports the missing code even
            // when a login result exists. Before the first submit, no error is returned.
            if (propertyName == null || propertyName == nameof(OneTimePassword))
            {
                if (IsSubmitting && string.IsNullOrEmpty(OneTimePassword))
                {
                    return new[] { Properties.Resources.Please_enter_a_one_time_password };
                }
                else if (IsSubmitting && !Result.Item1)
                {
                    return new[] { Properties.Resources.One_time_password_is_incorrect };
                }
            }
            return null;
        }
        /// <summary>
        /// True exactly when GetErrors(null) returns a message.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return GetErrors(null) != null;
            }
        }


        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
