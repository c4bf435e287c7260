/*
 * Dialog window code-behind; construction only runs InitializeComponent to load the XAML-declared
 * content.
 */
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows {
    public partial class FloorplanCustomImageView : DialogWindow {
        public FloorplanCustomImageView() {
            InitializeComponent();
        }
    }
}
