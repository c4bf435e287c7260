/*
 * Code-behind for the elevator access level view. It forwards the control's Loaded and Unloaded
 * events to the view model, and it decides which floors can be picked when the floor selection
 * popup opens. A floor that any entry has selected is disabled wherever else it appears
 * unselected, so the same floor cannot be chosen twice.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Linq;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class ElevatorAccessLevelView : UserControl
    {
        public ElevatorAccessLevelView()
        {
            InitializeComponent();

            // Both handlers cast DataContext directly, so they throw unless the DataContext is a
            // PanelViewModel when the control loads or unloads.
            this.Loaded += async (sender, e) => await ((PanelViewModel)this.DataContext).Loaded();
            this.Unloaded += (sender, e) => ((PanelViewModel)this.DataContext).Unloaded();
        }

        #region Handle FloorSelection popup already selected floored
        private void OnPopupOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is ElevatorAccessLevelViewModel vm)
            {
                // Flattens every entry's selected floors into one list; e.g. entry A holding
                // floors 1 and 2 and entry B holding 3 gives [1, 2, 3], so floor 1 is disabled in
                // B while B keeps floor 3 enabled.
                var visibleFlooreds = vm.ElevatorFloorEntries.Select(x => x.FloorMap.Where(y => y.Selected).Select(z => z.Floor)).SelectMany(i => i).ToList();

                foreach (var floor in vm.ElevatorFloorEntries)
                {
                    foreach (var flooredNumber in floor.FloorMap)
                    {
                        // A floor this entry has itself selected stays enabled so it can still be
                        // cleared. A floor that has been freed is enabled again.
                        if (visibleFlooreds.Contains(flooredNumber.Floor) && !flooredNumber.Selected)
                        {
                            flooredNumber.IsEnabled = false;
                        }
                        else
                        {
                            flooredNumber.IsEnabled = true;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
