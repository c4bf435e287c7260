/*
 * Hosts a WPF settings panel that hands its load and unload events to the PanelViewModel in its
 * DataContext, and adjusts each editor the DevExpress data layout generates: text editors are
 * left-aligned, and editors bound to EditValue are rebound so each keystroke updates the source
 * and surfaces data errors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;

namespace Lanmerel.Keep.Windows
{
    public partial class InstanceSettingsView : UserControl
    {
        public InstanceSettingsView()
        {
            InitializeComponent();
            // DataContext must already be a PanelViewModel when the control loads or unloads, or
            // the cast throws.
            Loaded += async (sender, e) => { await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += (sender, e) => { ((PanelViewModel)DataContext).Unloaded(); };
        }

        private void DataLayoutControl_OnAutoGeneratingItem(object sender, DataLayoutControlAutoGeneratingItemEventArgs e)
        {
            // Content that is not a BaseEdit gives null, and the null-conditional below then skips
            // rebinding.
            var editValueRecipient = ((LayoutItem)e.Item).Content as BaseEdit;

            if (editValueRecipient is TextEdit textEdit)
                textEdit.HorizontalContentAlignment = HorizontalAlignment.Left;

            var bindingInformation = editValueRecipient?.GetBindingExpression(BaseEdit.EditValueProperty);
            if (bindingInformation != null)
            {
                var binding = bindingInformation.ParentBinding;
                // Only the path is carried over; any other settings on the generated binding are
                // dropped.
                editValueRecipient.SetBinding(
                    BaseEdit.EditValueProperty,
                    new Binding
                    {
                        Path = binding.Path,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        ValidatesOnDataErrors = true
                    }
                );
            }
        }
    }
}
