/*
 * Dialog code-behind that hands its load event to the view model.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows;

public partial class ChangeUsernameView : DialogWindow
{
    public ChangeUsernameView()
    {
        InitializeComponent();
    }

    private async void ChangeUsernameLoaded(object sender, RoutedEventArgs e)
    {
        // DataContext must already hold a ChangeUsernameViewModel here, or the cast throws.
        await ((ChangeUsernameViewModel) DataContext).Loaded();
    }
}
