/*
 * Dialog window code-behind whose load handler passes the work to its view model's asynchronous
 * Loaded method.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class QrLoginView : DialogWindow
    {
        public QrLoginView() : base()
        {
            InitializeComponent();
        }

        private async void QrLoginViewLoaded(object sender, RoutedEventArgs e)
        {
           // The cast throws unless DataContext already holds a QrLoginViewModel.
           await ((QrLoginViewModel)DataContext).Loaded();
        }        
    }
}
