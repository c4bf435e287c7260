/*
 * Dialog code-behind that hands its load event to the view model.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows;

public partial class ConfigureLockdownView : DialogWindow
{
    public ConfigureLockdownView()
    {
        InitializeComponent();
    }

    private async void ConfigureLockdownLoaded(object sender, RoutedEventArgs e)
    {
        // DataContext must already hold a ConfigureLockdownViewModel here, or the cast throws.
        await ((ConfigureLockdownViewModel) DataContext).Loaded();
    }
}
