using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for CardDeactivationReportFilterView.xaml
    /// </summary>
    public partial class CardDeactivationReportFilterView : UserControl
    {
        public CardDeactivationReportFilterView()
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
            await ((CardDeactivationReportFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            if (sender is TextEdit temp)
            {
                if (temp.Name == nameof(DisplayName))
                {
                    ((CardDeactivationReportFilterViewModel)DataContext).ErrorEvent = temp;
                }
            }
        }
    }
}
