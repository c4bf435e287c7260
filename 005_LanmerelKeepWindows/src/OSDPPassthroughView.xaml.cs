/*
 * Dialog window that tells its view model to close when the window closes.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class OSDPPassthroughView : DialogWindow
    {
        public OSDPPassthroughView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws unless DataContext is an OSDPPassthroughViewModel.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            ((OSDPPassthroughViewModel)DataContext).Close();
        }
    }
}
