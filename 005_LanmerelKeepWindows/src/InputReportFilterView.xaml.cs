using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for InputReportFilterView.xaml
    /// </summary>
    public partial class InputReportFilterView : UserControl
    {
        public InputReportFilterView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((InputReportFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            var editor = sender as TextEdit;
            if (editor != null && editor.Name == "DisplayName")
            {
                ((InputReportFilterViewModel)DataContext).ErrorEvent = editor;
            }
        }
    }
}
