/*
 * Runs a modal dialog that renames the signed-in user. ShowDialog pre-fills the field with the
 * current username and blocks until the dialog closes. Ok validates through GetErrors, pushes the
 * change to the server through the shared current-user object, broadcasts a refresh for that user
 * and closes. Any failure past validation is turned into a message by HandleException and shown
 * while the dialog stays open.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public class ChangeUsernameViewModel : PanelViewModel, INotifyDataErrorInfo
	{
		private ChangeUsernameView ChangeUsernameView { get; set; }
		public virtual string Username { get; set; }

		public static ChangeUsernameViewModel ShowDialog()
		{
			var vm = ViewModelSource.Create(() => new ChangeUsernameViewModel());
			vm.Username = GlobalContext.CurrentUser.Username;
			vm.ChangeUsernameView = new ChangeUsernameView() { Owner = GlobalContext.MainView };			

			vm.ChangeUsernameView.DataContext = vm;
			vm.ChangeUsernameView.ShowDialog();

			return vm;
		}

		protected override Task Initialize()
		{
			// Nothing needs loading, so initialization completes at once.
			return Task.CompletedTask;
		}

		public async void Ok()
		{
			try
			{
				IsSubmitting = true;
				if (!HasErrors)
				{
					// The shared current user is changed for the server call and restored if the
					// update fails.
					var previousUsername = GlobalContext.CurrentUser.Username;
					GlobalContext.CurrentUser.Username = Username;
					// The update is awaited, so its errors reach the catch below and the dialog
					// stays open.
					try
					{
						await GlobalContext.Client.UpdateUserAsync(GlobalContext.CurrentUser);
					}
					catch
					{
						GlobalContext.CurrentUser.Username = previousUsername;
						throw;
					}
					// Sent only after a successful update, keyed by the user's folder, type, key
					// and common name.
					Messenger.Default.Send(new RefreshRequired()
					{
						FolderKey = GlobalContext.CurrentUser.InFolderKey,
						ForType = typeof(UserInfo),
						ItemKey = GlobalContext.CurrentUser.Key,
						CommonName = GlobalContext.CurrentUser.CommonName,
					});
					ChangeUsernameView.Close();
				}
			}
			catch(Exception ex)
			{
				// HandleException builds the shown text from the exception plus the class and
				// method names.
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ChangeUsernameViewModel), nameof(Ok)), 
					Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		
		public void Cancel()
		{
			ChangeUsernameView.Close();
		}

		#region IsSubmitting

		private bool isSubmitting;
		/// <summary>
		/// Raising Username too lets its binding show submit-time errors.
		/// </summary>
		public bool IsSubmitting { get => isSubmitting; set { isSubmitting = value; RaisePropertyChanged(() => IsSubmitting); RaisePropertyChanged(() => Username); } }
		public IEnumerable GetErrors(string propertyName)
		{
			if (propertyName == null || propertyName == nameof(Username))
			{
				if (IsSubmitting)
				{
					// Returning here keeps a null Username away from Regex.IsMatch below.
					if (string.IsNullOrEmpty(Username))
					{
						return new[] { Properties.Resources.Please_enter_a_user_name };
					}
				}
                if (IsSubmitting)
                {
                    // Allowed are ASCII letters, digits, '.', '_', '@', '-' and a backslash, e.g.
                    // "admin.ops@site" passes while "admin ops" fails on the space.
                    if (!Regex.IsMatch(Username, @"^[a-zA-Z0-9._@\-\\]+$"))
                    {
                        return new[] { Properties.Resources.Username_can_only_include_alphanumeric_characters_periods_and_at_signs };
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
