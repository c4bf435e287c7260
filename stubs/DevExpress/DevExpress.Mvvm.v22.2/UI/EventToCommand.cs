// Stand-in for DevExpress.Mvvm.UI event-to-command pieces (DevExpress.Mvvm v22.2): EventToCommand, EventArgsConverterBase<T>, LayoutTreeHelper.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI {
    public interface IEventArgsConverter {
        object Convert(object sender, object args);
    }

    public abstract class EventArgsConverterBase<TArgs> : IEventArgsConverter {
        protected abstract object Convert(object sender, TArgs args);
        object IEventArgsConverter.Convert(object sender, object args) => args is TArgs typed ? Convert(sender, typed) : null;
    }

    // Runs Command when the associated object raises the event named by Event.
    public class EventToCommand : Behavior<DependencyObject> {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(nameof(EventName), typeof(string), typeof(EventToCommand), new PropertyMetadata("Loaded"));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(EventToCommand));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(EventToCommand));
        public static readonly DependencyProperty EventArgsConverterProperty = DependencyProperty.Register(nameof(EventArgsConverter), typeof(IEventArgsConverter), typeof(EventToCommand));
        public static readonly DependencyProperty PassEventArgsToCommandProperty = DependencyProperty.Register(nameof(PassEventArgsToCommand), typeof(bool), typeof(EventToCommand));
        public static readonly DependencyProperty DispatcherPriorityProperty = DependencyProperty.Register(nameof(DispatcherPriority), typeof(System.Windows.Threading.DispatcherPriority?), typeof(EventToCommand));

        Delegate handler;
        EventInfo eventInfo;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public string Event { get => EventName; set => EventName = value; }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IEventArgsConverter EventArgsConverter { get => (IEventArgsConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }
        public bool PassEventArgsToCommand { get => (bool)GetValue(PassEventArgsToCommandProperty); set => SetValue(PassEventArgsToCommandProperty, value); }
        // When set, the command runs later through the dispatcher at this priority (after the bindings of the event's change have updated).
        public System.Windows.Threading.DispatcherPriority? DispatcherPriority { get => (System.Windows.Threading.DispatcherPriority?)GetValue(DispatcherPriorityProperty); set => SetValue(DispatcherPriorityProperty, value); }

        protected override void OnAttached() {
            base.OnAttached();
            eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            if (eventInfo == null) return;
            var invoke = GetType().GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            var parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters();
            var sender = System.Linq.Expressions.Expression.Parameter(parameters[0].ParameterType);
            var args = System.Linq.Expressions.Expression.Parameter(parameters[1].ParameterType);
            handler = System.Linq.Expressions.Expression.Lambda(eventInfo.EventHandlerType,
                System.Linq.Expressions.Expression.Call(System.Linq.Expressions.Expression.Constant(this), invoke,
                    System.Linq.Expressions.Expression.Convert(sender, typeof(object)), System.Linq.Expressions.Expression.Convert(args, typeof(object))),
                sender, args).Compile();
            eventInfo.AddEventHandler(AssociatedObject, handler);
        }

        protected override void OnDetaching() {
            if (eventInfo != null && handler != null) eventInfo.RemoveEventHandler(AssociatedObject, handler);
            base.OnDetaching();
        }

        void OnEvent(object sender, object args) {
            var parameter = EventArgsConverter != null ? EventArgsConverter.Convert(sender, args) : PassEventArgsToCommand ? args : CommandParameter;
            if (DispatcherPriority is System.Windows.Threading.DispatcherPriority priority)
                Dispatcher.BeginInvoke(priority, new Action(() => { if (Command != null && Command.CanExecute(parameter)) Command.Execute(parameter); }));
            else if (Command != null && Command.CanExecute(parameter)) Command.Execute(parameter);
        }

        protected override Freezable CreateInstanceCore() => new EventToCommand();
    }

    public static class LayoutTreeHelper {
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject parent) {
            var count = parent is Visual || parent is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            for (var i = 0; i < count; i++) {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var descendant in GetVisualChildren(child)) yield return descendant;
            }
        }

        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject child, DependencyObject stopNode = null) {
            for (var parent = VisualTreeHelper.GetParent(child); parent != null; parent = VisualTreeHelper.GetParent(parent)) {
                yield return parent;
                if (parent == stopNode) yield break;
            }
        }
    }
}
