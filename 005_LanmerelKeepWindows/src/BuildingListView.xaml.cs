/*
 * Backs a WPF user control whose constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for BuildingListView.xaml
    /// </summary>
    public partial class BuildingListView : UserControl
    {
        public BuildingListView()
        {
            // Builds the elements declared in the paired XAML; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
