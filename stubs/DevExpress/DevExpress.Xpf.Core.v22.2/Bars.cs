// Stand-in for DevExpress.Xpf.Bars (DevExpress.Xpf.Core v22.2): bar items with click/check events and commands, shown as stock WPF
// buttons and menu items (tool bars, popup menus, sub-menus).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Bars {
    public interface IBarItem { }

    public enum BarItemDisplayMode { Default, Content, ContentAndGlyph }
    public enum BarContainerType { None, Top, Left, Right, Bottom, Floating }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : RoutedEventArgs {
        public ItemClickEventArgs(BarItem item, BarItemLink link) : base(BarItem.ItemClickEvent, item) { Item = item; Link = link; }
        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public class CommonBarItemCollection : ObservableCollection<IBarItem> {
        public int RemoveAll(Predicate<IBarItem> match) {
            var removed = this.Where(x => match(x)).ToList();
            foreach (var item in removed) Remove(item);
            return removed.Count;
        }
    }

    public class BarItemLinkCollection : ObservableCollection<BarItemLink> { }

    public abstract class BarItem : FrameworkContentElement, IBarItem {
        public static readonly DependencyProperty ContentProperty = Dp.Reg<BarItem, object>(nameof(Content));
        public static readonly DependencyProperty GlyphProperty = Dp.Reg<BarItem, ImageSource>(nameof(Glyph));
        public static readonly DependencyProperty CommandProperty = Dp.Reg<BarItem, ICommand>(nameof(Command));
        public static readonly DependencyProperty CommandParameterProperty = Dp.Reg<BarItem, object>(nameof(CommandParameter));
        public static readonly DependencyProperty BarItemDisplayModeProperty = Dp.Reg<BarItem, BarItemDisplayMode>(nameof(BarItemDisplayMode));
        public static readonly DependencyProperty BarItemNameProperty = Dp.Reg<BarItem, string>(nameof(BarItemName));
        public static readonly DependencyProperty IsVisibleProperty = Dp.Reg<BarItem, bool>(nameof(IsVisible), true);

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public BarItemDisplayMode BarItemDisplayMode { get => (BarItemDisplayMode)GetValue(BarItemDisplayModeProperty); set => SetValue(BarItemDisplayModeProperty, value); }
        public string BarItemName { get => (string)GetValue(BarItemNameProperty) ?? Name; set => SetValue(BarItemNameProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

        public static readonly RoutedEvent ItemClickEvent = EventManager.RegisterRoutedEvent(nameof(ItemClick), RoutingStrategy.Bubble, typeof(ItemClickEventHandler), typeof(BarItem));

        public event ItemClickEventHandler ItemClick { add => AddHandler(ItemClickEvent, value); remove => RemoveHandler(ItemClickEvent, value); }

        public virtual void PerformClick() {
            RaiseEvent(new ItemClickEventArgs(this, null));
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class BarButtonItem : BarItem { }

    public class BarCheckItem : BarButtonItem {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool?), typeof(BarCheckItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BarCheckItem)d).CheckedChanged?.Invoke(d, new ItemClickEventArgs((BarItem)d, null))));
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public event ItemClickEventHandler CheckedChanged;

        public override void PerformClick() {
            IsChecked = IsChecked != true;
            base.PerformClick();
        }
    }

    public class BarStaticItem : BarItem { }

    public class BarItemSeparator : BarItem { }

    [ContentProperty(nameof(Items))]
    public class BarSubItem : BarItem {
        public static readonly DependencyProperty ItemLinksSourceProperty = Dp.Reg<BarSubItem, object>(nameof(ItemLinksSource));
        public object ItemLinksSource { get => GetValue(ItemLinksSourceProperty); set => SetValue(ItemLinksSourceProperty, value); }
        public CommonBarItemCollection Items { get; } = new CommonBarItemCollection();
    }

    public class BarItemLink : FrameworkContentElement, IBarItem {
        public static readonly DependencyProperty BarItemNameProperty = Dp.Reg<BarItemLink, string>(nameof(BarItemName));
        public string BarItemName { get => (string)GetValue(BarItemNameProperty); set => SetValue(BarItemNameProperty, value); }
        BarItem item;
        public BarItem Item { get => item ?? (item = FindItem()); set => item = value; }

        BarItem FindItem() {
            if (string.IsNullOrEmpty(BarItemName)) return null;
            for (DependencyObject current = this; current != null; current = LogicalTreeHelper.GetParent(current)) {
                if (current is FrameworkElement element && element.FindName(BarItemName) is BarItem found) return found;
                if (current is FrameworkContentElement content && content.FindName(BarItemName) is BarItem foundInContent) return foundInContent;
            }
            return null;
        }
    }

    public class BarButtonItemLink : BarItemLink { }
    public class BarCheckItemLink : BarButtonItemLink { }
    public class BarSubItemLink : BarItemLink { }

    public class BarSubItemLinkControl : Control {
        public static readonly DependencyProperty IsPopupOpenProperty = Dp.Reg<BarSubItemLinkControl, bool>(nameof(IsPopupOpen));
        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }
        public void ClosePopup() => IsPopupOpen = false;
    }

    public class BarDockInfo : DependencyObject {
        public static readonly DependencyProperty ContainerTypeProperty = Dp.Reg<BarDockInfo, BarContainerType>(nameof(ContainerType));
        public BarContainerType ContainerType { get => (BarContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }
    }

    [ContentProperty(nameof(ItemLinks))]
    public class Bar : FrameworkContentElement {
        public static readonly DependencyProperty CaptionProperty = Dp.Reg<Bar, string>(nameof(Caption));
        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public BarDockInfo DockInfo { get; set; } = new BarDockInfo();
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
    }

    public class BarManager : ContentControl {
        public static readonly DependencyProperty DXContextMenuProperty = DependencyProperty.RegisterAttached("DXContextMenu", typeof(PopupMenu), typeof(BarManager),
            new FrameworkPropertyMetadata(null, OnDXContextMenuChanged));
        public static PopupMenu GetDXContextMenu(DependencyObject d) => (PopupMenu)d.GetValue(DXContextMenuProperty);
        public static void SetDXContextMenu(DependencyObject d, PopupMenu value) => d.SetValue(DXContextMenuProperty, value);

        public ObservableCollection<Bar> Bars { get; } = new ObservableCollection<Bar>();
        public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();

        // The menu opens on a right click of the element it is set on.
        static void OnDXContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (!(d is UIElement element)) return;
            element.MouseRightButtonUp -= ShowContextMenu;
            if (e.NewValue != null) element.MouseRightButtonUp += ShowContextMenu;
        }

        static void ShowContextMenu(object sender, MouseButtonEventArgs e) {
            GetDXContextMenu((DependencyObject)sender)?.ShowPopup((UIElement)sender);
        }
    }

    [ContentProperty(nameof(Items))]
    public class PopupMenu : Popup {
        public CommonBarItemCollection Items { get; } = new CommonBarItemCollection();
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();

        public void ShowPopup(UIElement control) {
            var menu = new ContextMenu { PlacementTarget = control, Placement = Placement };
            foreach (var item in Items.Concat(ItemLinks)) menu.Items.Add(BarItemPresenter.CreateMenuItem(item));
            menu.IsOpen = true;
        }

        public void ClosePopup() => IsOpen = false;
    }

    [ContentProperty(nameof(BarItems))]
    public class ToolBarControl : ToolBar {
        public CommonBarItemCollection BarItems { get; } = new CommonBarItemCollection();

        public ToolBarControl() {
            BarItems.CollectionChanged += (sender, e) => {
                Items.Clear();
                foreach (var item in BarItems) Items.Add(BarItemPresenter.CreateButton(item));
            };
        }
    }

    // Builds the stock WPF element that shows a bar item.
    public static class BarItemPresenter {
        static BarItem Resolve(IBarItem item) => item as BarItem ?? (item as BarItemLink)?.Item;

        // One way: a click reaches the item through PerformClick alone (a check item toggles once).
        static void Bind(DependencyObject target, DependencyProperty property, BarItem source, string path, IValueConverter converter = null) =>
            BindingOperations.SetBinding(target, property, new Binding(path) { Source = source, Mode = BindingMode.OneWay, Converter = converter });

        public static object CreateMenuItem(IBarItem barItem) {
            var item = Resolve(barItem);
            if (item == null || item is BarItemSeparator) return new Separator();
            var menuItem = new MenuItem();
            Bind(menuItem, HeaderedItemsControl.HeaderProperty, item, nameof(BarItem.Content));
            Bind(menuItem, UIElement.IsEnabledProperty, item, nameof(BarItem.IsEnabled));
            Bind(menuItem, UIElement.VisibilityProperty, item, nameof(BarItem.IsVisible), new BooleanToVisibilityConverter());
            if (item.Glyph != null) menuItem.Icon = new Image { Source = item.Glyph, Width = 16, Height = 16 };
            if (item is BarSubItem subItem) {
                foreach (var child in subItem.Items) menuItem.Items.Add(CreateMenuItem(child));
                if (subItem.ItemLinksSource is System.Collections.IEnumerable links)
                    foreach (var child in links.OfType<IBarItem>()) menuItem.Items.Add(CreateMenuItem(child));
                return Host(item, menuItem);
            }
            if (item is BarCheckItem checkItem) {
                menuItem.IsCheckable = true;
                Bind(menuItem, MenuItem.IsCheckedProperty, checkItem, nameof(BarCheckItem.IsChecked));
            }
            menuItem.Click += (sender, e) => item.PerformClick();
            return Host(item, menuItem);
        }

        // An item outside the logical tree (in a ribbon group, a tool bar or a menu) takes the DataContext of the element that shows it.
        static T Host<T>(BarItem item, T element) where T : FrameworkElement {
            if (item.ReadLocalValue(FrameworkContentElement.DataContextProperty) == DependencyProperty.UnsetValue)
                BindingOperations.SetBinding(item, FrameworkContentElement.DataContextProperty, new Binding(nameof(FrameworkElement.DataContext)) { Source = element });
            return element;
        }

        public static object CreateButton(IBarItem barItem) {
            var item = Resolve(barItem);
            if (item == null || item is BarItemSeparator) return new Separator();
            if (item is BarSubItem) {
                var menu = new Menu();
                menu.Items.Add(CreateMenuItem(item));
                return Host(item, menu);
            }
            if (item is BarStaticItem) {
                var label = new Label();
                Bind(label, ContentControl.ContentProperty, item, nameof(BarItem.Content));
                return Host(item, label);
            }
            ButtonBase button;
            if (item is BarCheckItem checkItem) {
                button = new ToggleButton();
                Bind(button, ToggleButton.IsCheckedProperty, checkItem, nameof(BarCheckItem.IsChecked));
                button.Click += (sender, e) => checkItem.PerformClick();
            } else {
                button = new Button();
                button.Click += (sender, e) => item.PerformClick();
            }
            Bind(button, ContentControl.ContentProperty, item, nameof(BarItem.Content));
            Bind(button, UIElement.IsEnabledProperty, item, nameof(BarItem.IsEnabled));
            Bind(button, UIElement.VisibilityProperty, item, nameof(BarItem.IsVisible), new BooleanToVisibilityConverter());
            return Host(item, button);
        }
    }
}
