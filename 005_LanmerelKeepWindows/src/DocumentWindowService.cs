/*
 * Supplies an inheritable attached HasPermission flag that locks editing controls when it becomes
 * false. Because the property inherits, setting it on a container passes the value down the
 * element tree, and the change callback then acts on each element whose effective value changes.
 * DevExpress editors, grid columns and bar items are made read-only or disabled, and standard
 * Buttons labeled with the Save or Save and Close resource strings are collapsed.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Bars;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;
using System.Windows.Controls;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class DocumentWindowService
    {
        public static readonly DependencyProperty HasPermissionProperty = DependencyProperty.RegisterAttached("HasPermission", typeof(bool?),
            typeof(DocumentWindowService), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, HasPermissionPropertyChanged));

        public static bool? GetHasPermission(DependencyObject o)
        {
            return (bool?) o.GetValue(HasPermissionProperty);
        }

        public static void SetHasPermission(DependencyObject o, bool? value)
        {
            o.SetValue(HasPermissionProperty, value);
        }

        /// <summary>
        /// Only an explicit false does anything; true or null, including a later switch back from
        /// false, leaves elements as they are. A Tag of "HasPermission" exempts TextEdit,
        /// SimpleButton and ButtonEdit instances from the lock.
        /// </summary>
        private static void HasPermissionPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var hasPermission = (bool?) e.NewValue;
            if (hasPermission == false)
            {
                if (o is TextEdit textEdit && (string) ((FrameworkElement) textEdit).Tag != "HasPermission")
                {
                    textEdit.IsReadOnly = true;
                }

                if (o is PasswordBoxEdit passwordBoxEdit) passwordBoxEdit.IsReadOnly = true;
                if (o is GridColumn gridColumn) gridColumn.ReadOnly = true;
                if (o is SimpleButton button && (string) ((FrameworkElement) button).Tag != "HasPermission")
                    ((UIElement) button).IsEnabled = false;
                if (o is CheckEdit checkEdit) ((UIElement) checkEdit).IsEnabled = false;
                if (o is BarButtonItem barButtonItem) barButtonItem.IsEnabled = false;
                if (o is BarSubItem barSubItem) barSubItem.IsEnabled = false;
                if (o is ButtonEdit buttonEdit && (string) ((FrameworkElement) buttonEdit).Tag != "HasPermission"
                ) ((UIElement) buttonEdit).IsEnabled = false;
                if (o is Button systemButton && systemButton.Content is string btnContent && (btnContent == Resources.Save ||
                    btnContent == Resources.Save_and_Close)) systemButton.Visibility = Visibility.Collapsed;
            }
        }
    }
}
