/*
 * Dialog window whose load event awaits the Loaded method of its PermissionsViewModel data
 * context.
 */
using System;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class PermissionsView : DialogWindow
    {
        public PermissionsView()
        {
            InitializeComponent();
        }

        private async void PermissionsLoaded(object sender, RoutedEventArgs e)
        {
            // The cast throws unless DataContext is already a PermissionsViewModel.
            await ((PermissionsViewModel)DataContext).Loaded();
        }
    }
}
