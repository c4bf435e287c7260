// Stand-in for DevExpress.Xpf.Grid (DevExpress.Xpf.Grid v22.2): GridControl, its views and columns, with the members the client
// uses. Rows are the list items (row handle = position among the shown rows); columns are generated from the item properties; layouts are saved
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
    public enum NewItemRowPosition { None, Top, Bottom }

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
        public static readonly DependencyProperty VisibleIndexProperty = Dp.Reg<ColumnBase, int>(nameof(VisibleIndex), -1);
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
        public int VisibleIndex { get => (int)GetValue(VisibleIndexProperty); set => SetValue(VisibleIndexProperty, value); }
        internal GridControl OwnerGrid { get; set; }

        // The position among the visible columns: by VisibleIndex where set, else by order in Columns.
        public int ActualVisibleIndex {
            get {
                if (!Visible || OwnerGrid == null) return -1;
                var visible = OwnerGrid.Columns.Where(c => c.Visible)
                    .OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex).ThenBy(c => OwnerGrid.Columns.IndexOf(c)).ToList();
                return visible.IndexOf((GridColumn)this);
            }
        }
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
        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(nameof(FilterCriteria), typeof(CriteriaOperator), typeof(GridControl),
            new FrameworkPropertyMetadata(null, (d, e) => { ((GridControl)d).FilterString = e.NewValue?.ToString() ?? string.Empty; ((GridControl)d).RefreshRows(); }));
        public static readonly DependencyProperty FixedFilterProperty = DependencyProperty.Register(nameof(FixedFilter), typeof(CriteriaOperator), typeof(GridControl),
            new FrameworkPropertyMetadata(null, (d, e) => ((GridControl)d).RefreshRows()));
        public static readonly DependencyProperty FilterStringProperty = Dp.Reg<GridControl, string>(nameof(FilterString), string.Empty);

        static GridControl() {
            TemplateProperty.OverrideMetadata(typeof(GridControl), new FrameworkPropertyMetadata(GridPresenter.Template()));
        }

        internal DataGrid Presenter { get; set; }

        public GridControl() {
            Columns.CollectionChanged += (sender, e) => { if (e.NewItems != null) foreach (GridColumn column in e.NewItems) column.OwnerGrid = this; };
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

        IList Rows => ItemsSource as IList ?? (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
        IList VisibleRows => Presenter != null ? (IList)Presenter.Items : Rows;
        public int VisibleRowCount => VisibleRows.Count;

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

        // A row handle is the position among the shown (filtered, sorted) rows.
        public int GetRowHandleByListIndex(int listIndex) {
            var row = GetRowByListIndex(listIndex);
            var handle = row == null ? -1 : VisibleRows.IndexOf(row);
            return handle >= 0 ? handle : InvalidRowHandle;
        }

        public object GetRow(int rowHandle) {
            var rows = VisibleRows;
            return rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : null;
        }

        internal int GetListIndex(object row) => Rows.IndexOf(row);

        internal void RefreshRows() => Presenter?.Items.Refresh();

        // Fixed filter, filter criteria, the view's search text and CustomRowFilter decide whether a row is shown.
        internal bool IsRowVisible(object row) {
            if (FixedFilter != null && !FixedFilter.Fit(row)) return false;
            if (FilterCriteria != null && !FilterCriteria.Fit(row)) return false;
            var search = View?.SearchString;
            if (!string.IsNullOrEmpty(search) && !Columns.Where(c => c.Visible).Any(c => GetDisplayText(row, c).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0))
                return false;
            if (CustomRowFilter == null) return true;
            var args = new RowFilterEventArgs { ListSourceRowIndex = GetListIndex(row), Visible = true };
            CustomRowFilter(this, args);
            return args.Visible;
        }

        internal int CompareRows(GridColumn column, object row1, object row2) {
            var args = new CustomColumnSortEventArgs {
                Column = column, ListSourceRowIndex1 = GetListIndex(row1), ListSourceRowIndex2 = GetListIndex(row2),
                Value1 = GetValue(row1, column), Value2 = GetValue(row2, column), SortOrder = column.SortOrder,
            };
            args.Result = Comparer.Default.Compare(args.Value1, args.Value2);
            CustomColumnSort?.Invoke(this, args);
            return column.SortOrder == ColumnSortOrder.Descending ? -args.Result : args.Result;
        }

        internal bool HasCustomSort => CustomColumnSort != null;
        internal void RaiseSelectionChanged() => SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs());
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

        public string GetCellDisplayText(int rowHandle, GridColumn column) => GetDisplayText(GetRow(rowHandle), column);

        internal static object GetValue(object row, ColumnBase column) => row?.GetType().GetProperty(column.FieldName ?? string.Empty)?.GetValue(row);

        // The cell text as shown: CustomColumnDisplayText may replace it.
        internal string GetDisplayText(object row, GridColumn column) {
            var value = GetValue(row, column);
            var args = new CustomColumnDisplayTextEventArgs { Column = column, ListSourceIndex = GetListIndex(row), Row = row, Value = value, DisplayText = value?.ToString() ?? string.Empty };
            CustomColumnDisplayText?.Invoke(this, args);
            return args.DisplayText ?? string.Empty;
        }

        internal bool HasCustomDisplayText => CustomColumnDisplayText != null;

        public void SaveLayoutToXml(string path) {
            new XElement("Layout", Columns.Select(c => new XElement("Column",
                new XAttribute("FieldName", c.FieldName ?? string.Empty), new XAttribute("Visible", c.Visible),
                new XAttribute("Width", c.Width), new XAttribute("SortOrder", c.SortOrder), new XAttribute("VisibleIndex", c.VisibleIndex),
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
                column.VisibleIndex = (int?)element.Attribute("VisibleIndex") ?? -1;
                var index = Math.Min((int)element.Attribute("Index"), Columns.Count - 1);
                Columns.Move(Columns.IndexOf(column), index);
            }
        }
    }

    public abstract class DataViewBase : Control {
        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(nameof(SearchString), typeof(string), typeof(DataViewBase),
            new FrameworkPropertyMetadata(null, (d, e) => ((DataViewBase)d).Grid?.RefreshRows()));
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
        internal FrameworkElement EditingElement { get; set; }

        // The pending row edit (a row added in the new item row among them) is written to the list.
        public bool CommitEditing() => Grid?.Presenter?.CommitEdit(DataGridEditingUnit.Row, true) ?? true;

        // The value being typed is written to the row at once (the cell stays in edit mode).
        public void PostEditor() {
            if (EditingElement is TextBox box) BindingOperations.GetBindingExpression(box, TextBox.TextProperty)?.UpdateSource();
        }

        // The row under the mouse: the row object carried by the element's DataContext.
        public int GetRowHandleByMouseEventArgs(MouseEventArgs e) {
            var context = (e.OriginalSource as FrameworkElement)?.DataContext ?? (e.OriginalSource as FrameworkContentElement)?.DataContext;
            var row = context is RowData rowData ? rowData.Row : context is GridCellData cellData ? cellData.Row : context;
            return Grid?.GetRowHandleByListIndex(Grid.GetListIndex(row)) ?? GridControl.InvalidRowHandle;
        }

        public FrameworkElement GetRowElementByRowHandle(int rowHandle) {
            var row = Grid?.GetRow(rowHandle);
            if (row == null) return null;
            return new FrameworkElement { DataContext = new RowData { Row = row, RowHandle = rowHandle } };
        }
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

        // The row that the new item row adds, for rows without a parameterless constructor.
        public event System.ComponentModel.AddingNewEventHandler AddingNewRow;

        internal object RaiseAddingNewRow() {
            var args = new System.ComponentModel.AddingNewEventArgs();
            AddingNewRow?.Invoke(this, args);
            return args.NewObject;
        }
    }

    public class TableView : GridViewBase, DevExpress.Xpf.Printing.IPrintableControl {
        public static readonly DependencyProperty AutoWidthProperty = Dp.Reg<TableView, bool>(nameof(AutoWidth));
        public static readonly DependencyProperty AllowResizingProperty = Dp.Reg<TableView, bool>(nameof(AllowResizing), true);
        public static readonly DependencyProperty RowStyleProperty = Dp.Reg<TableView, Style>(nameof(RowStyle));
        public static readonly DependencyProperty CellStyleProperty = Dp.Reg<TableView, Style>(nameof(CellStyle));
        public static readonly DependencyProperty NewItemRowPositionProperty = Dp.Reg<TableView, NewItemRowPosition>(nameof(NewItemRowPosition));
        public bool AutoWidth { get => (bool)GetValue(AutoWidthProperty); set => SetValue(AutoWidthProperty, value); }
        public bool AllowResizing { get => (bool)GetValue(AllowResizingProperty); set => SetValue(AllowResizingProperty, value); }
        public Style RowStyle { get => (Style)GetValue(RowStyleProperty); set => SetValue(RowStyleProperty, value); }
        public Style CellStyle { get => (Style)GetValue(CellStyleProperty); set => SetValue(CellStyleProperty, value); }
        public NewItemRowPosition NewItemRowPosition { get => (NewItemRowPosition)GetValue(NewItemRowPositionProperty); set => SetValue(NewItemRowPositionProperty, value); }

        public event EventHandler<CellValueChangedEventArgs> CellValueChanging;
        public event EventHandler<CellValueChangedEventArgs> CellValueChanged;
        public event EventHandler<ColumnHeaderClickEventArgs> ColumnHeaderClick;

        internal void RaiseCellValueChanging(CellValueChangedEventArgs args) => CellValueChanging?.Invoke(this, args);
        internal void RaiseCellValueChanged(CellValueChangedEventArgs args) => CellValueChanged?.Invoke(this, args);
        internal bool RaiseColumnHeaderClick(ColumnBase column) {
            var args = new ColumnHeaderClickEventArgs(column);
            ColumnHeaderClick?.Invoke(this, args);
            return args.AllowSorting;
        }
    }

    public class CardView : GridViewBase, DevExpress.Xpf.Printing.IPrintableControl { }

    public class GridSearchControl : Control {
        static GridSearchControl() {
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new Binding("View.SearchString") {
                RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });
            TemplateProperty.OverrideMetadata(typeof(GridSearchControl), new FrameworkPropertyMetadata(new ControlTemplate(typeof(GridSearchControl)) { VisualTree = box }));
        }

        public static readonly DependencyProperty ViewProperty = Dp.Reg<GridSearchControl, DataViewBase>(nameof(View));
        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
    }

    public class GridColumnHeader : Control { }
    public class RowControl : Control { }
    public class LightweightCellEditor : Control { }

    // GridControl is drawn by a WPF DataGrid: its columns are made from Columns, rows pass IsRowVisible, custom-sorted columns sort
    // through CustomColumnSort, cells with a CellTemplate get a GridCellData (Value, RowData.Row) as their DataContext.
    static class GridPresenter {
        public static ControlTemplate Template() {
            var dataGrid = new FrameworkElementFactory(typeof(DataGrid));
            dataGrid.SetValue(DataGrid.AutoGenerateColumnsProperty, false);
            dataGrid.SetValue(DataGrid.CanUserAddRowsProperty, false);
            dataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(GridControl.ItemsSource)) { RelativeSource = RelativeSource.TemplatedParent });
            dataGrid.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(GridControl.SelectedItem)) {
                RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay,
            });
            dataGrid.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler((sender, e) => Attach((DataGrid)sender)));
            return new ControlTemplate(typeof(GridControl)) { VisualTree = dataGrid };
        }

        static void Attach(DataGrid dataGrid) {
            if (!(dataGrid.TemplatedParent is GridControl grid) || grid.Presenter == dataGrid) return;
            grid.Presenter = dataGrid;
            dataGrid.SelectionMode = grid.SelectionMode == MultiSelectMode.MultipleRow || grid.SelectionMode == MultiSelectMode.Cell
                ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            dataGrid.Items.Filter = grid.IsRowVisible;
            // The new item row is the DataGrid's (at the bottom), its row made by AddingNewRow.
            if (grid.View is TableView newItemView && newItemView.NewItemRowPosition != NewItemRowPosition.None) {
                dataGrid.AddingNewItem += (sender, e) => e.NewItem = newItemView.RaiseAddingNewRow();
                dataGrid.CanUserAddRows = true;
            }
            BuildColumns(dataGrid, grid);
            grid.Columns.CollectionChanged += (sender, e) => BuildColumns(dataGrid, grid);
            dataGrid.SelectionChanged += (sender, e) => {
                if (e.OriginalSource != dataGrid) return;
                grid.SelectedItems.Clear();
                foreach (var item in dataGrid.SelectedItems) grid.SelectedItems.Add(item);
                grid.RaiseSelectionChanged();
            };
            dataGrid.PreparingCellForEdit += (sender, e) => {
                var view = grid.View;
                var column = grid.Columns.FirstOrDefault(c => c.FieldName == e.Column.SortMemberPath);
                if (view == null) return;
                view.EditingElement = e.EditingElement;
                if (view is TableView table && e.EditingElement is TextBox box) {
                    var row = e.Row.Item;
                    var old = GridControl.GetValue(row, column ?? new GridColumn());
                    box.TextChanged += (o, a) => table.RaiseCellValueChanging(new CellValueChangedEventArgs(column, grid.GetRowHandleByListIndex(grid.GetListIndex(row)), row, box.Text, old));
                }
            };
            dataGrid.CellEditEnding += (sender, e) => {
                var column = grid.Columns.FirstOrDefault(c => c.FieldName == e.Column.SortMemberPath);
                if (grid.View != null) grid.View.EditingElement = null;
                if (e.EditAction != DataGridEditAction.Commit || !(grid.View is TableView table)) return;
                var row = e.Row.Item;
                dataGrid.Dispatcher.BeginInvoke(new Action(() => table.RaiseCellValueChanged(
                    new CellValueChangedEventArgs(column, grid.GetRowHandleByListIndex(grid.GetListIndex(row)), row, column == null ? null : GridControl.GetValue(row, column), null))));
            };
            dataGrid.Sorting += (sender, e) => {
                var column = grid.Columns.FirstOrDefault(c => c.FieldName == e.Column.SortMemberPath);
                if (column != null && grid.View is TableView table && !table.RaiseColumnHeaderClick(column)) { e.Handled = true; return; }
                if (column == null || column.SortMode != ColumnSortMode.Custom || !grid.HasCustomSort) return;
                e.Handled = true;
                column.SortOrder = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
                if (CollectionViewSource.GetDefaultView(dataGrid.ItemsSource) is ListCollectionView view)
                    view.CustomSort = Comparer<object>.Create((a, b) => grid.CompareRows(column, a, b));
            };
        }

        static void BuildColumns(DataGrid dataGrid, GridControl grid) {
            dataGrid.Columns.Clear();
            foreach (var column in grid.Columns) {
                DataGridColumn shown;
                if (column.CellTemplate != null || column.CellDisplayTemplate != null) {
                    var cell = new FrameworkElementFactory(typeof(ContentPresenter));
                    cell.SetBinding(ContentPresenter.ContentProperty, new Binding { Converter = new CellDataConverter(column) });
                    cell.SetValue(ContentPresenter.ContentTemplateProperty, column.CellTemplate ?? column.CellDisplayTemplate);
                    shown = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = cell } };
                } else if (grid.HasCustomDisplayText) {
                    shown = new DataGridTextColumn { Binding = new Binding { Converter = new DisplayTextConverter(grid, column), Mode = BindingMode.OneWay } };
                } else {
                    shown = new DataGridTextColumn { Binding = column.Binding ?? new Binding(column.FieldName) };
                }
                shown.Header = column.Header ?? column.FieldName;
                shown.HeaderTemplate = column.HeaderTemplate;
                shown.Visibility = column.Visible ? Visibility.Visible : Visibility.Collapsed;
                if (!double.IsNaN(column.Width)) shown.Width = column.Width;
                shown.IsReadOnly = column.ReadOnly || column.AllowEditing == DefaultBoolean.False || grid.View?.AllowEditing == false;
                shown.SortMemberPath = column.FieldName;
                shown.CanUserSort = column.AllowSorting != DefaultBoolean.False;
                dataGrid.Columns.Add(shown);
            }
        }

        sealed class CellDataConverter : IValueConverter {
            readonly GridColumn column;
            public CellDataConverter(GridColumn column) { this.column = column; }
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                new GridCellData { RowData = new RowData { Row = value }, Column = column, Value = GridControl.GetValue(value, column) };
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }

        sealed class DisplayTextConverter : IValueConverter {
            readonly GridControl grid;
            readonly GridColumn column;
            public DisplayTextConverter(GridControl grid, GridColumn column) { this.grid = grid; this.column = column; }
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => grid.GetDisplayText(value, column);
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }
    }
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

        sealed class DragData {
            public IList Rows;
            public FrameworkElement Source;
        }

        Point? dragStart;

        // Rows are dragged with WPF drag and drop; what a drop does is left to the Drop handlers.
        protected override void OnAttached() {
            base.OnAttached();
            var element = AssociatedObject;
            element.AllowDrop = AllowDrop;
            element.PreviewMouseLeftButtonDown += (sender, e) => dragStart = e.GetPosition(element);
            element.PreviewMouseLeftButtonUp += (sender, e) => dragStart = null;
            element.PreviewMouseMove += (sender, e) => {
                if (!AllowDrag || dragStart == null || e.LeftButton != MouseButtonState.Pressed) return;
                var moved = e.GetPosition(element) - dragStart.Value;
                if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
                dragStart = null;
                var grid = element as GridControl;
                var rows = grid?.SelectedItems.Count > 0 ? grid.SelectedItems.Cast<object>().ToList() : new List<object> { grid?.SelectedItem }.Where(r => r != null).ToList();
                var args = new GridStartDragEventArgs { DraggedRows = rows };
                StartDrag?.Invoke(this, args);
                if (!args.CanDrag || rows.Count == 0) return;
                System.Windows.DragDrop.DoDragDrop(element, new DataObject(typeof(DragData), new DragData { Rows = rows, Source = element }), DragDropEffects.Copy | DragDropEffects.Move);
            };
            element.DragOver += (sender, e) => {
                var data = e.Data.GetData(typeof(DragData)) as DragData;
                var args = new GridDragOverEventArgs { DraggedRows = data?.Rows ?? new List<object>(), AllowDrop = AllowDrop && data != null };
                DragOver?.Invoke(this, args);
                e.Effects = args.AllowDrop ? DragDropEffects.Move : DragDropEffects.None;
                e.Handled = true;
            };
            element.Drop += (sender, e) => {
                if (!(e.Data.GetData(typeof(DragData)) is DragData data)) return;
                Drop?.Invoke(this, new GridDropEventArgs { DraggedRows = data.Rows, SourceControl = data.Source, DropTargetType = DropTargetType.DataArea });
                e.Handled = true;
            };
        }
    }
}
