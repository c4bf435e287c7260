// Stand-in for DevExpress.Xpf.Core.FilteringUI (DevExpress.Xpf.Core v22.2): the filter fields and criteria a FilterBehavior hands
// to a FilterEditorControl, and the operator query. The editor's criteria-building UI is not rebuilt.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Core.FilteringUI {
    public enum FilterEditorOperatorType {
        Equals, NotEquals, Greater, GreaterOrEqual, Less, LessOrEqual, Between, NotBetween, Contains, NotContains,
        StartsWith, EndsWith, Like, NotLike, IsNull, IsNotNull, AnyOf, NoneOf, IsNullOrEmpty, IsNotNullOrEmpty,
    }

    public class FilterEditorOperatorItem {
        public FilterEditorOperatorItem(FilterEditorOperatorType operatorType) { OperatorType = operatorType; }
        public FilterEditorOperatorType OperatorType { get; }
    }

    public class FilterEditorQueryOperatorsEventArgs : EventArgs {
        public FilterEditorQueryOperatorsEventArgs(string fieldName) { FieldName = fieldName; }
        public string FieldName { get; }
        public ObservableCollection<FilterEditorOperatorItem> Operators { get; } = new ObservableCollection<FilterEditorOperatorItem>();
    }

    public class FilterField {
        public string FieldName { get; set; }
        public object Caption { get; set; }
        public bool ShowAllFilterValues { get; set; }
        public string UnboundExpression { get; set; }
    }

    public class FilteringContext {
        internal FilteringContext(FilterBehavior behavior) { Behavior = behavior; }
        internal FilterBehavior Behavior { get; }
        public ObservableCollection<FilterField> Fields => Behavior.Fields;
    }

    public class FilterBehavior : Behavior<FrameworkElement> {
        public static readonly DependencyProperty FilterCriteriaProperty = Dp.Reg<FilterBehavior, CriteriaOperator>(nameof(FilterCriteria));
        public static readonly DependencyProperty FilteringContextProperty = Dp.Reg<FilterBehavior, FilteringContext>(nameof(FilteringContext));

        public FilterBehavior() { FilteringContext = new FilteringContext(this); }

        public CriteriaOperator FilterCriteria { get => (CriteriaOperator)GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }
        public FilteringContext FilteringContext { get => (FilteringContext)GetValue(FilteringContextProperty); private set => SetValue(FilteringContextProperty, value); }
        public ObservableCollection<FilterField> Fields { get; } = new ObservableCollection<FilterField>();
    }

    // The edited filter starts from the context's criteria; the operators offered for a field come through QueryOperators.
    public class FilterEditorControl : Control {
        public static readonly DependencyProperty ContextProperty = DependencyProperty.Register(nameof(Context), typeof(FilteringContext), typeof(FilterEditorControl),
            new FrameworkPropertyMetadata(null, (d, e) => ((FilterEditorControl)d).Filter = ((FilteringContext)e.NewValue)?.Behavior.FilterCriteria));
        public static readonly DependencyProperty FilterProperty = Dp.Reg<FilterEditorControl, CriteriaOperator>(nameof(Filter));

        public FilteringContext Context { get => (FilteringContext)GetValue(ContextProperty); set => SetValue(ContextProperty, value); }
        public CriteriaOperator Filter { get => (CriteriaOperator)GetValue(FilterProperty); set => SetValue(FilterProperty, value); }

        public event EventHandler<FilterEditorQueryOperatorsEventArgs> QueryOperators;

        public ObservableCollection<FilterEditorOperatorItem> GetOperators(string fieldName) {
            var args = new FilterEditorQueryOperatorsEventArgs(fieldName);
            foreach (FilterEditorOperatorType type in Enum.GetValues(typeof(FilterEditorOperatorType))) args.Operators.Add(new FilterEditorOperatorItem(type));
            QueryOperators?.Invoke(this, args);
            return args.Operators;
        }
    }
}
