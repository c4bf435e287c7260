using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ReaderView.xaml
    /// </summary>
    public partial class ReaderView : UserControl
    {
        public ReaderView()
        {
            InitializeComponent();

            // we have to wait for loaded to apply our settings to the
            // sub visualtree. The view is loaded independent of its visualtree.
            this.Loaded += (async (sender, e) =>
            {
                await ((PanelViewModel)this.DataContext).Loaded();
            });

            this.Unloaded += ((sender, e) =>
            {
                ((PanelViewModel)this.DataContext).Unloaded();
            });
        }

        private void DataLayoutControl_OnAutoGeneratingItem(object sender, DataLayoutControlAutoGeneratingItemEventArgs e)
        {
            LayoutItem layoutItem = (LayoutItem)e.Item;
            BaseEdit editor = layoutItem.Content as BaseEdit;

            // left align editors!
            if (editor is TextEdit textEditor)
                textEditor.HorizontalContentAlignment = HorizontalAlignment.Left;

            // by default PropertyEdit only validates on lost focus. This changes it to prop changed.
            var be = editor?.GetBindingExpression(BaseEdit.EditValueProperty);
            if (be != null)
            {
                var bind = be.ParentBinding;
                editor.SetBinding(BaseEdit.EditValueProperty, new Binding
                {
                    Path = bind.Path,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    ValidatesOnDataErrors = true
                });
            }
        }

        private void TabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            // No focus is moved on the first selection, when the old item is null, so loading the
            // view does not take keyboard focus.
            if (e.OldSelectedItem != null)
            {
                ((DevExpress.Xpf.Core.DXTabItem)e.NewSelectedItem).Focus();
            }
        }
    }
}
