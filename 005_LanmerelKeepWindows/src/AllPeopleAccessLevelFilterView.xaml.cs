using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;


namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AllPeopleAccessLevelFilterView.xaml
    /// </summary>
    public partial class AllPeopleAccessLevelFilterView : UserControl
    {
        public AllPeopleAccessLevelFilterView()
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
        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((PeopleReportFilterViewModel)DataContext).Loaded();
        }
        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            if (sender is TextEdit c && c.Name == nameof(DisplayName))
            {
                ((AllPeopleAccessLevelFilterViewModel)DataContext).ErrorEvent = c;
            }
        }
    }
}
