/*
 * Dialog code-behind that awaits SetSkedTimeViewModel.Loaded on window load; DataContext must
 * already hold that view model.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class SetSkedTimeView : DialogWindow
	{
		public SetSkedTimeView()
		{
			InitializeComponent();
		}

		private async void SetSkedTimeLoaded(object sender, RoutedEventArgs e)
		{
			await ((SetSkedTimeViewModel)DataContext).Loaded();
		}
	}
}
