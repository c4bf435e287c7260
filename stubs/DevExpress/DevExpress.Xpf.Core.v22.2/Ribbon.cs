// Stand-in for DevExpress.Xpf.Ribbon (DevExpress.Xpf.Ribbon v22.2): the ribbon window, pages and groups of bar items shown as a
// stock tab control, and the status bar.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Ribbon {
    public class DXRibbonWindow : Window { }

    public enum RibbonControlStringId { ShowBelow, ShowAbove, MinimizeRibbon, CustomizeQuickAccessToolbar }

    public static class RibbonControlLocalizer {
        public static string GetString(RibbonControlStringId id) {
            switch (id) {
                case RibbonControlStringId.ShowBelow: return "Show Quick Access Toolbar Below the Ribbon";
                case RibbonControlStringId.ShowAbove: return "Show Quick Access Toolbar Above the Ribbon";
                case RibbonControlStringId.MinimizeRibbon: return "Minimize the Ribbon";
                default: return "Customize Quick Access Toolbar...";
            }
        }
    }

    public class RibbonPopupMenuShowingEventArgs : RoutedEventArgs {
        public RibbonPopupMenuShowingEventArgs(PopupMenu menu) { Menu = menu; }
        public PopupMenu Menu { get; }
    }

    [ContentProperty(nameof(Items))]
    public class RibbonPageGroup : FrameworkContentElement {
        public static readonly DependencyProperty CaptionProperty = Dp.Reg<RibbonPageGroup, string>(nameof(Caption));
        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public CommonBarItemCollection Items { get; } = new CommonBarItemCollection();
    }

    [ContentProperty(nameof(Groups))]
    public class RibbonPage : FrameworkContentElement {
        public static readonly DependencyProperty CaptionProperty = Dp.Reg<RibbonPage, object>(nameof(Caption));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public ObservableCollection<RibbonPageGroup> Groups { get; } = new ObservableCollection<RibbonPageGroup>();
    }

    [ContentProperty(nameof(Pages))]
    public class RibbonPageCategoryBase : FrameworkContentElement {
        public ObservableCollection<RibbonPage> Pages { get; } = new ObservableCollection<RibbonPage>();
    }

    public class RibbonDefaultPageCategory : RibbonPageCategoryBase { }

    // Pages become tabs; each group is a captioned tool bar of its items.
    [ContentProperty(nameof(Categories))]
    public class RibbonControl : ContentControl {
        public ObservableCollection<RibbonPageCategoryBase> Categories { get; } = new ObservableCollection<RibbonPageCategoryBase>();

        public event EventHandler<RibbonPopupMenuShowingEventArgs> RibbonPopupMenuShowing;

        public RibbonControl() {
            Loaded += (sender, e) => Build();
        }

        void Build() {
            var tabs = new TabControl();
            foreach (var category in Categories)
                foreach (var page in category.Pages) {
                    var groups = new StackPanel { Orientation = Orientation.Horizontal };
                    foreach (var group in page.Groups) {
                        var bar = new ToolBar();
                        foreach (var item in group.Items) bar.Items.Add(BarItemPresenter.CreateButton(item));
                        groups.Children.Add(new GroupBox { Header = group.Caption, Content = bar });
                    }
                    tabs.Items.Add(new TabItem { Header = page.Caption, Content = groups });
                }
            Content = tabs;
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
            base.OnContextMenuOpening(e);
            RibbonPopupMenuShowing?.Invoke(this, new RibbonPopupMenuShowingEventArgs(new PopupMenu()));
        }
    }

    [ContentProperty(nameof(LeftItems))]
    public class RibbonStatusBarControl : StatusBar {
        public CommonBarItemCollection LeftItems { get; } = new CommonBarItemCollection();
        public CommonBarItemCollection RightItems { get; } = new CommonBarItemCollection();

        public RibbonStatusBarControl() {
            LeftItems.CollectionChanged += (sender, e) => Build();
            RightItems.CollectionChanged += (sender, e) => Build();
        }

        void Build() {
            Items.Clear();
            foreach (var item in LeftItems) Items.Add(BarItemPresenter.CreateButton(item));
            foreach (var item in RightItems) Items.Add(new StatusBarItem { Content = BarItemPresenter.CreateButton(item), HorizontalAlignment = HorizontalAlignment.Right });
        }
    }
}
