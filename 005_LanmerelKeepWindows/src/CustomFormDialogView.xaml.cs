/*
 * Dialog window code-behind whose constructor only loads its XAML markup via InitializeComponent.
 */
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows {
    public partial class CustomFormDialogView : DialogWindow {
        public CustomFormDialogView() {
            InitializeComponent();
        }
    }
}
