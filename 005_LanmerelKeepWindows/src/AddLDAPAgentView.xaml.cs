/*
 * Code-behind for a dialog window whose constructor only loads its XAML layout.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class AddLDAPAgentView : DialogWindow
    {
        public AddLDAPAgentView()
        {
            InitializeComponent();
        }
    }
}
