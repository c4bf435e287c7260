/*
 * A dialog built from its markup that leaves its loading work to the PortViewModel in its data
 * context.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class PortView : DialogWindow
    {
        public PortView()
        {
            InitializeComponent();
        }

        private async void PortLoaded(object sender, RoutedEventArgs e)
        {
            await ((PortViewModel)DataContext).Loaded();
        }
    }
}
