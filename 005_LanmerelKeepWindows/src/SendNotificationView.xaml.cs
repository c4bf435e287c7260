using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SendNotificationView.xaml
    /// </summary>
    public partial class SendNotificationView : DialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the send notification view class.
        /// </summary>
        public SendNotificationView()
        {
            // Loads the XAML-defined controls, which include the hookup for the loaded handler
            // below.
            InitializeComponent();
        }

        /// <summary>
        /// Sets the default groups selected.
        /// </summary>
        /// <param name="sender">The element that raised the action.</param>
        /// <param name="e">The information about the event/routed event.</param>
        private async void SendNotificationLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be a SendNotificationViewModel when the window loads, or
            // this cast throws. Because the handler is async void, an exception from Loaded is not
            // returned to any caller.
            await ((SendNotificationViewModel)DataContext).Loaded();
        }
    }
}
