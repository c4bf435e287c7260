using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for WorkWeekReportFilterView.xaml
    /// </summary>
    public partial class WorkWeekReportFilterView : UserControl
    {
        public WorkWeekReportFilterView()
        {
            InitializeComponent();
            Loaded += async delegate { await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += delegate { ((PanelViewModel)DataContext).Unloaded(); };
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((WorkWeekReportFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            var editor = (sender as DevExpress.Xpf.Editors.TextEdit);
            if ((editor != null) && editor.Name == "DisplayName")
            {
                var filterVM = ((WorkWeekReportFilterViewModel)DataContext);
                filterVM.ErrorEvent = editor;
            }
        }
    }
}
