/*
 * Provides attached Command and CommandParameter properties that run a command when a Control is
 * double-clicked. Setting Command subscribes the control's MouseDoubleClick event and clearing it
 * unsubscribes, while the handler reads both properties at click time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    public class MouseDoubleClick
    {
        public static DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command",
            typeof(ICommand),
            typeof(MouseDoubleClick),
            new UIPropertyMetadata(CommandChanged));

        public static DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter",
            typeof(object),
            typeof(MouseDoubleClick),
            new UIPropertyMetadata(null));

        public static void SetCommand(DependencyObject target, ICommand value)
        {
            target.SetValue(CommandProperty, value);
        }

        public static void SetCommandParameter(DependencyObject target, object value)
        {
            target.SetValue(CommandParameterProperty, value);
        }

        public static object GetCommandParameter(DependencyObject target)
        {
            return target.GetValue(CommandParameterProperty);
        }

        /// <summary>
        /// Subscribes only on a change from null to a command and unsubscribes only on a change
        /// from a command to null, so replacing one command with another keeps the single
        /// subscription. Targets that are not Controls are ignored.
        /// </summary>
        private static void CommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = target as Control;
            if (control != null)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    control.MouseDoubleClick += OnMouseDoubleClick;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    control.MouseDoubleClick -= OnMouseDoubleClick;
                }
            }
        }

        /// <summary>
        /// An unselected TreeViewItem returns without running the command or marking the event
        /// handled, which leaves the event for other handlers. Otherwise the current command runs
        /// with the stored parameter, which may be null, and the event is marked handled.
        /// </summary>
        private static void OnMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem treeViewItem)
            {
                if (!treeViewItem.IsSelected)
                {
                    return;
                }
            }

            if (sender is Control control)
            {
                var command = (ICommand) control.GetValue(CommandProperty);
                object commandParameter = control.GetValue(CommandParameterProperty);
                command.Execute(commandParameter);
                e.Handled = true;
            }
        }
    }
}
