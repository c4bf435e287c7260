// Stand-in for DevExpress.Xpf.LayoutControl (DevExpress.Xpf.LayoutControl v22.2): layout groups over StackPanel, labelled layout
// items, and a DataLayoutControl that makes an item with an editor for each property of its CurrentItem.
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.LayoutControl {
    public enum LayoutItemLabelPosition { Left, Top }

    public class LayoutGroup : StackPanel {
        static LayoutGroup() {
            OrientationProperty.OverrideMetadata(typeof(LayoutGroup), new FrameworkPropertyMetadata(Orientation.Horizontal));
        }

        public static readonly DependencyProperty HeaderProperty = Dp.Reg<LayoutGroup, object>(nameof(Header));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    }

    public class LayoutControl : LayoutGroup {
        static LayoutControl() {
            OrientationProperty.OverrideMetadata(typeof(LayoutControl), new FrameworkPropertyMetadata(Orientation.Vertical));
        }
    }

    // The label is shown beside (or above) the content.
    public class LayoutItem : ContentControl {
        public static readonly DependencyProperty LabelProperty = Dp.Reg<LayoutItem, object>(nameof(Label));
        public static readonly DependencyProperty LabelPositionProperty = Dp.Reg<LayoutItem, LayoutItemLabelPosition>(nameof(LabelPosition));
        public object Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public LayoutItemLabelPosition LabelPosition { get => (LayoutItemLabelPosition)GetValue(LabelPositionProperty); set => SetValue(LabelPositionProperty, value); }

        public LayoutItem() {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var label = new FrameworkElementFactory(typeof(ContentPresenter));
            label.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Label)) { RelativeSource = RelativeSource.TemplatedParent });
            label.SetBinding(DockPanel.DockProperty, new Binding(nameof(LabelPosition)) {
                RelativeSource = RelativeSource.TemplatedParent, Converter = new LabelDockConverter(),
            });
            label.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            panel.AppendChild(label);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(LayoutItem)) { VisualTree = panel };
        }

        sealed class LabelDockConverter : IValueConverter {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                value is LayoutItemLabelPosition position && position == LayoutItemLabelPosition.Top ? Dock.Top : Dock.Left;
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }
    }

    public class DataLayoutItem : LayoutItem {
        public Binding Binding { get; set; }
    }

    public class DataLayoutControlAutoGeneratingItemEventArgs : EventArgs {
        public DataLayoutControlAutoGeneratingItemEventArgs(DataLayoutItem item, string propertyName, Type propertyType) {
            Item = item; PropertyName = propertyName; PropertyType = propertyType;
        }
        public DataLayoutItem Item { get; set; }
        public string PropertyName { get; }
        public Type PropertyType { get; }
        public bool Cancel { get; set; }
    }

    public class DataLayoutControl : LayoutControl {
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(DataLayoutControl),
            new FrameworkPropertyMetadata(null, (d, e) => ((DataLayoutControl)d).Generate()));
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }

        public event EventHandler<DataLayoutControlAutoGeneratingItemEventArgs> AutoGeneratingItem;

        void Generate() {
            Children.Clear();
            if (CurrentItem == null) return;
            foreach (var property in CurrentItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetIndexParameters().Length == 0)) {
                var display = property.GetCustomAttribute<DisplayAttribute>();
                if (display?.GetAutoGenerateField() == false || property.GetCustomAttribute<BrowsableAttribute>()?.Browsable == false) continue;
                var binding = new Binding(property.Name) { Source = CurrentItem, Mode = property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay };
                var editor = CreateEditor(property.PropertyType);
                editor.IsReadOnly = !property.CanWrite;
                editor.SetBinding(BaseEdit.EditValueProperty, binding);
                var item = new DataLayoutItem { Label = display?.GetName() ?? property.Name, Binding = binding, Content = editor };
                var args = new DataLayoutControlAutoGeneratingItemEventArgs(item, property.Name, property.PropertyType);
                AutoGeneratingItem?.Invoke(this, args);
                if (!args.Cancel && args.Item != null) Children.Add(args.Item);
            }
        }

        static BaseEdit CreateEditor(Type type) {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool)) return new CheckEdit();
            if (type == typeof(DateTime)) return new DateEdit();
            if (type.IsEnum) return new ComboBoxEdit { ItemsSource = Enum.GetValues(type) };
            if (type.IsPrimitive || type == typeof(decimal)) return new SpinEdit { EditValueType = type };
            return new TextEdit();
        }
    }

    public class FormLayout : LayoutControl { }

    public class FormLayoutItem : LayoutItem {
        public static readonly DependencyProperty ShowLabelProperty = Dp.Reg<FormLayoutItem, bool>(nameof(ShowLabel), true);
        public bool ShowLabel { get => (bool)GetValue(ShowLabelProperty); set => SetValue(ShowLabelProperty, value); }
        public static new readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(FormLayoutItem),
            new FrameworkPropertyMetadata(true, (d, e) => ((FormLayoutItem)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));
        public new bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    }
}
