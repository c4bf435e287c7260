/*
 * Code-behind for a user control that hands its load and unload events to the PanelViewModel in
 * its DataContext and adjusts the editors a DevExpress DataLayoutControl generates for each
 * property. Generated text editors are left-aligned, three named fields are disabled, the TimeZone
 * field becomes a key/value combo box, and edit bindings are rebuilt to update on each change.
 * Other handlers turn hyphens into colons and swallow wheel and arrow-key input.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Lanmerel.Keep.Windows;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows {
    public partial class ControllerView : UserControl {

        public ControllerView() {
            this.InitializeComponent();
            // DataContext is cast on each event, so it must already be a PanelViewModel or the
            // cast throws; Loaded can fire again after re-attachment.
            this.Loaded += async (sender, e) => {
                await ((PanelViewModel)this.DataContext).Loaded();
            };
            this.Unloaded += (sender, e) => {
                ((PanelViewModel)this.DataContext).Unloaded();
            };
        }

        private void DataLayoutControl_OnAutoGeneratingItem(object sender, DataLayoutControlAutoGeneratingItemEventArgs e) {
            var editor = ((LayoutItem)e.Item).Content as DevExpress.Xpf.Editors.BaseEdit;

            if (editor is TextEdit te_single) {
                ((Control)te_single).HorizontalContentAlignment = HorizontalAlignment.Left;
            }

            if (e.PropertyName == "TypeName" || e.PropertyName == "LastUpdatedOn" || e.PropertyName == "Version") {
                ((UIElement)editor).IsEnabled = false;
            }

            if (e.PropertyName == "TimeZone") {
                // The combo box shows each TimeZones item's Key and writes its Value back to
                // TimeZone.
                var ensEdit = new DevExpress.Xpf.Editors.ComboBoxEdit();
                ((DevExpress.Xpf.Editors.LookUpEditBase)ensEdit).DisplayMember = "Key";
                ((DevExpress.Xpf.Editors.LookUpEditBase)ensEdit).ValueMember = "Value";
                ensEdit.SetBinding(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty, new Binding("TimeZone") {
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
                ensEdit.SetBinding(DevExpress.Xpf.Editors.LookUpEditBase.ItemsSourceProperty, new Binding("TimeZones") {
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
                ((LayoutItem)e.Item).Content = ensEdit;
            }

            // Only the path is copied into the new binding, which pushes each edit to the source
            // at once and reports data errors; other settings of the generated binding are
            // dropped.
            var changeTrackingBinding = editor?.GetBindingExpression(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty);
            if (changeTrackingBinding != null) {
                Binding actualBinding = changeTrackingBinding.ParentBinding;
                editor.SetBinding(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty, new Binding() {
                    Path = actualBinding.Path,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    ValidatesOnDataErrors = true
                });
            }
        }

        private void MACAddressTextChanged(object sender, TextChangedEventArgs e) {
            var te = (DevExpress.Xpf.Editors.TextEdit)sender;
            // The caret is saved because assigning Text moves it; the swap keeps the length, e.g.
            // index 3 stays valid.
            int index = te.SelectionStart;
            ((DevExpress.Xpf.Editors.TextEditBase)te).Text = ((DevExpress.Xpf.Editors.TextEditBase)te).Text.Replace("-", ":");
            te.SelectionStart = index;
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // Every wheel event is stopped in the preview phase, before elements beneath receive
            // it.
            e.Handled = true;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Up || e.Key == Key.Down) {
                // Only Up and Down are swallowed; all other keys pass through.
                e.Handled = true;
            }
        }
    }
}
