/*
 * Code-behind for a floorplan editing view that forwards the view's Loaded and Unloaded events to
 * its view model, orders and filters a hardware grid, and turns mouse input on the floorplan into
 * selection, double-click editing and zoom. The typed view model is cached on each DataContext
 * change, and every mouse handler reads or writes that same object, so those handlers assume the
 * DataContext is an EditFloorplanViewModel.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;

namespace Lanmerel.Keep.Windows
{
	public partial class EditFloorplanView
	{
		/// <summary>
		/// Reassigned on every DataContext change, so it follows whichever view model is currently
		/// bound.
		/// </summary>
		private EditFloorplanViewModel EditFloorplanViewModel { get; set; }

		public EditFloorplanView()
		{
			InitializeComponent();
			this.DataContextChanged += OnDataContextChanged;
			// Loaded and Unloaded cast to the base PanelViewModel, so they work for any panel view
			// model, unlike the other handlers.
			this.Loaded += async (sender, e) => { await ((PanelViewModel)DataContext).Loaded(); };
			this.Unloaded += (sender, e) => { ((PanelViewModel)DataContext).Unloaded(); };
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			EditFloorplanViewModel = (EditFloorplanViewModel)DataContext;
		}

		private void OnCustomColumnSort(object sender, CustomColumnSortEventArgs e)
		{
			// Only the HardwareType column gets custom ordering; other columns keep the grid's
			// default sort.
			if (e.Column.FieldName != "HardwareType") return;
			if (e.Column.IsGrouped)
			{
				var compare = Comparer.Default.Compare(e.Value1, e.Value2);
				// Within a group, equal values return 0 and rows tie. Differing values are ordered
				// by source row index, so rows 3 and 7 of different types give -1: groups follow
				// list order, not alphabetical order.
				e.Result = compare != 0 ? e.ListSourceRowIndex1.CompareTo(e.ListSourceRowIndex2) : 0;
			}
			else
			{
				// Ungrouped, sorting this column keeps rows in source list order.
				e.Result = e.ListSourceRowIndex1.CompareTo(e.ListSourceRowIndex2);
			}
			// Without Handled the grid ignores Result and sorts normally.
			e.Handled = true;
		}

		private void FilterHardware(object sender, ItemClickEventArgs e)
		{
			// A row passes when its HardwareType equals the localized name of any checked type.
			var groupOperator = new GroupOperator(GroupOperatorType.Or);
			if (Reader.IsChecked ?? false)
			{
				groupOperator.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Readers, BinaryOperatorType.Equal));
			}
			if (Input.IsChecked ?? false)
			{
				groupOperator.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Inputs, BinaryOperatorType.Equal));
			}
			if (Output.IsChecked ?? false)
			{
				groupOperator.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Outputs, BinaryOperatorType.Equal));
			}
			if (Camera.IsChecked ?? false)
			{
				groupOperator.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Cameras, BinaryOperatorType.Equal));
			}
			if (Area.IsChecked ?? false)
			{
				groupOperator.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Areas, BinaryOperatorType.Equal));
			}
			if (Point.IsChecked ?? false)
			{
				groupOperator.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Points, BinaryOperatorType.Equal));
			}
			if (IntrusionOutput.IsChecked ?? false)
			{
				groupOperator.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Intrusion_Outputs, BinaryOperatorType.Equal));
			}
			if (Station.IsChecked ?? false)
			{
				groupOperator.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Stations, BinaryOperatorType.Equal));
			}
			// With nothing checked the filter is cleared rather than left as an empty Or group.
			HardwareList.FixedFilter = groupOperator.Operands.Any() ? groupOperator : null;
		}

		private void FloorplanMouseLeftButtonDown(object sender, MouseButtonEventArgs e) 
		{
			// Every left click replaces the selection, clearing it when the clicked element is not
			// draggable.
			EditFloorplanViewModel.SelectedItem = e.OriginalSource is FrameworkElement element  && element.DataContext is IDragResize resize 
					? resize : 
					null;
			// A double click on a label or link opens its editor and marks the event handled.
			if (e.ClickCount == 2 && e.OriginalSource is FrameworkElement originalSource) 
			{
				if (originalSource.DataContext is FloorplanLabelItemViewModel itemViewModel)
				{
					EditFloorplanViewModel.OpenNote(itemViewModel);
					e.Handled = true;
				}
				else if (originalSource.DataContext is FloorplanLinkItemViewModel floorplanLinkItemViewModel)
				{
					EditFloorplanViewModel.OpenFloorplanLink(floorplanLinkItemViewModel);
					e.Handled = true;
				}
			}
		}

		private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.OriginalSource is FrameworkElement element && element.DataContext is IDragResize resize)
			{
				EditFloorplanViewModel.SelectedItem = resize;
				// Only labels and hardware items switch the side panel; other draggable items keep
				// the current panel flags.
				if (EditFloorplanViewModel.SelectedItem is FloorplanLabelItemViewModel || EditFloorplanViewModel.SelectedItem is FloorplanHardwareItemViewModel)
				{
					EditFloorplanViewModel.IsPropertiesSelected = EditFloorplanViewModel.SelectedItem is FloorplanLabelItemViewModel;
					EditFloorplanViewModel.IsHardwareSelected = EditFloorplanViewModel.SelectedItem is FloorplanHardwareItemViewModel;
				}
			}
			else if (e.OriginalSource == Container || e.OriginalSource is ButtonChrome)
			{
				// Clicking empty canvas or a button chrome deselects.
				EditFloorplanViewModel.SelectedItem = null;
			}
		}

		private void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// A negative delta zooms out; zero or positive zooms in.
			if (e.Delta < 0)
			{
				((EditFloorplanViewModel)DataContext).ZoomOut();
				return;
			}
			((EditFloorplanViewModel)DataContext).ZoomIn();
		}
	}
}
