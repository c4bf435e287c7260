using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
	/// <summary>
	/// Interaction logic for ActiveCardsLastUsedReportFilterView.xaml
	/// </summary>
	public partial class ActiveCardsLastUsedReportFilterView : UserControl
	{
		public ActiveCardsLastUsedReportFilterView()
		{
			InitializeComponent();

			Loaded += async (s, e) => await ((PanelViewModel)DataContext).Loaded();
			Unloaded += (s, e) => ((PanelViewModel)DataContext).Unloaded();
		}

		private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
		{
			await (DataContext as ActiveCardsLastUsedReportFilterViewModel).Loaded();
		}

		private void OnEditorActivated(object sender, RoutedEventArgs e)
		{
			var editor = sender as TextEdit;
			if (editor?.Name == "DisplayName")
			{
				(DataContext as ActiveCardsLastUsedReportFilterViewModel).ErrorEvent = editor;
			}
		}
	}
}
