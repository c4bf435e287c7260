/*
 * Code-behind for the activity log user control; its constructor only builds the visual tree
 * declared in the matching XAML.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ActivityLogView.xaml
    /// </summary>
    public partial class ActivityLogView : UserControl
    {
        public ActivityLogView()
        {
            InitializeComponent();
        }
    }
}
