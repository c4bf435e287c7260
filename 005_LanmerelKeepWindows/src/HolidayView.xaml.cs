/*
 * Code-behind for the holiday view that forwards its Loaded and Unloaded events to the
 * PanelViewModel in its DataContext.
 */
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class HolidayView : UserControl
    {
        public HolidayView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
