/*
 * A dialog built from its markup. When its handler runs, it awaits the loading work of the
 * PlaybackSettingsViewModel set as its data context.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class PlaybackSettingsView : DialogWindow
    {
        public PlaybackSettingsView()
        {
            InitializeComponent();
        }

        private async void PlaybackSettingsLoaded(object sender, RoutedEventArgs e)
        {
            await ((PlaybackSettingsViewModel)DataContext).Loaded();
        }
    }
}
