/*
 * Code-behind for the filter dialog window. After loading its XAML, it gives keyboard focus to the
 * DisplayName control.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Interaction logic for SetFilterView.xaml
    /// </summary>
    public partial class SetFilterView : DialogWindow {

        public SetFilterView() {
            InitializeComponent();
            this.DisplayName.Focus();
        }
    }
}
