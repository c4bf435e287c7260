/*
 * Code-behind whose load handler awaits the update view model's Loaded method.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class UpdateView
	{
		public UpdateView()
		{
			InitializeComponent();
		}

		private async void UpdateLoaded(object sender, RoutedEventArgs e)
		{
			// The cast throws if DataContext is any other type.
			var viewModel = (UpdateViewModel) DataContext;

			await viewModel.Loaded();
		}
	}
}
