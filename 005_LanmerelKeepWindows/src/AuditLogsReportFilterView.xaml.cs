using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AuditLogsReportFilterView.xaml
    /// </summary>
    public partial class AuditLogsReportFilterView : UserControl
    {
        public AuditLogsReportFilterView()
        {
            InitializeComponent();

            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };
            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        async private void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((AuditLogsReportFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            var editor = sender as DevExpress.Xpf.Editors.TextEdit;
            if (editor != null && editor.Name == "DisplayName") ((AuditLogsReportFilterViewModel)DataContext).ErrorEvent = editor;
        }
    }
}
