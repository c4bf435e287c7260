/*
 * Code-behind for a dialog window whose controls and layout come from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Interaction logic for CreateVisitorView.xaml
    /// </summary>
    public partial class CreateVisitorView : DialogWindow {
        public CreateVisitorView() {
            // Loads the markup-defined controls, so it must run before any named control is
            // accessed.
            InitializeComponent();
        }
    }
}
