/*
 * Asks the current user to re-enter their password in a modal dialog and checks it by logging in
 * with the root instance's domain name and the full username. Ok stores the result in
 * IsPasswordValid and sets IsSubmitting, whose setter re-raises Password so bound controls query
 * GetErrors again. The dialog closes only when no error remains.
 */
using System.Windows;
using System.ComponentModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public class PasswordViewModel : PanelViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Stays false until the first Ok, so GetErrors reports nothing while the user is still
        /// typing.
        /// </summary>
        private bool isSubmitting;

        // private
        private PasswordView PasswordView { get; set; }

        // data
        public virtual string Password { get; set; }
        public virtual bool IsPasswordValid { get; set; }

        /// <summary>
        /// Blocks until the dialog closes, then returns the view model holding the final Password
        /// and IsPasswordValid.
        /// </summary>
        public static PasswordViewModel ShowDialog()
        {
            var viewModel = ViewModelSource.Create(() => new PasswordViewModel());

            viewModel.PasswordView = new PasswordView
            {
                Owner = GlobalContext.MainView
            };
            viewModel.PasswordView.DataContext = viewModel;

            viewModel.PasswordView.ShowDialog();

            return viewModel;
        }

        protected override async System.Threading.Tasks.Task Initialize()
        {
            await System.Threading.Tasks.Task.CompletedTask;
        }

        public async System.Threading.Tasks.Task Ok()
        {
            try
            {
                var result = await GlobalContext.Client.LoginAsync(
                    GlobalContext.RootInstance.FullyQualifiedDomainName,
                    GlobalContext.FullUsername,
                    Password
                );

                // A login that succeeds, or fails only because a one-time password is required,
                // counts as a correct password.
                IsPasswordValid = (result.Item1 || result.Item2 == "one_time_password_required");

                // Set after IsPasswordValid because this setter triggers re-validation, which must
                // see the new result.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    PasswordView.Close();
                }
            }
            catch (System.Exception e)
            {
                // On an exception the message from HandleException is shown and the dialog stays
                // open.
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(PasswordViewModel), nameof(Ok)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public void Cancel()
        {
            PasswordView.Close();
        }


        // Implement `INotifyDataErrorInfo` so that password errors
        // display in UI.
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => Password); // "Re-validates" Password property.
            }
        }

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for errors on the whole object, which here are only the Password
            // errors; HasErrors uses that case.
            if (propertyName == null || propertyName == nameof(Password))
            {
                // An empty password takes precedence over the incorrect-password message.
                if (IsSubmitting && string.IsNullOrEmpty(Password))
                {
                    return new[] { Properties.Resources.Please_enter_a_password };
                }
                else if (IsSubmitting && !IsPasswordValid)
                {
                    return new[] { Properties.Resources.Password_is_incorrect };
                }
            }

            // No errors is returned as null, which HasErrors relies on.
            return null;
        }


        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            get
            {
                return GetErrors(null) != null;
            }
        }

        void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
