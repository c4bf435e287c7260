using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for BadgeTypeReportFilterView.xaml
    /// </summary>
    public partial class BadgeTypeReportFilterView : UserControl
    {
        public BadgeTypeReportFilterView()
        {
            InitializeComponent();
            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((BadgeTypeReportFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            var EditText = sender as TextEdit;

            if (EditText is not null && EditText.Name == "DisplayName")
                ((BadgeTypeReportFilterViewModel)DataContext).ErrorEvent = EditText;
        }
    }
}
