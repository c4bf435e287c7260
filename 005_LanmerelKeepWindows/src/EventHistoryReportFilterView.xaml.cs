using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
	public partial class EventHistoryReportFilterView : UserControl
	{
		public EventHistoryReportFilterView()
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

        private async void ReportFilterLoaded (object sender, RoutedEventArgs e) {

            await ((EventHistoryReportFilterViewModel)DataContext).Loaded ();
        }

		private void OnEditorActivated (object sender, RoutedEventArgs e) {
			if (sender is TextEdit textEdit) {
				if (textEdit.Name == nameof (DisplayName)) ((EventHistoryReportFilterViewModel)DataContext).ErrorEvent = textEdit;
			}
		}
	}
}
