/*
 * Dialog code-behind that, once loaded, awaits Loaded on its DataContext, which must be a
 * SetLateToCloseViewModel or the cast throws.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class SetLateToCloseView : DialogWindow
	{
		public SetLateToCloseView()
		{
			InitializeComponent();
		}

		private async void SetLateToCloseLoaded(object sender, RoutedEventArgs e)
		{
			await ((SetLateToCloseViewModel)DataContext).Loaded();
		}
	}
}
