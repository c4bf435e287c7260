/*
 * Code-behind for the batch people grid. When the DataContext becomes a BatchPeopleViewModel, the
 * view hands it the GridControl and listens for its property changes, and each CustomForms change
 * brings the grid's custom-data columns in line with the forms' properties. The other handlers
 * shape keyboard editing: Tab on the last column moves to the next row, adding one if needed;
 * Space in a combo box commits its text; and list edits that hold a repeated value are refused.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using TextBox = System.Windows.Controls.TextBox;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for BatchPeopleView.xaml
    /// </summary>
    public partial class BatchPeopleView
    {
        /// <summary>
        /// The view model being listened to, kept so that its handler can be removed when the
        /// DataContext changes.
        /// </summary>
        private BatchPeopleViewModel BatchPeopleViewModel { get; set; }

        public BatchPeopleView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// A null DataContext is ignored; any other value that is not a BatchPeopleViewModel makes
        /// the cast throw.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;

            if (BatchPeopleViewModel != null)
                BatchPeopleViewModel.PropertyChanged -= OnPropertyChanged;
            BatchPeopleViewModel = (BatchPeopleViewModel) DataContext;
            BatchPeopleViewModel.DXGridData = GridControl;

            // The handler moves from the previous view model, if any, to the new one.
            BatchPeopleViewModel.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Creates columns for custom model fields
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CustomForms changes matter here; every other property change is ignored.
            if (e.PropertyName == nameof(BatchPeopleViewModel.CustomForms))
            {
                // First pass: any column bound under RowData.Row.CustomData whose path matches no
                // property of any form is removed. ToList takes a snapshot because removing from
                // Columns while enumerating it would break the enumeration.
                foreach (var column in GridControl.Columns.Where(x =>
                             (x.Binding as Binding)?.Path.Path.StartsWith("RowData.Row.CustomData") == true &&
                             BatchPeopleViewModel.CustomForms.Any(y =>
                                 y.Properties.Any(z =>
                                     "RowData.Row.CustomData." + y.Key + "." +
                                     GlobalContext.ConvertToNamingConvention(z.Property, y.NamingConvention) ==
                                     (x.Binding as Binding)?.Path.Path)) == false).ToList())
                {
                    GridControl.Columns.Remove(column);
                }

                // Second pass: each form property with no column bound to its
                // RowData.Row.CustomData path gets a new column. The property name goes through
                // the form's NamingConvention both in that check and in the new binding.
                foreach (var customForm in BatchPeopleViewModel.CustomForms)
                {
                    foreach (var property in customForm.Properties)
                    {
                        if (GridControl.Columns.Any(x => (x.Binding as Binding)?.Path.Path == "RowData.Row.CustomData." + customForm.Key + "." + GlobalContext.ConvertToNamingConvention(property.Property, customForm.NamingConvention)) == false)
                        {
                            // New columns are two-way bound, titled ApplicationName.Property and
                            // hidden until shown, for example from the column chooser. The
                            // property Type picks the editor: ComboBox gives a fixed list of its
                            // Items, DateTime a masked date picker, CheckBox a check editor whose
                            // fallback of false shows an unset value as unchecked, and any other
                            // type plain text.
                            GridControl.Columns.Add(new GridColumn()
                            {
                                Header = $"{customForm.ApplicationName}.{property.Property}",
                                Binding = new Binding($"CustomData.{customForm.Key}.{GlobalContext.ConvertToNamingConvention(property.Property, customForm.NamingConvention)}")
                                {
                                    Mode = BindingMode.TwoWay,
                                    FallbackValue = property.Type == "CheckBox" ? (bool?)false : null
                                },
                                EditSettings = property.Type == "ComboBox" ?
                                    new ComboBoxEditSettings()
                                    {
                                        ItemsSource = property.Items,
                                        IsTextEditable = false,
                                    } :
                                    property.Type == "DateTime" ?
                                        new DateEditSettings()
                                        {
                                            Mask = "MM/dd/yyyy h:mm tt",
                                            MaskUseAsDisplayFormat = true,
                                            StyleSettings = new DateEditPickerStyleSettings()
                                        } :
                                    property.Type == "CheckBox" ?
                                        (BaseEditSettings)new CheckEditSettings() :
                                        new TextEditSettings(),
                                Visible = false
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the grid's column chooser, where hidden columns such as the custom ones can be
        /// switched on.
        /// </summary>
        private void ColumnChooser(object sender, ItemClickEventArgs e)
        {
            if (GridControl.View.IsColumnChooserVisible)
            {
                GridControl.View.HideColumnChooser();
            }
            else
            {
                GridControl.View.ShowColumnChooser();
            }
        }

        /// <summary>
        /// Adds new batch grid item when Tab is pressed on last column on last row. Sets focus to first column in new row.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridControlPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is GridControl grid && e.Key == Key.Tab)
            {
                // Acts only when the current column is the visible one with the highest
                // VisibleIndex; Tab elsewhere keeps its normal behaviour.
                if (grid.CurrentColumn == grid.Columns.OrderBy(x => x.VisibleIndex).Where(x => x.Visible).Last())
                {
                    // On the last row a person is added first, so MoveNextRow has a row to land
                    // on.
                    if (grid.View.FocusedRowHandle == grid.VisibleRowCount - 1)
                    {
                        ((BatchPeopleViewModel)DataContext).AddPerson();
                    }

                    grid.View.MoveNextRow();
                    // The current column becomes the one after the first in VisibleIndex order,
                    // and Handled stops the default Tab handling.
                    grid.CurrentColumn = grid.Columns.OrderBy(x => x.VisibleIndex).Skip(1).First();

                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Used to toggle a ComboBoxEdit checkbox on space when the AutoComplete is active
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>Credits to https://helpcenter.devexpress.com/#a8071</remarks>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only a Space typed into the editor's inner TextBox is taken, and sender must be a
            // ComboBoxEdit or the casts throw. Handled keeps the space out of the text.
            if (e.Key == Key.Space && e.OriginalSource is TextBox)
            {
                e.Handled = true;
                var editValue = ((ComboBoxEdit)sender).EditValue;
                ((ComboBoxEdit)sender).DoValidate();
                // If validation left EditValue unchanged, setting it to null and back forces
                // change events for the same value.
                if (((ComboBoxEdit)sender).EditValue == editValue)
                {
                    ((ComboBoxEdit)sender).EditValue = null;
                    ((ComboBoxEdit)sender).EditValue = editValue;
                }
            }
        }

        private void OnEditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            // Only list values are checked; any other new value passes.
            var editValue = e.NewValue as System.Collections.Generic.List<object>;

            if (editValue != null)
            {
                // Counts values that occur more than once, compared with Equals, so ["12", "34",
                // "12"] gives 1 and the edit is cancelled.
                var count = editValue.Select(x => x)
                    .GroupBy(x => x)
                    .Where(group => group.Count() > 1)
                    .Select(group => group.Key)
                    .Count();

                if (count > 0)
                    e.IsCancel = true;
            }
        }
    }
}
