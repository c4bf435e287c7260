/*
 * Modal WPF dialog that gathers a server address, user name and password; callers preset and read
 * them through properties, and Ok makes ShowDialog return true.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows.Plugins.OpenEye
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window
	{
		public Login()
		{
			this.InitializeComponent();
		}

		public string ServerAddress
		{
			get
			{
				return this.ServerAddressComboBox.Text;
			}
			set
			{
				// Sets the selection, not the text, so a value matching no combo item may not
				// appear in the Text the getter reads.
				this.ServerAddressComboBox.SelectedValue = value;
			}
		}

		public string Username
		{
			get
			{
				return this.UsernameTextBox.Text;
			}
			set
			{
				this.UsernameTextBox.Text = value;
			}
		}

		public string Password
		{
			get
			{
				return this.PasswordBox.Password;
			}
			set
			{
				this.PasswordBox.Password = value;
			}
		}

		void Ok(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}
	}
}
