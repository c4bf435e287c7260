/*
 * Dialog code-behind whose Loaded handler awaits Loaded on its DataContext, which must be a
 * SimulateCardReadViewModel for the cast to succeed.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class SimulateCardReadView : DialogWindow
	{
		public SimulateCardReadView()
		{
			InitializeComponent();
		}

		private async void SimulateCardReadLoaded(object sender, RoutedEventArgs e)
		{
			await ((SimulateCardReadViewModel)DataContext).Loaded();
		}
	}
}
