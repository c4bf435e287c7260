using System;
using DevExpress.Xpf.Bars;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace Lanmerel.Keep.Windows
{
	public partial class CardholderAttendanceReportFilterView : System.Windows.Controls.UserControl
    {
		public CardholderAttendanceReportFilterView()
        {
            InitializeComponent();
            this.Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)this.DataContext).Loaded();
            };
            this.Unloaded += (sender, e) =>
            {
                ((PanelViewModel)this.DataContext).Unloaded();
            };
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
			await((CardholderAttendanceReportFilterViewModel)this.DataContext).Loaded();
        }
		
		private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
			var control = sender as DevExpress.Xpf.Editors.TextEdit;
            if (control != null && control.Name == nameof(DisplayName))
            {
                ((CardholderAttendanceReportFilterViewModel)this.DataContext).ErrorEvent = control;
            }
        }
    }
}
