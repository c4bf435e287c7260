// Stand-in for DevExpress.Xpf.Docking (DevExpress.Xpf.Docking v22.2): the layout of groups, tabbed groups and panels over stock
// panels and tab controls; view models of ItemsSource (IMVVMDockingProperties) open as panels in the group their TargetName names.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking {
    public interface IMVVMDockingProperties {
        string TargetName { get; set; }
    }

    public interface IMDIController {
        void Restore(BaseLayoutItem item);
    }

    public abstract class BaseLayoutItem : ContentControl {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(BaseLayoutItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BaseLayoutItem)d).OnIsActiveChanged((bool)e.NewValue)));
        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }

        // Activating a panel selects its tab and makes it the manager's active item.
        void OnIsActiveChanged(bool active) {
            if (!active) return;
            var manager = Manager;
            if (manager == null) return;
            manager.ActiveDockItem = this;
            if (manager.GroupOf(this) is TabbedGroup group) group.SelectedTabIndex = group.Items.IndexOf(this);
        }

        public static readonly DependencyProperty CaptionProperty = Dp.Reg<BaseLayoutItem, object>(nameof(Caption));
        public static readonly DependencyProperty ShowCaptionProperty = Dp.Reg<BaseLayoutItem, bool>(nameof(ShowCaption), true);
        public static readonly DependencyProperty AllowCloseProperty = Dp.Reg<BaseLayoutItem, bool>(nameof(AllowClose), true);
        public static readonly DependencyProperty ItemWidthProperty = Dp.Reg<BaseLayoutItem, GridLength>(nameof(ItemWidth), new GridLength(1, GridUnitType.Star));
        public static readonly DependencyProperty ItemHeightProperty = Dp.Reg<BaseLayoutItem, GridLength>(nameof(ItemHeight), new GridLength(1, GridUnitType.Star));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public bool ShowCaption { get => (bool)GetValue(ShowCaptionProperty); set => SetValue(ShowCaptionProperty, value); }
        public bool AllowClose { get => (bool)GetValue(AllowCloseProperty); set => SetValue(AllowCloseProperty, value); }
        public GridLength ItemWidth { get => (GridLength)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }
        public GridLength ItemHeight { get => (GridLength)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }

        internal DockLayoutManager ownerManager;
        internal DockLayoutManager Manager => this.FindParent<DockLayoutManager>() ?? ownerManager;

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            base.OnGotKeyboardFocus(e);
            if (this is LayoutPanel) IsActive = true;
        }
    }

    public class LayoutPanel : BaseLayoutItem { }

    [ContentProperty(nameof(Items))]
    public class LayoutGroup : BaseLayoutItem {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(Orientation.Horizontal, (d, e) => ((LayoutGroup)d).Arrange()));
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ObservableCollection<BaseLayoutItem> Items { get; } = new ObservableCollection<BaseLayoutItem>();

        public LayoutGroup() {
            Items.CollectionChanged += (sender, e) => Arrange();
        }

        protected virtual void Arrange() {
            if (Content is Panel old) old.Children.Clear();
            var grid = new System.Windows.Controls.Grid();
            for (var i = 0; i < Items.Count; i++) {
                var item = Items[i];
                if (Orientation == Orientation.Horizontal) { grid.ColumnDefinitions.Add(new ColumnDefinition { Width = item.ItemWidth }); System.Windows.Controls.Grid.SetColumn(item, i); }
                else { grid.RowDefinitions.Add(new RowDefinition { Height = item.ItemHeight }); System.Windows.Controls.Grid.SetRow(item, i); }
                grid.Children.Add(item);
            }
            Content = grid;
        }
    }

    // Items are tabs.
    public class TabbedGroup : LayoutGroup {
        public static readonly DependencyProperty SelectedTabIndexProperty = Dp.Reg<TabbedGroup, int>(nameof(SelectedTabIndex));
        public int SelectedTabIndex { get => (int)GetValue(SelectedTabIndexProperty); set => SetValue(SelectedTabIndexProperty, value); }

        protected override void Arrange() {
            if (Content is TabControl old) foreach (TabItem tab in old.Items) tab.Content = null;
            var tabs = new TabControl();
            foreach (var item in Items) {
                var tab = new TabItem { Content = item };
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(Caption)) { Source = item });
                tabs.Items.Add(tab);
            }
            tabs.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, new Binding(nameof(SelectedTabIndex)) { Source = this, Mode = BindingMode.TwoWay });
            tabs.SelectionChanged += (sender, e) => {
                if (e.OriginalSource == tabs && tabs.SelectedItem is TabItem tab && tab.Content is BaseLayoutItem item && Manager is DockLayoutManager manager)
                    manager.ActiveDockItem = item;
            };
            Content = tabs;
        }
    }

    public class DocumentGroup : TabbedGroup { }

    [ContentProperty(nameof(LayoutRoot))]
    public class DockLayoutManager : ContentControl {
        public static readonly DependencyProperty LayoutRootProperty = DependencyProperty.Register(nameof(LayoutRoot), typeof(LayoutGroup), typeof(DockLayoutManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockLayoutManager)d).Content = e.NewValue));
        public static readonly DependencyProperty ActiveDockItemProperty = DependencyProperty.Register(nameof(ActiveDockItem), typeof(BaseLayoutItem), typeof(DockLayoutManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => {
                if (e.OldValue is BaseLayoutItem old) old.IsActive = false;
                if (e.NewValue is BaseLayoutItem item) item.IsActive = true;
            }));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(DockLayoutManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockLayoutManager)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        public LayoutGroup LayoutRoot { get => (LayoutGroup)GetValue(LayoutRootProperty); set => SetValue(LayoutRootProperty, value); }
        public BaseLayoutItem ActiveDockItem { get => (BaseLayoutItem)GetValue(ActiveDockItemProperty); set => SetValue(ActiveDockItemProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public IMDIController MDIController { get; } = new RestoreController();

        sealed class RestoreController : IMDIController {
            public void Restore(BaseLayoutItem item) { if (item != null) item.Visibility = Visibility.Visible; }
        }

        internal LayoutGroup GroupOf(BaseLayoutItem item) => Groups().FirstOrDefault(g => g.Items.Contains(item));

        public event EventHandler<ShowingMenuEventArgs> ShowingMenu;

        protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
            base.OnContextMenuOpening(e);
            ShowingMenu?.Invoke(this, new ShowingMenuEventArgs(new ItemContextMenu()));
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems) {
            if (oldItems is INotifyCollectionChanged oldNotify) oldNotify.CollectionChanged -= OnItemsChanged;
            if (oldItems != null) foreach (var item in oldItems) RemovePanel(item);
            if (newItems is INotifyCollectionChanged newNotify) newNotify.CollectionChanged += OnItemsChanged;
            if (newItems != null) foreach (var item in newItems) AddPanel(item);
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Reset) {
                foreach (var group in Groups()) group.Items.Clear();
                foreach (var item in ItemsSource) AddPanel(item);
                return;
            }
            if (e.OldItems != null) foreach (var item in e.OldItems) RemovePanel(item);
            if (e.NewItems != null) foreach (var item in e.NewItems) AddPanel(item);
        }

        System.Collections.Generic.IEnumerable<LayoutGroup> Groups() {
            var pending = new System.Collections.Generic.Stack<LayoutGroup>();
            if (LayoutRoot != null) pending.Push(LayoutRoot);
            while (pending.Count > 0) {
                var group = pending.Pop();
                yield return group;
                foreach (var child in group.Items.OfType<LayoutGroup>()) pending.Push(child);
            }
        }

        void AddPanel(object viewModel) {
            var target = (viewModel as IMVVMDockingProperties)?.TargetName;
            var group = Groups().FirstOrDefault(g => !string.IsNullOrEmpty(target) && g.Name == target) ?? Groups().OfType<DocumentGroup>().FirstOrDefault() ?? LayoutRoot;
            if (group == null) return;
            var panel = new LayoutPanel { DataContext = viewModel, Content = viewModel, ownerManager = this };
            panel.SetBinding(BaseLayoutItem.CaptionProperty, new Binding("Caption"));
            if (viewModel?.GetType().GetProperty("IsActive") != null) panel.SetBinding(BaseLayoutItem.IsActiveProperty, new Binding("IsActive"));
            group.Items.Add(panel);
            panel.IsActive = true;
        }

        void RemovePanel(object viewModel) {
            foreach (var group in Groups().ToList())
                foreach (var panel in group.Items.OfType<LayoutPanel>().Where(p => p.DataContext == viewModel).ToList()) {
                    group.Items.Remove(panel);
                    if (ActiveDockItem == panel) ActiveDockItem = null;
                }
        }
    }

    static class TreeExtensions {
        public static T FindParent<T>(this DependencyObject element) where T : DependencyObject {
            for (var current = element; current != null; current = System.Windows.Media.VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current))
                if (current is T found) return found;
            return null;
        }
    }
}

namespace DevExpress.Xpf.Docking.Base {
    using DevExpress.Xpf.Bars;

    public class ShowingMenuEventArgs : RoutedEventArgs {
        public ShowingMenuEventArgs(PopupMenu menu) { Menu = menu; }
        public PopupMenu Menu { get; }
    }

    // The client names the panel context menu with DevExpress.Xpf.Docking.Base imported (not .VisualElements).
    public class ItemContextMenu : PopupMenu { }
}

namespace DevExpress.Xpf.Docking.VisualElements { class NamespaceHolder { } }
