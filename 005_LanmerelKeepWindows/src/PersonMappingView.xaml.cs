/*
 * A dialog window built from its markup that hands its loading work to its view model.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class PersonMappingView : DialogWindow
    {
        public PersonMappingView()
        {
            InitializeComponent();
        }

        private async void PersonMappingLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already hold a PersonMappingViewModel, or the cast throws.
            await ((PersonMappingViewModel)DataContext).Loaded();
        }
    }
}
