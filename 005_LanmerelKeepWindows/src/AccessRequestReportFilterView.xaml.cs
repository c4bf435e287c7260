namespace Lanmerel.Keep.Windows
{
    using System.Windows;
    using System.Windows.Controls;

    using DevExpress.Xpf.Editors;

    public partial class AccessRequestReportFilterView : UserControl
    {
        public AccessRequestReportFilterView()
        {
            this.InitializeComponent();

            this.Loaded += async (sender, e) => { await ((PanelViewModel)this.DataContext).Loaded(); };

            this.Unloaded += (sender, e) => { ((PanelViewModel)this.DataContext).Unloaded(); };
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((AccessRequestReportFilterViewModel)this.DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            if (sender is not TextEdit editor)
            {
                return;
            }

            if (editor.Name == "DisplayName")
            {
                ((AccessRequestReportFilterViewModel)this.DataContext).ErrorEvent = editor;
            }
        }
    }
}
