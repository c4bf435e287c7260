/*
 * Dialog window that passes its Loaded and Unloaded events to the view model set as its
 * DataContext, and awaits the asynchronous Loaded call.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class CreateZenitelExchangeView : DialogWindow
    {
        public CreateZenitelExchangeView()
        {
            InitializeComponent();
            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };
            
            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        /// <summary>
        /// Awaits Loaded on the DataContext cast to CreateZenitelExchangeViewModel; the cast throws
        /// if a different type is bound.
        /// </summary>
        private async void CreateZenitelExchangeLoaded(object sender, RoutedEventArgs e)
        {
            await ((CreateZenitelExchangeViewModel)DataContext).Loaded();
        }
    }
}
