/*
 * Code-behind for a WPF user control whose content comes from its XAML.
 */
namespace Lanmerel.Keep.Windows {

    /// <summary>
    /// GenerateReportsView
    /// </summary>
    public partial class GenerateReportsView : System.Windows.Controls.UserControl {

        public GenerateReportsView() {
            // Loads the XAML-defined content; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
