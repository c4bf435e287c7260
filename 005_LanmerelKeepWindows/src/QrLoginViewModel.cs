/*
 * Shows a modal window with a QR code and closes it once polling on that code finishes. Initialize
 * renders the image from the code's first item and gives the second item to a QRThread for
 * configuring and polling. Create returns only after the window has closed, because ShowDialog
 * blocks until then.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Office.Extensions;
using Flurl;
using Flurl.Http;

namespace Lanmerel.Keep.Windows {
    public class QrLoginViewModel : PanelViewModel {
        private QrLoginView QrLoginView { get; set; }

        public virtual ImageSource Image { get; set; }

        public QRThread QrThread { get; set; }
        public static QrLoginViewModel Create() {
            var viewModel = ViewModelSource.Create(() => new QrLoginViewModel());
            viewModel.QrLoginView = new QrLoginView { Owner = GlobalContext.MainView, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            viewModel.QrLoginView.DataContext = viewModel;
            viewModel.QrLoginView.ShowDialog();
            return viewModel;
        }

        protected override async Task Initialize() {
            var qrCode = GlobalContext.CreateQRCode();
            this.Image = qrCode.Item1.ToImageSource();
            this.QrThread = new QRThread();
            this.QrThread.Configure(qrCode.Item2);

            // Polling starts only when configuration succeeds. Otherwise the code stays on screen
            // until the user closes the window.
            if(this.QrThread.IsConfigured)
            {
                await this.QrThread.StartPolling(qrCode.Item2);
                this.CloseView();
            }
        }

        public void CloseView() {
            // The polling token is cancelled before the window closes. This method is called both
            // after polling completes and on user request.
            this.QrThread.Token.Cancel();
            this.QrLoginView.Close();
        }

        public void Refresh() {
        }
    }
}
