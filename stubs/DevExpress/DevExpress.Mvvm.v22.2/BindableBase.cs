// Stand-in for DevExpress.Mvvm.BindableBase (DevExpress.Mvvm v22.2): a property bag raising INotifyPropertyChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace DevExpress.Mvvm {
    public abstract class BindableBase : INotifyPropertyChanged {
        readonly Dictionary<string, object> propertyBag = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public static string GetPropertyName<T>(Expression<Func<T>> expression) => GetPropertyNameCore(expression);

        internal static string GetPropertyNameCore(LambdaExpression expression) {
            var body = expression.Body;
            if (body is UnaryExpression unary) body = unary.Operand;
            if (body is MemberExpression member) return member.Member.Name;
            throw new ArgumentException("A property expression is expected: " + expression);
        }

        protected T GetProperty<T>(Expression<Func<T>> expression) => GetPropertyCore<T>(GetPropertyName(expression));

        protected bool SetProperty<T>(Expression<Func<T>> expression, T value) => SetProperty(expression, value, (Action)null);

        protected bool SetProperty<T>(Expression<Func<T>> expression, T value, Action changedCallback) {
            var name = GetPropertyName(expression);
            if (!SetPropertyCore(name, value)) return false;
            RaisePropertyChanged(name);
            changedCallback?.Invoke();
            return true;
        }

        protected bool SetProperty<T>(ref T storage, T value, string propertyName) {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        T GetPropertyCore<T>(string name) => propertyBag.TryGetValue(name, out var value) ? (T)value : default(T);

        bool SetPropertyCore<T>(string name, T value) {
            if (EqualityComparer<T>.Default.Equals(GetPropertyCore<T>(name), value)) return false;
            propertyBag[name] = value;
            return true;
        }

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RaisePropertyChanged() => RaisePropertiesChanged();

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression) => RaisePropertyChanged(GetPropertyName(expression));

        protected void RaisePropertiesChanged(params string[] propertyNames) {
            if (propertyNames == null || propertyNames.Length == 0) {
                RaisePropertyChanged(string.Empty);
                return;
            }
            foreach (var name in propertyNames) RaisePropertyChanged(name);
        }

        protected void RaisePropertiesChanged<T1, T2>(Expression<Func<T1>> e1, Expression<Func<T2>> e2) =>
            RaisePropertiesChanged(GetPropertyName(e1), GetPropertyName(e2));

        protected void RaisePropertiesChanged<T1, T2, T3>(Expression<Func<T1>> e1, Expression<Func<T2>> e2, Expression<Func<T3>> e3) =>
            RaisePropertiesChanged(GetPropertyName(e1), GetPropertyName(e2), GetPropertyName(e3));

        protected void RaisePropertiesChanged<T1, T2, T3, T4>(Expression<Func<T1>> e1, Expression<Func<T2>> e2, Expression<Func<T3>> e3, Expression<Func<T4>> e4) =>
            RaisePropertiesChanged(GetPropertyName(e1), GetPropertyName(e2), GetPropertyName(e3), GetPropertyName(e4));

        protected void RaisePropertiesChanged<T1, T2, T3, T4, T5>(Expression<Func<T1>> e1, Expression<Func<T2>> e2, Expression<Func<T3>> e3, Expression<Func<T4>> e4, Expression<Func<T5>> e5) =>
            RaisePropertiesChanged(GetPropertyName(e1), GetPropertyName(e2), GetPropertyName(e3), GetPropertyName(e4), GetPropertyName(e5));

        // Used by the POCO proxies and the POCO extension methods.
        internal void RaisePropertyChangedInternal(string propertyName) => RaisePropertyChanged(propertyName);
    }
}
