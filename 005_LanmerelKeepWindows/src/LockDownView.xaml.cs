/*
 * Code-behind for the lock-down window: it starts the view model's async loading once the window
 * has loaded, and asks for confirmation before the window may close.
 */
using System.ComponentModel;
using System.Windows;

using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public partial class LockDownView
    {
        public LockDownView()
        {
            InitializeComponent();
        }

        private async void LockDownLoaded(object sender, RoutedEventArgs e)
        {
            await ((LockDownViewModel)DataContext).Loaded();
        }

        /// <summary>
        /// Every close attempt shows this prompt, including the Close call from OnlineMode. The
        /// default answer is No, and No cancels the close and keeps the window open.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            var result = DXMessageBox.Show(Windows.Properties.Resources.Would_you_like_to_return_to_online_mode, Windows.Properties.Resources.Attention, MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No);
            e.Cancel = result == MessageBoxResult.No;
        }
    }
}
