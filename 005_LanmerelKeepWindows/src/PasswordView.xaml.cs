/*
 * Code-behind for the password dialog; it builds the XAML-defined content and then gives keyboard
 * focus to the password box.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    public partial class PasswordView : DialogWindow, IComponentConnector
    {
        public PasswordView()
        {
            InitializeComponent();
            // Set focus to password box.
            PasswordBox.Focus();
        }
    }
}
