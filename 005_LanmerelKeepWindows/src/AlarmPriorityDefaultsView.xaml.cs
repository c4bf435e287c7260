/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class AlarmPriorityDefaultsView : UserControl
    {
        public AlarmPriorityDefaultsView()
        {
            InitializeComponent();
        }
    }
}
