/*
 * Code-behind for the modal filter dialog. On load it waits for the view model, seeds the filter
 * behavior with the existing criteria, and registers one filter field per available column,
 * tagging each with a type name in UnboundExpression. OnQueryOperators reads that tag back to
 * limit the operators offered for each column. When the window closes, the edited filter is
 * written back to the view model's FilterCriteria.
 */
using DevExpress.Xpf.Core.FilteringUI;
using System;
using System.Linq;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class FilterEditorView : DialogWindow
    {
        public FilterEditorView()
        {
            InitializeComponent();
            // Because this handler is on Closed, the filter is copied back however the window
            // closes, Cancel included; the caller tells the outcomes apart through the view
            // model's ButtonResult.
            Closed += FilterEditorClosed;
        }

        private async void FilterEditorLoaded(object sender, RoutedEventArgs e)
        {
            // Wait for Filter Columns to Load before showing Filter Editor Control
            await ((FilterEditorViewModel)DataContext).Loaded();

            FilterBehavior.FilterCriteria = ((FilterEditorViewModel)DataContext).FilterCriteria;

            // Set filter column types and captions.
            foreach (var f in ((FilterEditorViewModel)DataContext).FilterColumns)
            {
                // Any column type other than string, bool or DateTime falls through to "Integer",
                // so a decimal column, for example, gets the numeric comparison operators.
                FilterField newField = new()
                {
                    FieldName = f.FieldName,
                    Caption = f.ColumnCaption,
                    ShowAllFilterValues = false,
                    UnboundExpression = f.ColumnType == typeof(string) ? "String" : 
                        f.ColumnType == typeof(bool) ? "Bool" :
                        f.ColumnType == typeof(DateTime) ? "DateTime":
                        "Integer"
                };

                FilterBehavior.Fields.Add(newField);
            }
        }

        // Save Filter Criteria.
        private void FilterEditorClosed(object? sender, EventArgs e)
        {
            ((FilterEditorViewModel)DataContext).FilterCriteria = FilterControl.Filter;
        }

        // Restrict operators based on column type.
        private void OnQueryOperators(object sender, FilterEditorQueryOperatorsEventArgs e)
        {
            // For any other sender the handler returns before clearing, which leaves the default
            // operator list untouched.
            if (sender is not FilterEditorControl) return;

            // After clearing, a field that is not found or carries an unknown tag ends up with no
            // operators at all.
            e.Operators.Clear();

            // Retrieve the FilterField object through the FilterBehavior reference.
            var filterField = FilterBehavior.Fields.SingleOrDefault(x => x.FieldName == e.FieldName);

            // Integer and DateTime share the ordered comparisons. Strings get text matching
            // instead, and bools get only equality.
            if (filterField?.UnboundExpression.Equals("Integer") == true ||
                filterField?.UnboundExpression.Equals("DateTime") == true)
            {
                // Range of Operators: (Equals, Does Not Equal, Greater Than, Greater Than Or Equal, Less Than, Less Than Or Equal)
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.Equals));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.NotEquals));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.Greater));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.GreaterOrEqual));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.Less));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.LessOrEqual));
            }
            else if (filterField?.UnboundExpression.Equals("String") == true)
            {
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.Equals));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.NotEquals));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.Contains));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.StartsWith));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.EndsWith));
            }
            else if (filterField?.UnboundExpression.Equals("Bool") == true)
            {
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.Equals));
                e.Operators.Add(new FilterEditorOperatorItem(FilterEditorOperatorType.NotEquals));
            }

        }
    }
}
