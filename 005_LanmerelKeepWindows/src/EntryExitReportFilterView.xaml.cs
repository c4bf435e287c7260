using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction for EntryExitReportFilterView.xaml.cs.
    /// </summary>
    public partial class EntryExitReportFilterView : UserControl
    {

        public EntryExitReportFilterView()
        {
            InitializeComponent();

            Loaded += async (object sender, RoutedEventArgs e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (object sender, RoutedEventArgs e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }
        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((EntryExitReportFilterViewModel)DataContext).Loaded();
        }

        /// <summary>
        /// Handles the EditorActivated event of the DisplayName editor.
        /// The activated editor is stored as ErrorEvent in EntryExitReportFilterViewModel.
        /// </summary>
        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            var editor = sender as DevExpress.Xpf.Editors.TextEdit;
            if (editor != null)
            {
                if (editor.Name == "DisplayName")
                    ((EntryExitReportFilterViewModel)DataContext).ErrorEvent = editor;
            }
        }
    }
}
