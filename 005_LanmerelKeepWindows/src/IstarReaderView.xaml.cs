namespace Lanmerel.Keep.Windows
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.LayoutControl;

    /// <summary>
    /// IstarReaderView class
    /// </summary>
    public partial class IstarReaderView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IstarReaderView"/> class.
        /// </summary>
        public IstarReaderView()
        {
            this.InitializeComponent();
            // Requires a PanelViewModel DataContext; Loaded faults are not observed by any caller.
            this.Loaded += async (_, __) => await ((PanelViewModel)this.DataContext).Loaded();
            this.Unloaded += (_, __) => ((PanelViewModel)this.DataContext).Unloaded();
        }

        private void DataLayoutControl_OnAutoGeneratingItem(object sender, DataLayoutControlAutoGeneratingItemEventArgs e)
        {
            // Data bound properties don't respect theme defaults. This method
            // explicitly sets a horizontal content alignment (for edit controls).
            var contentControl = e.Item.Content as BaseEdit;
            // The as-cast above leaves contentControl null for items that are not BaseEdit
            // editors, and this check and the null-conditional below skip them.
            if (contentControl is TextEdit)
            {
                ((TextEdit)contentControl).HorizontalContentAlignment = HorizontalAlignment.Left;
            }

            // Data bound properties don't respect data validation. This method
            // explicitly sets update source trigger (to property changed) and
            // validate on data errors (to true).
            var expression = ((FrameworkElement)contentControl)?.GetBindingExpression(BaseEdit.EditValueProperty);
            if (expression != null)
            {
                // The binding is rebuilt from its path alone; other settings of the generated
                // binding, such as its mode or converter, are not carried over.
                var binding = expression.ParentBinding;

                ((FrameworkElement)contentControl).SetBinding(
                    BaseEdit.EditValueProperty,
                    new Binding
                    {
                        Path = binding.Path,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        ValidatesOnDataErrors = true
                    });
            }
        }

        private void TabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            // The focus moves to the newly selected tab only on a real switch, not on the first
            // selection when there is no old tab.
            if (e.OldSelectedItem != null)
            {
                ((DXTabItem)e.NewSelectedItem).Focus();
            }
        }
    }
}
