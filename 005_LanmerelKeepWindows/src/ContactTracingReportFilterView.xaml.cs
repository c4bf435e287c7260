using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ContactTracingReportFilterView.xaml
    /// </summary>
    public partial class ContactTracingReportFilterView : UserControl
    {
        public ContactTracingReportFilterView()
        {
            InitializeComponent();

            Loaded += async (s, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (s, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        private async void ReportFilterLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            await ((ContactTracingReportFilterViewModel)DataContext).Loaded();
        }
        private void OnEditorActivated(object sender, System.Windows.RoutedEventArgs e)
        {

            if (sender is DevExpress.Xpf.Editors.TextEdit edit && edit.Name == "DisplayName")
            {
                ((ContactTracingReportFilterViewModel)DataContext).ErrorEvent = edit;
            }
        }
    }
}
