/*
 * A dialog built from its markup whose handler awaits loading by its data context.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class PulseElevatorReaderView : DialogWindow
    {
        public PulseElevatorReaderView()
        {
            InitializeComponent();
        }

        private async void PulseElevatorReaderLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is async void, so a failure in Loaded surfaces on the UI dispatcher
            // instead of to a caller.
            await ((PulseElevatorReaderViewModel)DataContext).Loaded();
        }
    }
}
