/*
 * Code-behind for a user control: it hands load and unload events to the PanelViewModel in
 * DataContext, and turns hyphens into colons in a MAC address editor.
 */
using System;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    public partial class IPBridgeControllerView : UserControl
    {


        public IPBridgeControllerView()
        {
            InitializeComponent();

            this.Loaded += async (sender, e) =>
                        {
                            // DataContext must be a PanelViewModel, or the cast throws.
                            await (((PanelViewModel)DataContext).Loaded());
                        };

            this.Unloaded += (sender, e) =>
                        {
                            ((PanelViewModel)DataContext).Unloaded();
                        };
        }

        private void MACAddressTextChanged(object sender, TextChangedEventArgs e)
        {
            var textEdit = (TextEdit)sender;
            // The caret is saved first because assigning Text can move it. A same-length swap
            // keeps the index valid: in "AA-BB", caret 3 stays after the colon.
            int selectionStart = textEdit.SelectionStart;
            textEdit.Text = textEdit.Text.Replace("-", ":");
            textEdit.SelectionStart = selectionStart;
        }
    }
}
