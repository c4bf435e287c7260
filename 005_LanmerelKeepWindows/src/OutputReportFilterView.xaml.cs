using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for OutputReportFilterView.xaml
    /// </summary>
    public partial class OutputReportFilterView : UserControl
    {
        public OutputReportFilterView()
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
            await ((OutputReportFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            if (sender is DevExpress.Xpf.Editors.TextEdit dt)
            {
                if (dt.Name == "DisplayName")
                    ((OutputReportFilterViewModel)DataContext).ErrorEvent = dt;
            }
        }
    }
}
