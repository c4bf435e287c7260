using System.Windows;

namespace Lanmerel.Keep.Windows;

public partial class AreaReportFilterView
{
    public AreaReportFilterView()
    {
        this.InitializeComponent();

        this.Loaded += async (sender, e) => await ((PanelViewModel)this.DataContext).Loaded();
        this.Unloaded += (sender, e) => ((PanelViewModel)this.DataContext).Unloaded();
    }

    private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
    {
        await ((AreaReportFilterViewModel)this.DataContext).Loaded();
    }

    private void OnEditorActivated(object sender, RoutedEventArgs e)
    {
        var senderEditor = sender as DevExpress.Xpf.Editors.TextEdit;

        if (senderEditor != null)
        {
            if (senderEditor.Name == "DisplayName")
            {
                ((AreaReportFilterViewModel)this.DataContext).ErrorEvent = senderEditor;
            }
        }
    }
}
