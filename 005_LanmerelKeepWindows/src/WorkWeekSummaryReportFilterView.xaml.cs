using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for WorkWeekSummaryReportFilterView.xaml
    /// </summary>
    public partial class WorkWeekSummaryReportFilterView : UserControl
    {
        public WorkWeekSummaryReportFilterView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((WorkWeekSummaryReportFilterViewModel)DataContext).Loaded();
        }
        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            if (sender is TextEdit editor)
            {
                if (editor.Name == "DisplayName")
                {
                    ((WorkWeekSummaryReportFilterViewModel)DataContext).ErrorEvent = editor;
                }
            }
        }
    }
}
