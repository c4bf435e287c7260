/*
 * Dialog window that starts its view model's asynchronous load once the window has loaded.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class NotesView : DialogWindow
    {
        public NotesView()
        {
            InitializeComponent();
        }

        private async void NotesLoaded(object sender, RoutedEventArgs e)
        {
            // The cast throws unless DataContext is a NotesViewModel.
            await ((NotesViewModel)DataContext).Loaded();
        }
    }
}
