// Stand-in for DevExpress.Xpf.Grid (DevExpress.Xpf.Grid v22.2): GridControl, its views and columns, with the members the client
// uses. Rows are the list items (row handle = list index); columns are generated from the item properties; layouts are saved
// as XML. Drawing of rows and cells is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Utils;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.XtraGrid;

namespace DevExpress.Xpf.Grid {
    public enum MultiSelectMode { None, Row, MultipleRow, Cell }
    public enum AutoGenerateColumnsMode { None, AddNew, KeepOld, RemoveOld }
    public enum ShowSearchPanelMode { Default, Always, Never }

    public class AutoGeneratingColumnEventArgs : RoutedEventArgs {
        public AutoGeneratingColumnEventArgs(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
        public bool Cancel { get; set; }
    }

    public class CellValueChangedEventArgs : RoutedEventArgs {
        public CellValueChangedEventArgs(GridColumn column, int rowHandle, object row, object value, object oldValue) {
            Column = column; RowHandle = rowHandle; Row = row; Value = value; OldValue = oldValue;
        }
        public GridColumn Column { get; }
        public int RowHandle { get; }
        public object Row { get; }
        public object Value { get; }
        public object OldValue { get; }
    }

    public class ColumnHeaderClickEventArgs : RoutedEventArgs {
        public ColumnHeaderClickEventArgs(ColumnBase column) { Column = column; }
        public ColumnBase Column { get; }
        public bool AllowSorting { get; set; } = true;
    }

    public class CustomColumnDisplayTextEventArgs : RoutedEventArgs {
        public GridColumn Column { get; internal set; }
        public int ListSourceIndex { get; internal set; }
        public object Row { get; internal set; }
        public object Value { get; internal set; }
        public string DisplayText { get; set; }
        public bool ShowAsNullText { get; set; }
    }

    public class CustomColumnSortEventArgs : RoutedEventArgs {
        public GridColumn Column { get; internal set; }
        public int ListSourceRowIndex1 { get; internal set; }
        public int ListSourceRowIndex2 { get; internal set; }
        public object Value1 { get; internal set; }
        public object Value2 { get; internal set; }
        public int Result { get; set; }
        public ColumnSortOrder SortOrder { get; internal set; }
    }

    public class RowFilterEventArgs : RoutedEventArgs {
        public int ListSourceRowIndex { get; internal set; }
        public bool Visible { get; set; }
    }

    public class SelectedItemChangedEventArgs : RoutedEventArgs {
        public SelectedItemChangedEventArgs(object oldItem, object newItem) { OldItem = oldItem; NewItem = newItem; }
        public object OldItem { get; }
        public object NewItem { get; }
    }

    public class GridSelectionChangedEventArgs : RoutedEventArgs { }

    public class RowData : DependencyObject {
        public static readonly DependencyProperty RowProperty = Dp.Reg<RowData, object>(nameof(Row));
        public object Row { get => GetValue(RowProperty); set => SetValue(RowProperty, value); }
        public int RowHandle { get; set; }
    }

    public class GridCellData : DependencyObject {
        public static readonly DependencyProperty ValueProperty = Dp.Reg<GridCellData, object>(nameof(Value));
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public RowData RowData { get; set; }
        public object Row => RowData?.Row;
        public ColumnBase Column { get; set; }
    }

    public abstract class ColumnBase : FrameworkContentElement {
        public static readonly DependencyProperty FieldNameProperty = Dp.Reg<ColumnBase, string>(nameof(FieldName));
        public static readonly DependencyProperty HeaderProperty = Dp.Reg<ColumnBase, object>(nameof(Header));
        public static readonly DependencyProperty HeaderTemplateProperty = Dp.Reg<ColumnBase, DataTemplate>(nameof(HeaderTemplate));
        public static readonly DependencyProperty BindingProperty = Dp.Reg<ColumnBase, BindingBase>(nameof(Binding));
        public static readonly DependencyProperty VisibleProperty = Dp.Reg<ColumnBase, bool>(nameof(Visible), true);
        public static readonly DependencyProperty WidthProperty = Dp.Reg<ColumnBase, double>(nameof(Width), double.NaN);
        public static readonly DependencyProperty FixedWidthProperty = Dp.Reg<ColumnBase, bool>(nameof(FixedWidth));
        public static readonly DependencyProperty AllowSortingProperty = Dp.Reg<ColumnBase, DefaultBoolean>(nameof(AllowSorting), DefaultBoolean.Default);
        public static readonly DependencyProperty AllowEditingProperty = Dp.Reg<ColumnBase, DefaultBoolean>(nameof(AllowEditing), DefaultBoolean.Default);
        public static readonly DependencyProperty ReadOnlyProperty = Dp.Reg<ColumnBase, bool>(nameof(ReadOnly));
        public static readonly DependencyProperty SortOrderProperty = Dp.Reg<ColumnBase, ColumnSortOrder>(nameof(SortOrder));
        public static readonly DependencyProperty SortModeProperty = Dp.Reg<ColumnBase, ColumnSortMode>(nameof(SortMode));
        public static readonly DependencyProperty EditSettingsProperty = Dp.Reg<ColumnBase, BaseEditSettings>(nameof(EditSettings));
        public static readonly DependencyProperty CellTemplateProperty = Dp.Reg<ColumnBase, DataTemplate>(nameof(CellTemplate));
        public static readonly DependencyProperty CellDisplayTemplateProperty = Dp.Reg<ColumnBase, DataTemplate>(nameof(CellDisplayTemplate));
        public static readonly DependencyProperty CellStyleProperty = Dp.Reg<ColumnBase, Style>(nameof(CellStyle));

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public BindingBase Binding { get => (BindingBase)GetValue(BindingProperty); set => SetValue(BindingProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public bool FixedWidth { get => (bool)GetValue(FixedWidthProperty); set => SetValue(FixedWidthProperty, value); }
        public DefaultBoolean AllowSorting { get => (DefaultBoolean)GetValue(AllowSortingProperty); set => SetValue(AllowSortingProperty, value); }
        public DefaultBoolean AllowEditing { get => (DefaultBoolean)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public bool ReadOnly { get => (bool)GetValue(ReadOnlyProperty); set => SetValue(ReadOnlyProperty, value); }
        public ColumnSortOrder SortOrder { get => (ColumnSortOrder)GetValue(SortOrderProperty); set => SetValue(SortOrderProperty, value); }
        public ColumnSortMode SortMode { get => (ColumnSortMode)GetValue(SortModeProperty); set => SetValue(SortModeProperty, value); }
        public BaseEditSettings EditSettings { get => (BaseEditSettings)GetValue(EditSettingsProperty); set => SetValue(EditSettingsProperty, value); }
        public DataTemplate CellTemplate { get => (DataTemplate)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }
        public DataTemplate CellDisplayTemplate { get => (DataTemplate)GetValue(CellDisplayTemplateProperty); set => SetValue(CellDisplayTemplateProperty, value); }
        public Style CellStyle { get => (Style)GetValue(CellStyleProperty); set => SetValue(CellStyleProperty, value); }
        public Type FieldType { get; set; }
        public bool IsGrouped => false;
        public object ActualColumnChooserHeaderCaption => Header ?? FieldName;
    }

    public class GridColumn : ColumnBase { }

    public class GridColumnCollection : ObservableCollection<GridColumn> { }

    public class GridFilterColumn : FilterColumn {
        public GridFilterColumn(ColumnBase column, bool useDisplayText, bool useSearchFilter) {
            Column = column;
            FieldName = column.FieldName;
            ColumnCaption = column.Header ?? column.FieldName;
            ColumnType = (column as GridColumn)?.FieldType ?? typeof(object);
        }
        public ColumnBase Column { get; }
        public virtual bool IsValidClause(ClauseType clause) => true;
    }

    public class GridControl : Control {
        public const int InvalidRowHandle = int.MinValue + 1;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(GridControl),
            new FrameworkPropertyMetadata(null, (d, e) => ((GridControl)d).OnItemsSourceChanged()));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(GridControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((GridControl)d).SelectedItemChanged?.Invoke(d, new SelectedItemChangedEventArgs(e.OldValue, e.NewValue))));
        public static readonly DependencyProperty CurrentItemProperty = Dp.Reg<GridControl, object>(nameof(CurrentItem));
        public static readonly DependencyProperty SelectedItemsProperty = Dp.Reg<GridControl, IList>(nameof(SelectedItems));
        public static readonly DependencyProperty SelectionModeProperty = Dp.Reg<GridControl, MultiSelectMode>(nameof(SelectionMode));
        public static readonly DependencyProperty AutoGenerateColumnsProperty = Dp.Reg<GridControl, AutoGenerateColumnsMode>(nameof(AutoGenerateColumns));
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(nameof(View), typeof(DataViewBase), typeof(GridControl),
            new FrameworkPropertyMetadata(null, (d, e) => { if (e.NewValue is DataViewBase view) view.Grid = (GridControl)d; }));
        public static readonly DependencyProperty CurrentColumnProperty = Dp.Reg<GridControl, GridColumn>(nameof(CurrentColumn));
        public static readonly DependencyProperty FilterCriteriaProperty = Dp.Reg<GridControl, CriteriaOperator>(nameof(FilterCriteria));
        public static readonly DependencyProperty FixedFilterProperty = Dp.Reg<GridControl, CriteriaOperator>(nameof(FixedFilter));
        public static readonly DependencyProperty FilterStringProperty = Dp.Reg<GridControl, string>(nameof(FilterString), string.Empty);

        public GridControl() {
            SetValue(SelectedItemsProperty, new ObservableCollection<object>());
            View = new TableView();
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public MultiSelectMode SelectionMode { get => (MultiSelectMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public AutoGenerateColumnsMode AutoGenerateColumns { get => (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public GridColumn CurrentColumn { get => (GridColumn)GetValue(CurrentColumnProperty); set => SetValue(CurrentColumnProperty, value); }
        public CriteriaOperator FilterCriteria { get => (CriteriaOperator)GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }
        public CriteriaOperator FixedFilter { get => (CriteriaOperator)GetValue(FixedFilterProperty); set => SetValue(FixedFilterProperty, value); }
        public string FilterString { get => (string)GetValue(FilterStringProperty); set => SetValue(FilterStringProperty, value); }
        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        IList Rows => (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
        public int VisibleRowCount => Rows.Count;

        public event EventHandler<AutoGeneratingColumnEventArgs> AutoGeneratingColumn;
        public event RoutedEventHandler AutoGeneratedColumns;
        public event EventHandler<CustomColumnDisplayTextEventArgs> CustomColumnDisplayText;
        public event EventHandler<CustomColumnSortEventArgs> CustomColumnSort;
        public event EventHandler<RowFilterEventArgs> CustomRowFilter;
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;
        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;

        public object GetRowByListIndex(int listSourceRowIndex) {
            var rows = Rows;
            return listSourceRowIndex >= 0 && listSourceRowIndex < rows.Count ? rows[listSourceRowIndex] : null;
        }

        public int GetRowHandleByListIndex(int listIndex) => listIndex >= 0 && listIndex < VisibleRowCount ? listIndex : InvalidRowHandle;
        public object GetRow(int rowHandle) => GetRowByListIndex(rowHandle);
        public bool IsGroupRowHandle(int rowHandle) => rowHandle < 0 && rowHandle != InvalidRowHandle;
        public bool IsValidRowHandle(int rowHandle) => rowHandle >= 0 && rowHandle < VisibleRowCount;

        public void SelectAll() {
            SelectedItems.Clear();
            foreach (var row in Rows) SelectedItems.Add(row);
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs());
        }

        public void UnselectAll() {
            SelectedItems.Clear();
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs());
        }

        // Columns are made from the item properties when the source is set (AutoGenerateColumns), through AutoGeneratingColumn.
        void OnItemsSourceChanged() {
            if (AutoGenerateColumns == AutoGenerateColumnsMode.None) return;
            var itemType = ItemType();
            if (itemType == null) return;
            if (AutoGenerateColumns == AutoGenerateColumnsMode.RemoveOld) Columns.Clear();
            foreach (var property in itemType.GetProperties().Where(p => p.GetIndexParameters().Length == 0)) {
                if (Columns.Any(c => c.FieldName == property.Name)) continue;
                var column = new GridColumn { FieldName = property.Name, Header = property.Name, FieldType = property.PropertyType };
                var args = new AutoGeneratingColumnEventArgs(column);
                AutoGeneratingColumn?.Invoke(this, args);
                if (!args.Cancel) Columns.Add(column);
            }
            AutoGeneratedColumns?.Invoke(this, new RoutedEventArgs());
        }

        Type ItemType() {
            var type = ItemsSource?.GetType();
            var enumerable = type?.GetInterfaces().Concat(new[] { type }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0] ?? Rows.Cast<object>().FirstOrDefault()?.GetType();
        }

        // The cell text as shown: CustomColumnDisplayText may replace it.
        public string GetCellDisplayText(int rowHandle, GridColumn column) {
            var row = GetRow(rowHandle);
            var value = row?.GetType().GetProperty(column.FieldName ?? string.Empty)?.GetValue(row);
            var args = new CustomColumnDisplayTextEventArgs { Column = column, ListSourceIndex = rowHandle, Row = row, Value = value, DisplayText = value?.ToString() ?? string.Empty };
            CustomColumnDisplayText?.Invoke(this, args);
            return args.DisplayText;
        }

        public void SaveLayoutToXml(string path) {
            new XElement("Layout", Columns.Select(c => new XElement("Column",
                new XAttribute("FieldName", c.FieldName ?? string.Empty), new XAttribute("Visible", c.Visible),
                new XAttribute("Width", c.Width), new XAttribute("SortOrder", c.SortOrder),
                new XAttribute("Index", Columns.IndexOf(c))))).Save(path);
        }

        public void RestoreLayoutFromXml(string path) {
            var saved = XElement.Load(path).Elements("Column").ToList();
            foreach (var element in saved) {
                var column = Columns.FirstOrDefault(c => c.FieldName == (string)element.Attribute("FieldName"));
                if (column == null) continue;
                column.Visible = (bool)element.Attribute("Visible");
                column.Width = (double)element.Attribute("Width");
                column.SortOrder = (ColumnSortOrder)Enum.Parse(typeof(ColumnSortOrder), (string)element.Attribute("SortOrder"));
                var index = Math.Min((int)element.Attribute("Index"), Columns.Count - 1);
                Columns.Move(Columns.IndexOf(column), index);
            }
        }
    }

    public abstract class DataViewBase : Control {
        public static readonly DependencyProperty SearchStringProperty = Dp.Reg<DataViewBase, string>(nameof(SearchString));
        public static readonly DependencyProperty ShowSearchPanelModeProperty = Dp.Reg<DataViewBase, ShowSearchPanelMode>(nameof(ShowSearchPanelMode));
        public static readonly DependencyProperty AllowEditingProperty = Dp.Reg<DataViewBase, bool>(nameof(AllowEditing), true);
        public static readonly DependencyProperty FocusedRowHandleProperty = Dp.Reg<DataViewBase, int>(nameof(FocusedRowHandle));
        public static readonly DependencyProperty ShowColumnHeadersProperty = Dp.Reg<DataViewBase, bool>(nameof(ShowColumnHeaders), true);
        public static readonly DependencyProperty IsColumnChooserVisibleProperty = Dp.Reg<DataViewBase, bool>(nameof(IsColumnChooserVisible));

        public GridControl Grid { get; internal set; }
        public string SearchString { get => (string)GetValue(SearchStringProperty); set => SetValue(SearchStringProperty, value); }
        public ShowSearchPanelMode ShowSearchPanelMode { get => (ShowSearchPanelMode)GetValue(ShowSearchPanelModeProperty); set => SetValue(ShowSearchPanelModeProperty, value); }
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public int FocusedRowHandle { get => (int)GetValue(FocusedRowHandleProperty); set => SetValue(FocusedRowHandleProperty, value); }
        public bool ShowColumnHeaders { get => (bool)GetValue(ShowColumnHeadersProperty); set => SetValue(ShowColumnHeadersProperty, value); }
        public bool IsColumnChooserVisible { get => (bool)GetValue(IsColumnChooserVisibleProperty); set => SetValue(IsColumnChooserVisibleProperty, value); }
        public ObservableCollection<object> ColumnMenuCustomizations { get; } = new ObservableCollection<object>();

        public void ShowColumnChooser() => IsColumnChooserVisible = true;
        public void HideColumnChooser() => IsColumnChooserVisible = false;
        public void MoveNextRow() { if (Grid != null && FocusedRowHandle + 1 < Grid.VisibleRowCount) FocusedRowHandle++; }
        public void ScrollIntoView(object rowHandleOrRow) { }
        public void PostEditor() { }

        // The row under the mouse: the row object carried by the element's DataContext.
        public int GetRowHandleByMouseEventArgs(MouseEventArgs e) {
            var context = (e.OriginalSource as FrameworkElement)?.DataContext ?? (e.OriginalSource as FrameworkContentElement)?.DataContext;
            var row = context is RowData rowData ? rowData.Row : context is GridCellData cellData ? cellData.Row : context;
            var rows = (Grid?.ItemsSource as IEnumerable)?.Cast<object>().ToList();
            var index = rows?.IndexOf(row) ?? -1;
            return index >= 0 ? index : GridControl.InvalidRowHandle;
        }

        public FrameworkElement GetRowElementByRowHandle(int rowHandle) => null;
    }

    public abstract class GridViewBase : DataViewBase {
        public static readonly DependencyProperty IsFocusedRowProperty = Dp.Attached<GridViewBase, bool>("IsFocusedRow");
        public static readonly DependencyProperty IsFocusedCellProperty = Dp.Attached<GridViewBase, bool>("IsFocusedCell");
        public static bool GetIsFocusedRow(DependencyObject d) => (bool)d.GetValue(IsFocusedRowProperty);
        public static void SetIsFocusedRow(DependencyObject d, bool value) => d.SetValue(IsFocusedRowProperty, value);
        public static bool GetIsFocusedCell(DependencyObject d) => (bool)d.GetValue(IsFocusedCellProperty);
        public static void SetIsFocusedCell(DependencyObject d, bool value) => d.SetValue(IsFocusedCellProperty, value);

        public static readonly DependencyProperty ShowGroupPanelProperty = Dp.Reg<GridViewBase, bool>(nameof(ShowGroupPanel), true);
        public bool ShowGroupPanel { get => (bool)GetValue(ShowGroupPanelProperty); set => SetValue(ShowGroupPanelProperty, value); }
    }

    public class TableView : GridViewBase, DevExpress.Xpf.Printing.IPrintableControl {
        public static readonly DependencyProperty AutoWidthProperty = Dp.Reg<TableView, bool>(nameof(AutoWidth));
        public static readonly DependencyProperty AllowResizingProperty = Dp.Reg<TableView, bool>(nameof(AllowResizing), true);
        public static readonly DependencyProperty RowStyleProperty = Dp.Reg<TableView, Style>(nameof(RowStyle));
        public static readonly DependencyProperty CellStyleProperty = Dp.Reg<TableView, Style>(nameof(CellStyle));
        public bool AutoWidth { get => (bool)GetValue(AutoWidthProperty); set => SetValue(AutoWidthProperty, value); }
        public bool AllowResizing { get => (bool)GetValue(AllowResizingProperty); set => SetValue(AllowResizingProperty, value); }
        public Style RowStyle { get => (Style)GetValue(RowStyleProperty); set => SetValue(RowStyleProperty, value); }
        public Style CellStyle { get => (Style)GetValue(CellStyleProperty); set => SetValue(CellStyleProperty, value); }

        public event EventHandler<CellValueChangedEventArgs> CellValueChanging;
        public event EventHandler<CellValueChangedEventArgs> CellValueChanged;
        public event EventHandler<ColumnHeaderClickEventArgs> ColumnHeaderClick;
    }

    public class CardView : GridViewBase, DevExpress.Xpf.Printing.IPrintableControl { }

    public class GridSearchControl : Control {
        public static readonly DependencyProperty ViewProperty = Dp.Reg<GridSearchControl, DataViewBase>(nameof(View));
        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
    }

    public class GridColumnHeader : Control { }
    public class RowControl : Control { }
    public class LightweightCellEditor : FrameworkElement { }
}

namespace DevExpress.Xpf.Grid.DragDrop {
    using DevExpress.Mvvm.UI.Interactivity;

    public enum DropTargetType { None, DataArea, InsertRowsBefore, InsertRowsAfter, InsertRowsIntoNode, InsertRowsIntoGroup }

    public class GridDragOverEventArgs : EventArgs {
        public IList DraggedRows { get; internal set; }
        public bool AllowDrop { get; set; }
        public bool Handled { get; set; }
    }

    public class GridDropEventArgs : EventArgs {
        public IList DraggedRows { get; internal set; }
        public FrameworkElement SourceControl { get; internal set; }
        public DropTargetType DropTargetType { get; internal set; }
        public bool Handled { get; set; }
    }

    public class GridStartDragEventArgs : EventArgs {
        public IList DraggedRows { get; internal set; }
        public bool CanDrag { get; set; } = true;
        public bool Handled { get; set; }
    }

    public class GridDragDropManager : Behavior<FrameworkElement> {
        public static readonly DependencyProperty AllowDragProperty = Dp.Reg<GridDragDropManager, bool>(nameof(AllowDrag), true);
        public static readonly DependencyProperty AllowDropProperty = Dp.Reg<GridDragDropManager, bool>(nameof(AllowDrop), true);
        public bool AllowDrag { get => (bool)GetValue(AllowDragProperty); set => SetValue(AllowDragProperty, value); }
        public bool AllowDrop { get => (bool)GetValue(AllowDropProperty); set => SetValue(AllowDropProperty, value); }

        public event EventHandler<GridDragOverEventArgs> DragOver;
        public event EventHandler<GridDropEventArgs> Drop;
        public event EventHandler<GridStartDragEventArgs> StartDrag;
    }
}
