/*
 * Code-behind for an event type view. It forwards Loaded and Unloaded to the PanelViewModel in its
 * DataContext and adjusts each editor the DataLayoutControl generates: text editors become
 * left-aligned and read-only, check editors are disabled and the Token item is hidden. Each
 * editor's EditValue binding is then rebuilt so it updates the source on every change and reports
 * data errors.
 */
using DevExpress.Xpf.LayoutControl;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    public partial class EventTypeView : UserControl
    {
        public EventTypeView()
        {
            InitializeComponent();
            Loaded += async (s, e) => { await ((PanelViewModel) DataContext).Loaded(); };
            Unloaded += (s, e) => { ((PanelViewModel) DataContext).Unloaded(); };
        }

        private void DataLayoutControl_OnAutoGeneratingItem(object sender, DataLayoutControlAutoGeneratingItemEventArgs e)
        {
            var editor = e.Item.Content as BaseEdit;

            if (editor is TextEdit textEdit)
            {
                textEdit.HorizontalContentAlignment = HorizontalAlignment.Left;
                textEdit.IsReadOnly = true;
            }

            if (editor is CheckEdit checkEdit)
            {
                checkEdit.IsEnabled = false;
            }

            // Hidden keeps the item's layout space, unlike Collapsed.
            if (e.Item.Binding.Path.Path == "Token")
            {
                e.Item.Visibility = Visibility.Hidden;
            }

            // The null-conditional covers items whose content is not a BaseEdit.
            var bindingExpression = editor?.GetBindingExpression(BaseEdit.EditValueProperty);
            if (bindingExpression != null)
            {
                var bindingToClone = bindingExpression.ParentBinding;
                // Only Path is copied from the original binding; its other settings, such as mode
                // or converter, are dropped.
                editor.SetBinding(BaseEdit.EditValueProperty, new System.Windows.Data.Binding()
                {
                    Path = bindingToClone.Path,
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                    ValidatesOnDataErrors = true
                });
            }
        }
    }
}
