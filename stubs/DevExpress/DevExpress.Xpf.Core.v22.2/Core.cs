// Stand-in for DevExpress.Xpf.Core (DevExpress.Xpf.Core v22.2): windows, message box, image helper, splash screen, tab control,
// buttons and loading decorator, over the stock WPF controls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Core {
    public static class CompatibilitySettings {
        public static bool UseThemedMessageBoxInServices { get; set; }
    }

    public class DXDialogWindow : Window { }

    // The application's theme, by name. The stand-in's controls are the stock WPF ones and have no themes, so the name is kept
    // (and read back) but changes nothing on screen.
    public static class ApplicationThemeHelper {
        public static string ApplicationThemeName { get; set; }
    }

    // DXMessageBox over the WPF MessageBox. The client names the caption both "caption" and "title" in named arguments, so a
    // form with "title" (and optional trailing arguments, so that positional calls keep to the forms above it) is offered too.
    public class DXMessageBox {
        public static MessageBoxResult Show(string messageBoxText, string title, MessageBoxButton button, MessageBoxImage icon,
            MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None) =>
            MessageBox.Show(messageBoxText, title, button, icon, defaultResult, options);
        public static MessageBoxResult Show(string messageBoxText) => MessageBox.Show(messageBoxText);
        public static MessageBoxResult Show(string messageBoxText, string caption) => MessageBox.Show(messageBoxText, caption);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) => MessageBox.Show(messageBoxText, caption, button);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            MessageBox.Show(messageBoxText, caption, button, icon);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) =>
            MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
        public static MessageBoxResult Show(Window owner, string messageBoxText) => MessageBox.Show(owner, messageBoxText);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption) => MessageBox.Show(owner, messageBoxText, caption);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button) =>
            MessageBox.Show(owner, messageBoxText, caption, button);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            MessageBox.Show(owner, messageBoxText, caption, button, icon);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) =>
            MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult);
    }

    // The DevExpress icon library is not available: every icon is a blank (transparent) placeholder of the size its name asks for.
    public static class DXImageHelper {
        static readonly Dictionary<int, ImageSource> images = new Dictionary<int, ImageSource>();

        static int SizeOf(string path) => path != null && path.Contains("32x32") ? 32 : 16;

        public static ImageSource GetImageSource(string path) {
            var size = SizeOf(path);
            lock (images) {
                if (!images.TryGetValue(size, out var image)) {
                    var bitmap = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[size * size * 4], size * 4);
                    bitmap.Freeze();
                    images[size] = image = bitmap;
                }
                return image;
            }
        }

        public static Uri GetImageUri(string path) =>
            new Uri("pack://application:,,,/DevExpress.Xpf.Core.v22.2;component/Images/Blank_" + SizeOf(path) + "x" + SizeOf(path) + ".png", UriKind.Absolute);
    }

    public static class DXSplashScreen {
        static Window splash;

        public static bool IsActive => splash != null;

        public static void Show<T>() => Show(typeof(T));

        public static void Show(Type splashScreenType) {
            var content = Activator.CreateInstance(splashScreenType);
            splash = content as Window ?? new Window {
                Content = content, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen, ShowInTaskbar = false, Topmost = true,
            };
            splash.Show();
        }

        public static void Close() {
            splash?.Close();
            splash = null;
        }
    }

    public class TabControlSelectionChangedEventArgs : RoutedEventArgs {
        public TabControlSelectionChangedEventArgs(int newSelectedIndex, int oldSelectedIndex, object newSelectedItem, object oldSelectedItem) {
            NewSelectedIndex = newSelectedIndex; OldSelectedIndex = oldSelectedIndex; NewSelectedItem = newSelectedItem; OldSelectedItem = oldSelectedItem;
        }
        public int NewSelectedIndex { get; }
        public int OldSelectedIndex { get; }
        public object NewSelectedItem { get; }
        public object OldSelectedItem { get; }
    }

    public class DXTabControl : TabControl {
        object lastSelected;
        int lastIndex = -1;

        public new event EventHandler<TabControlSelectionChangedEventArgs> SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
            base.OnSelectionChanged(e);
            if (e.OriginalSource != this) return;
            var args = new TabControlSelectionChangedEventArgs(SelectedIndex, lastIndex, SelectedItem, lastSelected);
            lastSelected = SelectedItem;
            lastIndex = SelectedIndex;
            SelectionChanged?.Invoke(this, args);
        }
    }

    public class DXTabItem : TabItem { }

    public enum ButtonKind { Simple, Repeat, Toggle }

    public class SimpleButton : ToggleButton {
        public static readonly DependencyProperty ButtonKindProperty = Dp.Reg<SimpleButton, ButtonKind>(nameof(ButtonKind));
        public static readonly DependencyProperty GlyphProperty = Dp.Reg<SimpleButton, ImageSource>(nameof(Glyph));
        public ButtonKind ButtonKind { get => (ButtonKind)GetValue(ButtonKindProperty); set => SetValue(ButtonKindProperty, value); }
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }

        // Only a Toggle button keeps its checked state.
        protected override void OnToggle() {
            if (ButtonKind == ButtonKind.Toggle) base.OnToggle();
        }
    }

    public class LoadingDecorator : Decorator {
        public static readonly DependencyProperty IsSplashScreenShownProperty = Dp.Reg<LoadingDecorator, bool?>(nameof(IsSplashScreenShown));
        public bool? IsSplashScreenShown { get => (bool?)GetValue(IsSplashScreenShownProperty); set => SetValue(IsSplashScreenShownProperty, value); }
    }
}

namespace DevExpress.Xpf.Core.Native {
    public class ButtonChrome : ContentControl { }
}
