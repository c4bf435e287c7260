/*
 * Dialog window code-behind with no logic of its own; constructing it just builds the controls
 * declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for HolidayGroupPickerView.xaml
    /// </summary>
    public partial class HolidayGroupPickerView : DialogWindow
    {
        public HolidayGroupPickerView()
        {
            InitializeComponent();
        }
    }
}
