using Lanmerel.Keep.WebApi.Model;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderReportFilterView : UserControl
    {
        public ReaderReportFilterView()
        {
            InitializeComponent();
            Loaded += async (s, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((ReaderReportFilterViewModel)DataContext).Loaded();
        }

        void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            if (sender is TextEdit item && item.Name == "DisplayName")
            {
                ((ReaderReportFilterViewModel)DataContext).ErrorEvent = item;
            }
        }
    }
}
