/*
 * Code-behind for a grid of elevator status rows: it passes a layout toggle to the view model,
 * builds a right-click menu for the clicked row, and adds a reader-status search to the grid's
 * filtering.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public partial class ElevatorStatusView : UserControl
	{
		public ElevatorStatusView()
		{
			InitializeComponent();
		}

		private void ChangeView(object sender, ItemClickEventArgs e)
		{
			((ElevatorStatusViewModel)DataContext).ChangeLayout();
		}

		private void GridControlMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			var gridControl = (GridControl)sender;
			var rowHandle = gridControl.View.GetRowHandleByMouseEventArgs(e);

			// Clicks outside any row, or on a group row, get no menu.
			if (rowHandle != GridControl.InvalidRowHandle && !gridControl.IsGroupRowHandle(rowHandle))
			{
				try
				{
					if (DataContext is ElevatorStatusViewModel vm)
					{
						var row = (ElevatorStatusItemViewModel)((RowData)(gridControl.View.GetRowElementByRowHandle(rowHandle).DataContext)).Row;
						// In reader view mode the menu targets the row's reader; otherwise it
						// targets the row's floor.
						var baseInfo = !vm.IsReaderViewMode ? row.Floor : (BaseInfo)row.Reader;

						var popup = new PopupMenu();
						popup.Placement = PlacementMode.MousePoint;

						var objectBehavior = new ObjectBehavior { Object = baseInfo };
						objectBehavior.Folder = ((ElevatorStatusViewModel)DataContext)?.Folder;
						objectBehavior.LoadObjectBehavior();

						foreach (var item in objectBehavior.PopupMenu.Items)
						{
							popup.Items.Add(item);
						}

						popup.ShowPopup(gridControl);
					}
				}
				catch (Exception ex)
				{
					GlobalContext.HandleException(ex, "EventHistoryView", "GridControlMouseRightButtonUp");
				}
			}
		}

		private void CustomRowFilter(object sender, DevExpress.Xpf.Grid.RowFilterEventArgs e)
		{
			var gridControl = (GridControl)sender;
			var row = gridControl.GetRowByListIndex(e.ListSourceRowIndex) as ElevatorStatusItemViewModel;

			if (string.IsNullOrEmpty(Card.SearchString))
			{
				return;
			}

			// The match ignores case, so the search "open" matches the status "Door Open". Rows
			// that match nothing return unhandled, which leaves the grid's own filter to decide;
			// this handler can only force rows visible.
			if (row != null && !row.Readers.Any(x => x.Status.ToUpper().Contains(Card.SearchString.ToUpper())))
			{
				return;
			}

			e.Visible = true;
			e.Handled = true;
		}
	}
}
