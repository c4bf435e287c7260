/*
 * Code-behind for a dialog window whose handler awaits its view model's asynchronous Loaded step.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class SmtpSettingsView : DialogWindow
    {
        public SmtpSettingsView()
        {
            InitializeComponent();
        }

        private async void SmtpSettingsLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already hold an SmtpSettingsViewModel, or this cast fails.
            await ((SmtpSettingsViewModel) DataContext).Loaded();
        }
    }
}
