/*
 * Code-behind for a dialog window whose constructor only builds the layout declared in its XAML
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for BatchAssignmentView.xaml
    /// </summary>
    public partial class BatchAssignmentView : DialogWindow
    {
        public BatchAssignmentView()
        {
            InitializeComponent();
        }
    }
}
