/*
 * Code-behind for the holiday view: it passes Loaded and Unloaded on to the PanelViewModel in
 * DataContext, scrolls the grid to each newly selected row, and shows the exception-flag column as
 * a list of type names.
 */
using System;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for NewHolidayView.xaml
    /// </summary>
    public partial class NewHolidayView : UserControl
    {
        public NewHolidayView()
        {
            InitializeComponent();
            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel) DataContext).Loaded();
            };
            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        private void GridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Converts the item's index in ItemsSource into a grid row handle, because a row's
            // position on screen can differ from its list index.
            DataGrid.View.ScrollIntoView(DataGrid.GetRowHandleByListIndex(((ObservableCollection<NewHolidayListItemViewModel>)DataGrid.ItemsSource).IndexOf((NewHolidayListItemViewModel)e.NewItem)));
        }

        private void DataGrid_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "HolidayExceptionType")
            {
                var types = ((NewHolidayViewModel) e.Column.DataContext).HolidayExceptionSets;

                var val = (HolidayExceptionTypes) e.Value;
                var typesString = new System.Text.StringBuilder();
                // Uses the same bit-i-to-name-i mapping as the row view model. Value 5 with names
                // [A,B,C] shows "A,C," with a trailing comma, and value 0 shows "None".
                for (int i = 0; i < types.TypeNames.Length; i++)
                {
                    if ((val & (HolidayExceptionTypes) (1 << i)) != 0)
                    {
                        typesString.Append(types.TypeNames[i] + ",");
                    }
                }

                e.DisplayText = String.IsNullOrEmpty(typesString.ToString()) ? "None" : typesString.ToString();
            }
        }
    }
}
