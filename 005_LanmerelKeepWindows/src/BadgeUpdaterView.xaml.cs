/*
 * Dialog code-behind that passes window load and unload to the data context as a PanelViewModel.
 * When a grid row is selected, it asks the BadgeUpdaterViewModel to load that row's person access
 * levels.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class BadgeUpdaterView : DialogWindow
    {
        public BadgeUpdaterView()
        {
            InitializeComponent();

            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        private void GridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // A cleared selection (null NewItem) loads nothing.
            if (DataContext is BadgeUpdaterViewModel viewModel && e.NewItem != null)
            {
                viewModel.LoadPersonAccessLevels((BadgeUpdaterItemViewModel)e.NewItem);
            }
        }
    }
}
