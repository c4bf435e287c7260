using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for DorveviaControllerDataView.xaml
    /// </summary>
    public partial class DorveviaControllerDataView : DialogWindow
    {
        public DorveviaControllerDataView() => InitializeComponent();

        /// <summary>
        /// Wired to the window's Loaded event in XAML; async void, since WPF event handlers must
        /// return void.
        /// </summary>
        private async void ControllerInfoLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already hold a DorveviaControllerDataViewModel when the window
            // loads.
            var viewModel = DataContext as DorveviaControllerDataViewModel;
            await viewModel.Loaded();
        }
    }
}
