/*
 * Report dialog code-behind: once the window has loaded, it awaits the view model's Loaded step,
 * and a double-click on an in-place grid cell editor closes the window.
 */
using System.Windows;
using System.Windows.Input;

using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace Lanmerel.Keep.Windows
{
    public partial class AddReportView : DialogWindow
    {
        public AddReportView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must be an AddReportViewModel by now, or the cast throws.
        /// </summary>
        private async void AddReportLoaded(object sender, RoutedEventArgs e)
        {
            await ((AddReportViewModel)DataContext).Loaded();
        }

        private void GenerateReports_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks that land anywhere else in the grid leave the dialog open.
            if (e.OriginalSource is InplaceBaseEdit || e.OriginalSource is LightweightCellEditor)
            {
                Close();
            }
        }
    }
}
