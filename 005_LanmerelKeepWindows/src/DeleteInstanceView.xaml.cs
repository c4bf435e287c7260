/*
 * Dialog window whose constructor does nothing beyond loading its XAML layout with
 * InitializeComponent.
 */
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows {
    public partial class DeleteInstanceView : DialogWindow {
        public DeleteInstanceView() {
            InitializeComponent();
        }
    }
}
