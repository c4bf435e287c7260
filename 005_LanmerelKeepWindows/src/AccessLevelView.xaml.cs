/*
 * Code-behind for a WPF user control that edits an access level's door and elevator entries by
 * dragging rows between DevExpress grids. The constructor wires Loaded and Unloaded to the
 * PanelViewModel in DataContext, and OnDataContextChanged caches the typed AccessLevelViewModel
 * that every handler reads. Each drop handler either imports entries dragged from another access
 * level, skipping readers already present, or turns dragged hardware readers into new entries,
 * first asking for a schedule or elevator access level when all readers share a folder. OnDragOver
 * decides whether a drop is allowed. The selection handlers copy grid selection into each entry's
 * Selected flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.DateNavigator;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Microsoft.AspNet.SignalR.Client;
using DevExpress.Xpf.Core.ConditionalFormatting;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AccessLevelView.xaml
    /// </summary>
    public partial class AccessLevelView : UserControl
    {
        /// <summary>
        /// Set only by OnDataContextChanged. The handlers below use it without a null check, so
        /// they rely on DataContext already being an AccessLevelViewModel when a drag or selection
        /// happens.
        /// </summary>
        private AccessLevelViewModel AccessLevelViewModel { get; set; }

        public AccessLevelView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            // Both lambdas hard-cast DataContext to PanelViewModel, so any other DataContext type
            // throws InvalidCastException here.
            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };
            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A hard cast, so a DataContext of another type throws, while a null DataContext
            // leaves the property null.
            AccessLevelViewModel = (AccessLevelViewModel)DataContext;
        }

        private void OnDoorsDrop(object sender, GridDropEventArgs e)
        {

            // Entry rows mean the drag started in another access level grid, so this is an import
            // and not new reader entries.
            if (e.DraggedRows.OfType<AccessLevelEntryViewModel>().Any())
            {
                var sourceAccessLevelView = e.SourceControl.DataContext as AccessLevelViewModel;
                // A source grid whose context is not an AccessLevelViewModel, or one with the same
                // Item.Key, ends the drop without changes.
                if (sourceAccessLevelView != null && sourceAccessLevelView.Item.Key != AccessLevelViewModel.Item.Key) // do not allow import entries from same access level
                {
                    // Only a drop onto the data area imports anything. Other targets are consumed
                    // and ignored.
                    if (e.DropTargetType != DropTargetType.DataArea)
                    {
                        e.Handled = true;
                        return;
                    }
                    // The Where runs lazily while entries are added, so each check sees earlier
                    // additions. If two dragged rows share ReaderId 7 and no entry has it yet, the
                    // first is added and the second is skipped.
                    foreach (AccessLevelEntryViewModel item in e.DraggedRows.OfType<AccessLevelEntryViewModel>().Where((s) => !AccessLevelViewModel.AccessLevelEntries.Any((a) => a?.ReaderId == s?.ReaderId))) // do not allow duplicate entries
                    {
                        AccessLevelViewModel.AccessLevelEntries.Add(item);
                    }
                }
                else
                {
                    e.Handled = true;
                    return;
                }

            }
            else if (e.DraggedRows.OfType<HardwareItemViewModel>().All(((x) => (x.Item is DorveviaReaderInfo reader && reader.ElevatorType != DorveviaElevatorType.None)))) // doesn't allow add elevator entry to the access level
            {

                // All returns true on an empty sequence. A drop with no HardwareItemViewModel rows
                // therefore also shows this message.
                DXMessageBox.Show(Properties.Resources.Unable_to_add_elevator_reader_to_access_level, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            else
            {
                // The schedule dialog appears only when every dragged hardware row has the first
                // row's InFolderKey, and it lists only schedules in that folder. Mixed folders
                // skip the dialog.
                var sameFolder = e.DraggedRows.OfType<HardwareItemViewModel>().All((x) => x.Item.InFolderKey == e.DraggedRows.OfType<HardwareItemViewModel>().First().Item.InFolderKey);
                var searchViewModel = sameFolder ? SearchViewModel.ShowDialog(typeof(ScheduleInfo), Properties.Resources.Schedule, AccessLevelViewModel.Schedules.Where((x) => x.InFolderKey == e.DraggedRows.OfType<HardwareItemViewModel>().First().Item.InFolderKey).Select((x) => new BaseViewModel<ScheduleInfo>(x))) : null;
                // With no dialog, entries are created without a schedule. With a dialog, only the
                // Ok button continues. Cancel adds nothing.
                if (searchViewModel == null || searchViewModel.ButtonResult == PromptButtons.Ok)
                {
                    foreach (var draggedRow in e.DraggedRows) // adds the door  
                    {
                        if (draggedRow is HardwareItemViewModel hardwareElement1 && hardwareElement1.Item is DorveviaReaderInfo hardwareElement2)
                        {
                            // A reader is used only if its key is in Readers and it is not an
                            // elevator reader. Other rows in a mixed drag are skipped silently.
                            if (AccessLevelViewModel.Readers.Select((x) => x.Key).Contains(hardwareElement1.Item.Key) && hardwareElement2.ElevatorType == DorveviaElevatorType.None)
                            {
                                // This is a lazy query, evaluated by Any and again by the foreach
                                // below.
                                var readers = AccessLevelViewModel.AccessLevelEntries.Where((x) => x.ReaderId == hardwareElement1.Item.Key);
                                if (!readers.Any())
                                {
                                    // ScheduleId stays null when no dialog was shown. The entry's
                                    // schedule choices are limited to the reader's own folder.
                                    var newAccessLevelEntry = AccessLevelEntryViewModel.Create(null);
                                    newAccessLevelEntry.ReaderId = hardwareElement1.Item.Key;
                                    newAccessLevelEntry.ScheduleId = searchViewModel?.ItemKey;
                                    newAccessLevelEntry.Schedules = new ObservableCollection<ScheduleInfo>(AccessLevelViewModel.Schedules.Where((x) => x.InFolderKey == hardwareElement1.Item.InFolderKey));
                                    AccessLevelViewModel.AccessLevelEntries.Add(newAccessLevelEntry);
                                }
                                else if (searchViewModel != null)
                                {
                                    // An existing entry for this reader only has its schedule
                                    // replaced, and only when a schedule was chosen in the dialog.
                                    foreach (var item in readers)
                                    {
                                        item.ScheduleId = searchViewModel.ItemKey;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Marking the event handled on every path ends the grid's drop handling here.
            e.Handled = true;
        }

        private void OnDragOver(object sender, GridDragOverEventArgs e)
        {
            // Collects the dragged item type together with what GlobalContext.GetBaseTypes adds,
            // so the check below can match base types such as DorveviaReaderInfo.
            var draggedRowTypes = new List<Type>();
            // Equal counts are treated as a hardware-only drag. The type comes from the first
            // dragged reader, and a drag with no reader is refused at once.
            if (e.DraggedRows.OfType<IInfoViewModel>().Count() == e.DraggedRows.OfType<HardwareItemViewModel>().Count())
            {
                var type = e.DraggedRows.OfType<HardwareItemViewModel>().Where((x) => x.Item is DorveviaReaderInfo).FirstOrDefault()?.Item.GetType();
                if (type == null)
                {
                    e.AllowDrop = false;
                    e.Handled = true;
                    return;
                }
                GlobalContext.GetBaseTypes(type, draggedRowTypes);
            }
            else
            {
                // dynamic reads Item from the first IInfoViewModel row at runtime, since the
                // interface exposes no typed Item here.
                GlobalContext.GetBaseTypes((Type)((dynamic)e.DraggedRows.OfType<IInfoViewModel>().First()).Item.GetType(), draggedRowTypes);
            }

            var items = e.DraggedRows.OfType<HardwareItemViewModel>().Where((x) => x.Item is DorveviaReaderInfo);

            // A drop is allowed if a reader type was found and at least one dragged reader key is
            // in Readers, or if entry item types are being dragged. For example, dragging readers
            // A and B with only A in Readers is allowed, and the drop handler then adds only A.
            e.AllowDrop =
                ((draggedRowTypes.Any((x) => x == typeof(DorveviaReaderInfo)) && AccessLevelViewModel.Readers.Any((x) => items.OfType<IInfoViewModel>().Select((y) => y.Key).Contains(x.Key)))) ||
                    (draggedRowTypes.Any(x => x == typeof(AccessLevelEntryItem)) || draggedRowTypes.Any(x => x == typeof(AccessLevelElevatorEntryItem)));

            e.Handled = true;
        }

        /// <summary>
        /// Mirrors OnDoorsDrop for elevator entries: imports check ElevatorAccessLevelEntries, and
        /// only readers whose ElevatorType is not None are accepted.
        /// </summary>
        private void OnElevatorsDrop(object sender, GridDropEventArgs e)
        {

            if (e.DraggedRows.OfType<ElevatorAccessLevelEntryViewModel>().Any())
            {
                var sourceAccessLevelView = e.SourceControl.DataContext as AccessLevelViewModel;
                if (sourceAccessLevelView != null && sourceAccessLevelView.Item.Key != AccessLevelViewModel.Item.Key) // do not allow import entries from same access level
                {
                    if (e.DropTargetType != DropTargetType.DataArea)
                    {
                        e.Handled = true;
                        return;
                    }
                    foreach (ElevatorAccessLevelEntryViewModel item in e.DraggedRows.OfType<ElevatorAccessLevelEntryViewModel>().Where((s) => !AccessLevelViewModel.ElevatorAccessLevelEntries.Any((a) => a?.ReaderId == s?.ReaderId)))
                    { // do not allow duplicate entries
                        AccessLevelViewModel.ElevatorAccessLevelEntries.Add(item);
                    }
                }
                else
                {
                    e.Handled = true;
                    return;
                }

            }
            else if (e.DraggedRows.OfType<HardwareItemViewModel>().All(((x) => x.Item is DorveviaReaderInfo reader && reader.ElevatorType == DorveviaElevatorType.None)))
            {
                // Shown when every dragged hardware row is a non-elevator reader. As with doors,
                // an empty set of hardware rows also ends here.
                DXMessageBox.Show(Properties.Resources.Unable_to_add_reader_to_elevator_access_level, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            else
            {
                var sameFolder = e.DraggedRows.OfType<HardwareItemViewModel>().All((x) => x.Item.InFolderKey == e.DraggedRows.OfType<HardwareItemViewModel>().First().Item.InFolderKey);
                // The chosen key becomes ElevatorAccessLevelId. The dialog lists only elevator
                // access levels in the shared folder.
                var searchViewModel = sameFolder ? SearchViewModel.ShowDialog(typeof(ElevatorAccessLevelInfo), Properties.Resources.Elevator_Access_Levels, AccessLevelViewModel.ElevatorAccessLevels.Where((x) => x.InFolderKey == e.DraggedRows.OfType<HardwareItemViewModel>().First().Item.InFolderKey).Select((x) => new BaseViewModel<ElevatorAccessLevelInfo>(x))) : null;
                if (searchViewModel == null || searchViewModel.ButtonResult == PromptButtons.Ok)
                {
                    foreach (var draggedRow in e.DraggedRows)
                    {
                        if (draggedRow is HardwareItemViewModel hardwareElement1 && hardwareElement1.Item is DorveviaReaderInfo hardwareElement2)
                        {
                            // This is the reverse of the door check: only readers in Readers that
                            // are elevator readers get an elevator entry.
                            if (AccessLevelViewModel.Readers.Select((x) => x.Key).Contains(hardwareElement1.Item.Key) && hardwareElement2.ElevatorType != DorveviaElevatorType.None)
                            {
                                var readers = AccessLevelViewModel.ElevatorAccessLevelEntries.Where((x) => x.ReaderId == hardwareElement1.Item.Key);
                                if (!readers.Any())
                                {
                                    var newAccessLevelEntry = ElevatorAccessLevelEntryViewModel.Create(null);
                                    newAccessLevelEntry.ReaderId = hardwareElement1.Item.Key;
                                    newAccessLevelEntry.ElevatorAccessLevelId = searchViewModel?.ItemKey;
                                    newAccessLevelEntry.ElevatorAccessLevels = new ObservableCollection<ElevatorAccessLevelInfo>(AccessLevelViewModel.ElevatorAccessLevels.Where((x) => x.InFolderKey == hardwareElement1.Item.InFolderKey));
                                    AccessLevelViewModel.ElevatorAccessLevelEntries.Add(newAccessLevelEntry);
                                }
                                else if (searchViewModel != null) // if there is an elevator already and selected
                                {
                                    foreach (var item in readers)
                                    {
                                        // replace selected elevator entry
                                        item.ElevatorAccessLevelId = searchViewModel.ItemKey;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Handled is set on every path, as in OnDoorsDrop.
            e.Handled = true;
        }

        private void OnDoorsSelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // A lazy view over the grid's SelectedItems, re-enumerated for each entry in the loop.
            var items = Doors.SelectedItems.OfType<AccessLevelEntryViewModel>();
            // For each entry, no selection clears Selected, being in the selection sets it, and
            // otherwise it is cleared. The third test is always true whenever the second is false.
            foreach (var item in AccessLevelViewModel.AccessLevelEntries)
            {
                if (!items.Any()) item.Selected = false;
                else if (items.Any((x) => x == item)) item.Selected = true;
                else if (items.All((x) => x != item)) item.Selected = false;
            }
        }

        private void DoorsCheckEditChecked(object sender, RoutedEventArgs e)
        {
            // The header check box selects every row of the Doors grid.
            Doors.SelectAll();
        }

        private void DoorsCheckEditUnChecked(object sender, RoutedEventArgs e)
        {
            // Clearing the header check box clears the whole Doors grid selection.
            Doors.UnselectAll();
        }

        private void OnElevatorSelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // Same selection mirroring as OnDoorsSelectionChanged, applied to the Elevators grid
            // and ElevatorAccessLevelEntries.
            var items = Elevators.SelectedItems.OfType<ElevatorAccessLevelEntryViewModel>();
            foreach (var item in AccessLevelViewModel.ElevatorAccessLevelEntries)
            {
                if (!items.Any()) item.Selected = false;
                else if (items.Any((x) => x == item)) item.Selected = true;
                else if (items.All((x) => x != item)) item.Selected = false;
            }
        }

        private void ElevatorsCheckEditChecked(object sender, RoutedEventArgs e)
        {
            // The header check box selects every row of the Elevators grid.
            Elevators.SelectAll();
        }

        private void ElevatorsCheckEditUnChecked(object sender, RoutedEventArgs e)
        {
            // Clearing it clears the whole Elevators grid selection.
            Elevators.UnselectAll();
        }
    }
}
