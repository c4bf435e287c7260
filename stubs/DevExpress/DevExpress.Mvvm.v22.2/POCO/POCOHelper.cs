// Stand-in for the run-time part of DevExpress.Mvvm POCO view models (DevExpress.Mvvm v22.2): called by the generated subclasses
// and by the POCO extension methods (change callbacks, notification, commands made from methods, services).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DevExpress.Mvvm.POCO {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class POCOHelper {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> callbacks = new ConcurrentDictionary<(Type, string), MethodInfo>();
        static readonly ConditionalWeakTable<object, Dictionary<string, CommandBase>> commands = new ConditionalWeakTable<object, Dictionary<string, CommandBase>>();

        public static bool AreEqual<T>(T oldValue, T newValue) => EqualityComparer<T>.Default.Equals(oldValue, newValue);

        public static void OnPropertyChanging<T>(object viewModel, string propertyName, T newValue) =>
            InvokeCallback(viewModel, "On" + propertyName + "Changing", typeof(T), newValue);

        public static void OnPropertyChanged<T>(object viewModel, string propertyName, T oldValue) {
            RaisePropertyChanged(viewModel, propertyName);
            InvokeCallback(viewModel, "On" + propertyName + "Changed", typeof(T), oldValue);
        }

        static void InvokeCallback(object viewModel, string name, Type valueType, object value) {
            var method = callbacks.GetOrAdd((viewModel.GetType(), name), key => FindCallback(key.Item1, key.Item2, valueType));
            if (method == null) return;
            Invoke(method, viewModel, method.GetParameters().Length == 0 ? new object[0] : new[] { value });
        }

        // OnXChanged(T old) or OnXChanged(), of any visibility, declared anywhere up the hierarchy.
        static MethodInfo FindCallback(Type type, string name, Type valueType) {
            for (; type != null && type != typeof(object); type = type.BaseType) {
                var candidates = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition).ToList();
                var withValue = candidates.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(valueType));
                var plain = candidates.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (withValue != null || plain != null) return withValue ?? plain;
            }
            return null;
        }

        static object Invoke(MethodInfo method, object target, object[] arguments) {
            try {
                return method.Invoke(target, arguments);
            } catch (TargetInvocationException e) when (e.InnerException != null) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static void RaisePropertyChanged(object viewModel, string propertyName) {
            if (viewModel is BindableBase bindable) bindable.RaisePropertyChangedInternal(propertyName);
            else if (viewModel is IPOCOViewModel poco) poco.RaisePropertyChanged(propertyName);
            else RaiseOnBase(viewModel, propertyName);
        }

        // The notification of a view model that notifies by itself without BindableBase: its own RaisePropertyChanged(string).
        public static void RaiseOnBase(object viewModel, string propertyName) {
            if (viewModel is BindableBase bindable) { bindable.RaisePropertyChangedInternal(propertyName); return; }
            for (var type = viewModel.GetType().BaseType; type != null; type = type.BaseType) {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => (m.Name == "RaisePropertyChanged" || m.Name == "OnPropertyChanged")
                                         && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string));
                if (method != null) { Invoke(method, viewModel, new object[] { propertyName }); return; }
            }
        }

        public static object GetService(object viewModel, Type serviceType) {
            var container = (viewModel as ISupportServices)?.ServiceContainer ?? ServiceContainer.Default;
            return container.GetService(serviceType);
        }

        public static ICommand GetCommand(object viewModel, string methodName) {
            var table = commands.GetOrCreateValue(viewModel);
            lock (table) {
                if (!table.TryGetValue(methodName, out var command)) table[methodName] = command = CreateCommand(viewModel, methodName);
                return command;
            }
        }

        public static void RaiseCanExecuteChanged(object viewModel, string methodName) {
            if (viewModel != null && commands.TryGetValue(viewModel, out var table)) {
                CommandBase command;
                lock (table) table.TryGetValue(methodName, out command);
                command?.RaiseCanExecuteChanged();
            }
        }

        static CommandBase CreateCommand(object viewModel, string methodName) {
            var type = viewModel.GetType();
            var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public).First(m => m.Name == methodName && m.GetParameters().Length <= 1);
            var hasParameter = method.GetParameters().Length == 1;
            var parameterType = hasParameter ? method.GetParameters()[0].ParameterType : null;
            var canMethod = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == "Can" + methodName && m.ReturnType == typeof(bool) && m.GetParameters().Length == (hasParameter ? 1 : 0));
            object[] Arguments(object parameter) => hasParameter ? new[] { ConvertParameter(parameter, parameterType) } : new object[0];
            Func<object, bool> canExecute = null;
            if (canMethod != null) canExecute = parameter => (bool)Invoke(canMethod, viewModel, Arguments(parameter));
            if (method.ReturnType == typeof(Task))
                return new AsyncCommand<object>(parameter => (Task)Invoke(method, viewModel, Arguments(parameter)) ?? Task.FromResult<object>(null), canExecute);
            return new DelegateCommand<object>(parameter => Invoke(method, viewModel, Arguments(parameter)), canExecute);
        }

        static object ConvertParameter(object parameter, Type type) {
            if (parameter == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(parameter)) return parameter;
            var converter = TypeDescriptor.GetConverter(type);
            return converter.CanConvertFrom(parameter.GetType()) ? converter.ConvertFrom(parameter) : Convert.ChangeType(parameter, type);
        }

        internal static string GetMethodName(LambdaExpression expression) {
            if (expression.Body is MethodCallExpression call) return call.Method.Name;
            throw new ArgumentException("A method call expression is expected: " + expression);
        }
    }

    public static class POCOViewModelExtensions {
        public static void RaisePropertyChanged<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> propertyExpression) =>
            POCOHelper.RaisePropertyChanged(viewModel, BindableBase.GetPropertyNameCore(propertyExpression));

        public static void RaisePropertiesChanged<T>(this T viewModel) => POCOHelper.RaisePropertyChanged(viewModel, string.Empty);

        public static void RaiseCanExecuteChanged<T>(this T viewModel, Expression<Action<T>> methodExpression) =>
            POCOHelper.RaiseCanExecuteChanged(viewModel, POCOHelper.GetMethodName(methodExpression));

        public static ICommand GetCommand<T>(this T viewModel, Expression<Action<T>> methodExpression) =>
            POCOHelper.GetCommand(viewModel, POCOHelper.GetMethodName(methodExpression));

        public static TService GetService<TService>(this object viewModel) where TService : class =>
            (TService)POCOHelper.GetService(viewModel, typeof(TService));

        public static bool IsInDesignMode(this object viewModel) => false;
    }
}
