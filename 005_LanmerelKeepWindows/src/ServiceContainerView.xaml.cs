/*
 * Dialog code-behind that awaits the view model's Loaded when the window loads and rewrites dashes
 * typed in the MAC address editor as colons.
 */
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
	public partial class ServiceContainerView : DialogWindow
	{
		public ServiceContainerView()
		{
			InitializeComponent();
		}

		private async void ServiceContainerLoaded(object sender, RoutedEventArgs e)
		{
			await ((ServiceContainerViewModel)DataContext).Loaded();
		}

		private void MACAddressTextChanged(object sender, TextChangedEventArgs e)
		{
			var textEdit = (TextEdit)sender;
			var selectionBegin = textEdit.SelectionStart;
			textEdit.Text = textEdit.Text.Replace("-", ":");
			// Assigning Text moves the caret, so the saved position is restored; each swap is one
			// character for one, so the index still fits.
			textEdit.SelectionStart = selectionBegin;
		}
	}
}
