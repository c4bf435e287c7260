/*
 * Code-behind for the hardware grid view. On load it moves keyboard focus into the control. It
 * answers grid callbacks in three ways: it keeps HardwareType sorting in list order, it builds a
 * fixed filter from the checked category toggles, and it sets the shared
 * GlobalContext.StatusChangeOnFilter flag. The column sort and row filter handlers recompute that
 * flag on every call from whether the grid's current filter mentions "Status".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;

using Lanmerel.Keep.Windows.Properties;


namespace Lanmerel.Keep.Windows
{
    /// <summary>
	/// Interaction logic for HardwareView.xaml
	/// </summary>
    public partial class HardwareView : UserControl
    {
        #region Constructors
        public HardwareView()
        {
            InitializeComponent();
            // Once the control is loaded, focus is moved to the next focusable element inside it,
            // so the user can type without clicking first.
            Loaded += (sender, e) => { MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));};
        }
        #endregion

        #region Handlers

        private void GridDragDropManagerStartDrag(object sender, GridStartDragEventArgs e)
        {
            var dragDropManager = (GridDragDropManager)sender;
        }

        void OnCustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            var gridControl = sender as GridControl;
            // A plain substring test on the filter text and on the criteria's string form, so any
            // filter whose text contains "Status" anywhere sets the flag.
            if (gridControl != null && (gridControl.FilterString.Contains("Status") ||
                (gridControl.FilterCriteria != null && gridControl.FilterCriteria.ToString().Contains("Status"))))
            {
                GlobalContext.StatusChangeOnFilter = true;
            }
            else
            {
                GlobalContext.StatusChangeOnFilter = false;
            }
            // Only the HardwareType column gets custom ordering; the grid sorts every other column
            // the usual way.
            if (e.Column.FieldName == "HardwareType")
            {
                if (e.Column.IsGrouped)
                {
                    // When grouped, two rows with different categories are ordered by their list
                    // source index, and equal categories compare as 0. For example, rows 2 and 5
                    // with different values give -1.
                    var compare = Comparer.Default.Compare(e.Value1, e.Value2);
                    e.Result = compare != 0 ? e.ListSourceRowIndex1.CompareTo(e.ListSourceRowIndex2) : 0;
                }
                else
                {
                    // Ungrouped, the column always compares by source index, so sorting on it
                    // keeps the original list order.
                    e.Result =
                        e.ListSourceRowIndex1.CompareTo(e.ListSourceRowIndex2);
                }
                // Without Handled set, the grid would ignore e.Result and fall back to its default
                // comparison.
                e.Handled = true;
            }
        }
        #endregion

        private void FilterHardware(object sender, ItemClickEventArgs e)
        {
            // An OR group keeps a row if its HardwareType equals any one of the checked
            // categories.
            var criteria = new GroupOperator(GroupOperatorType.Or);
            // Each comparison uses the same resource string that
            // HardwareItemViewModel.HardwareType returns, so the two must match exactly for rows
            // to pass.
            if (Controller.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Controllers, BinaryOperatorType.Equal));
            if (Downstream.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Downstreams, BinaryOperatorType.Equal));
            if (Reader.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Readers, BinaryOperatorType.Equal));
            if (Input.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Inputs, BinaryOperatorType.Equal));
            if (Output.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Outputs, BinaryOperatorType.Equal));
            if (Panel.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Panels, BinaryOperatorType.Equal));
            if (Area.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Areas, BinaryOperatorType.Equal));
            if (Point.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Points, BinaryOperatorType.Equal));
            if (IntrusionOutput.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Intrusion_Outputs, BinaryOperatorType.Equal));
            if (Gateway.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Gateways, BinaryOperatorType.Equal));
            if (Station.IsChecked == true) criteria.Operands.Add(new BinaryOperator("HardwareType", Properties.Resources.Stations, BinaryOperatorType.Equal));

            // With nothing checked, the fixed filter is cleared to null so all rows show; an empty
            // OR group is never applied.
            HardwareList.FixedFilter = criteria.Operands.Any() ? criteria : null;

        }

        /// <summary>
        /// Runs the same Status check as OnCustomColumnSort each time the grid evaluates a row
        /// filter; it only updates the flag and leaves e unchanged.
        /// </summary>
        private void HardwareList_CustomRowFilter(object sender, RowFilterEventArgs e)
        {
            var gridControl = sender as GridControl;
            if (gridControl != null && (gridControl.FilterString.Contains("Status") ||
                (gridControl.FilterCriteria != null && gridControl.FilterCriteria.ToString().Contains("Status"))))
            {
                GlobalContext.StatusChangeOnFilter = true;
            }
            else
            {
                GlobalContext.StatusChangeOnFilter = false;
            }
        }
    }
}
