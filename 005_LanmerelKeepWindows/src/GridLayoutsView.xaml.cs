/*
 * Code-behind for a dialog window; the constructor only loads the XAML layout, so all behavior
 * lives in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for GridLayoutsView.xaml
    /// </summary>
    public partial class GridLayoutsView : DialogWindow
    {
        public GridLayoutsView()
        {
            InitializeComponent();
        }
    }
}
