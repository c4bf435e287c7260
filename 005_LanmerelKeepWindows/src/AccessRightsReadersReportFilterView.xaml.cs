using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
#nullable enable
namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AccessRightsReadersReportFilterView.xaml
    /// </summary>
    public partial class AccessRightsReadersReportFilterView : UserControl
    {
        public AccessRightsReadersReportFilterView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((AccessRightsReadersReportFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            if (sender is TextEdit textEdit && textEdit.Name == nameof(DisplayName))
            {
                ((AccessRightsReadersReportFilterViewModel)DataContext).ErrorEvent = textEdit;
            }
        }
    }
}
