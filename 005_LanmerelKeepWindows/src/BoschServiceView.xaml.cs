/*
 * Dialog code-behind whose event handler awaits the asynchronous Loaded method of the view model
 * set as its DataContext.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for BoschServiceView.xaml
    /// </summary>
    public partial class BoschServiceView : DialogWindow
    {
        public BoschServiceView()
        {
            InitializeComponent();
        }

        private async void BoschServiceLoaded(object sender, RoutedEventArgs e) {
            // DataContext must already be a BoschServiceViewModel when this runs, or the cast
            // throws InvalidCastException.
            await ( (BoschServiceViewModel)DataContext ).Loaded();
        }
    }
}
