/*
 * Code-behind for the one-time-password dialog; focuses its text box on construction.
 */
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public partial class TwoFactorAuthenticationView : DialogWindow
    {
        public TwoFactorAuthenticationView()
        {
            InitializeComponent();
            TextBox.Focus();
        }
    }
}
