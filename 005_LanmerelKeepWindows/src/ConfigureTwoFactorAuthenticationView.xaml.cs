/*
 * Code-behind for a dialog window that, once loaded, awaits its view model's asynchronous Loaded
 * method.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ConfigureTwoFactorAuthenticationView.xaml
    /// </summary>
    public partial class ConfigureTwoFactorAuthenticationView : DialogWindow
    {
        public ConfigureTwoFactorAuthenticationView()
        {
            InitializeComponent();
        }

        private async void ConfigureTwoFactorAuthenticationLoaded( object sender, RoutedEventArgs e )
        {
            // DataContext must already hold this view model; a different type makes the cast
            // throw, and null makes the Loaded call throw.
            await ( (ConfigureTwoFactorAuthenticationViewModel) DataContext ).Loaded();
        }
    }
}
