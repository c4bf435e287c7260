using System.Windows;

namespace Lanmerel.Keep.Windows.Plugins.OpenEye
{
    /// <summary>
    /// Interaction logic for ExportProgressDialog.xaml
    /// </summary>
    public partial class ExportProgressDialog : Window
    {
        /// <summary>
        /// True if the export was cancelled.
        /// </summary>
        public bool IsCanceled{ get; set; }

        public ExportProgressDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handler for the Cancel button.
        /// </summary>
        void Cancel(object sender, RoutedEventArgs e)
        {
			// Set before Close so that code reacting to the close already sees the cancel. Closing
			// from the title bar leaves this false.
			this.IsCanceled = true;
			this.Close();
        }
    }
}
