/*
 * Code-behind for the user settings panel. It forwards the panel's Loaded and Unloaded events to
 * the PanelViewModel in DataContext, and pushes combo-box selections into
 * UserSettingsViewModel.UserSettings. It also re-selects the floorplan item that matches the bound
 * key once its combo box loads.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public partial class UserSettingsView : UserControl
    {
        public UserSettingsView()
        {
            InitializeComponent();

            // Both handlers cast DataContext to PanelViewModel, so they throw if the DataContext
            // is of any other type.
            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };
            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        private void ComboBoxEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (DataContext is UserSettingsViewModel vm && e.OldValue != e.NewValue)
            {
                // Any real change in the edited value resets StartupPanelActual to 1.
                vm.UserSettings.StartupPanelActual = 1;
            }
        }

        private void SelectedFloorplan_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox)?.SelectedItem is FloorplanInfo selectedItem)
            {
                var floorplan = (FloorplanInfo)((ComboBox)sender).SelectedItem;

                if (DataContext is UserSettingsViewModel vm && vm.UserSettings != null)
                {
                    // The key is written back only when it differs, because the StartupFloorPlan
                    // setter raises PropertyChanged, which marks the document dirty.
                    if (floorplan.Key != vm.UserSettings.StartupFloorPlan)
                    {
                        vm.UserSettings.StartupFloorPlan = floorplan.Key;
                    }
                }
            }
        }

        private void SelectedFloorplan_OnLoaded(object sender, RoutedEventArgs e)
        {
            var combo = (ComboBox)sender;
            if (combo.SelectedValue != null)
            {
                // The item is matched by comparing each FloorplanInfo's Key to SelectedValue as a
                // string; Cast throws if the combo holds other item types, and an unmatched value
                // leaves the selection unchanged.
                var selected = combo.Items.Cast<FloorplanInfo>().FirstOrDefault((item) => item.Key == (string)combo.SelectedValue);
                if (selected != null)
                {
                    combo.SelectedItem = selected;
                }
            }
        }
    }
}
