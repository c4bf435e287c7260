/*
 * Dialog window code-behind; the constructor just builds its XAML-defined content through
 * InitializeComponent.
 */
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows {
    public partial class DeleteAgreementView : DialogWindow {
        public DeleteAgreementView() {
            InitializeComponent();
        }
    }
}
