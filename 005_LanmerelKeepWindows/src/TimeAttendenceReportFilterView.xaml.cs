using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for TimeAttendenceReportFilterView.xaml
    /// </summary>
    public partial class TimeAttendenceReportFilterView : UserControl
    {
        public TimeAttendenceReportFilterView()
        {
            InitializeComponent();

            Loaded += async (s, e) => await((PanelViewModel)DataContext).Loaded();
            Unloaded += (s, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((TimeAttendenceReportFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            TextEdit editor = sender as TextEdit;
            if (editor is not null && editor.Name == nameof(DisplayName))
            {
                ((TimeAttendenceReportFilterViewModel)DataContext).ErrorEvent = editor;
            }
        }
    }
}
