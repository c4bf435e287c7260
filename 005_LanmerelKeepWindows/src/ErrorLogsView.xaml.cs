/*
 * Code-behind for a WPF user control whose layout is defined in XAML.
 */
using DevExpress.Mvvm.UI;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class ErrorLogsView : UserControl
    {
        public ErrorLogsView()
        {
            // Builds the element tree declared in the paired XAML.
            InitializeComponent();
        }
    }
}
