/*
 * Code-behind for the change-password dialog: focuses the password box and forwards Loaded to the
 * view model's Loaded task.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class ChangePasswordView : DialogWindow
	{
        public ChangePasswordView()
		{
			InitializeComponent();
			PasswordBox.Focus();
		}

		private async void ChangePasswordLoaded(object sender, RoutedEventArgs e)
		{
			await ((ChangePasswordViewModel)this.DataContext).Loaded();
		}

	}
}
