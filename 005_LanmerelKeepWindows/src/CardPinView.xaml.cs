/*
 * Dialog code-behind that hands its load event to the view model and moves keyboard focus into a
 * text editor.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows;

public partial class CardPinView : DialogWindow
{
    public CardPinView()
    {
        InitializeComponent();
    }

    private async void CardPinLoaded(object sender, RoutedEventArgs e)
    {
        await ((CardPinViewModel) DataContext).Loaded();
    }

    /// <summary>
    /// Runs on every visibility change, so Focus is called when the editor hides as well as when it
    /// shows.
    /// </summary>
    private void TextEditIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        ((DevExpress.Xpf.Editors.TextEdit) sender).Focus();
    }
}
