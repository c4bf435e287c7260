/*
 * Code-behind for a badge type panel: it passes load and unload to the view model in DataContext,
 * sets the selected item from mouse presses, and opens an expression editor for a button editor's
 * text. DataContext is cast to PanelViewModel for load and unload and to BadgeTypeViewModel for
 * selection and expressions, so it must be both.
 */
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for BadgeTypeView.xaml
    /// </summary>
    public partial class BadgeTypeView : UserControl
    {
        public BadgeTypeView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;

            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };

        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a BadgeTypeViewModel makes this cast throw; null stays
            // null.
            BadgeTypeViewModel = (BadgeTypeViewModel)DataContext;
        }

        public BadgeTypeViewModel BadgeTypeViewModel { get; set; }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press on an element bound to an IDragResize item selects that item.
            if (e.OriginalSource is FrameworkElement element && element.DataContext is IDragResize)
            {
                BadgeTypeViewModel.SelectedItem = (ViewModel)element.DataContext;
                return;
            }
            // A press on the container background or a button chrome clears the selection; any
            // other press selects the panel's own view model.
            if (e.OriginalSource == (object)Container || e.OriginalSource is ButtonChrome)
            {
                BadgeTypeViewModel.SelectedItem = null;
                return;
            }

            BadgeTypeViewModel.SelectedItem = (ViewModel)DataContext;
        }

        private void ExpressionEditor(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher so the dialog opens after the current event finishes; the
            // dialog's NewValue then replaces the editor's text.
            Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        var expressionEditor = ExpressionEditorViewModel.ShowDialog((sender as ButtonEdit).Text, BadgeTypeViewModel.Expressions);
                        (sender as ButtonEdit).Text = expressionEditor.NewValue;
                    })
                );
        }
    }
}
