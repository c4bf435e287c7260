/*
 * Dialog code-behind whose Loaded handler casts DataContext to SetKeypadDisplayTextViewModel and
 * awaits its Loaded, so DataContext must be that type.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class SetKeypadDisplayTextView : DialogWindow
	{
		public SetKeypadDisplayTextView()
		{
			InitializeComponent();
		}

		private async void SetKeypadDisplayTextLoaded(object sender, RoutedEventArgs e)
		{
			await ((SetKeypadDisplayTextViewModel)DataContext).Loaded();
		}
	}
}
