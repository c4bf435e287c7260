using System.Windows;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AccessRightsPeopleReportFilterView.xaml
    /// </summary>
    public partial class AccessRightsPeopleReportFilterView
    {
        public AccessRightsPeopleReportFilterView()
        {
            InitializeComponent();
            Loaded += async (_, __) => await ((PanelViewModel) DataContext).Loaded();
            Unloaded += (_, __) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((AccessRightsPeopleReportFilterViewModel) DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            if (sender is TextEdit editor && editor.Name == "DisplayName")
                ((AccessRightsPeopleReportFilterViewModel)DataContext).ErrorEvent = editor;
        }
    }
}
