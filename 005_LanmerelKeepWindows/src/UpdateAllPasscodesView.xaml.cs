/*
 * Code-behind whose load handler passes startup work to the view model's awaited Loaded method.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class UpdateAllPasscodesView
	{
		public UpdateAllPasscodesView()
		{
			InitializeComponent();
		}

		private async void UpdateAllPasscodesLoaded(object sender, RoutedEventArgs e)
		{
			// DataContext must already be this view model type, or the hard cast throws.
			var viewModel = (UpdateAllPasscodesViewModel) DataContext;

			await viewModel.Loaded();
		}
	}
}
