/*
 * Warns that a result set is too large, shows the count between two resource strings, and records
 * the user's choice as an integer. Cancel stores 0 and Export stores 2, and each one closes the
 * modal window so ShowDialog returns.
 */
using DevExpress.Mvvm.POCO;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


namespace Lanmerel.Keep.Windows
{
    public class ExportReportViewModel : PanelViewModel
    {

        private ExportReportView ExportReportView { get; set; }

        /// <summary>
        /// Designer properties.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Stays 0, the same value Cancel sets, if the window is closed without either command.
        /// </summary>
        public int ButtonResult { get; set; }

        public static ExportReportViewModel ShowDialog(int totalResults)
        {
            var vm = ViewModelSource.Create(() => new ExportReportViewModel());
            // For a count of 1500 the message reads: the first resource text, a space, 1500, a
            // space, then the second resource text.
            vm.Message = string.Format("{0} {1} {2}", Properties.Resources.instance_to_large, totalResults, Properties.Resources.report_to_large_message_2);

            vm.ExportReportView = new ExportReportView { Owner = (Window)GlobalContext.MainView, DataContext = vm };
            vm.ExportReportView.ShowDialog();

            return vm;
        }

        protected async override Task Initialize()
        {
            await Task.CompletedTask;
        }

        public void Cancel()
        {
            // Cancel
            ButtonResult = 0;
            ExportReportView.Close();
        }

        public void Export()
        {
            // Export
            ButtonResult = 2;
            ExportReportView.Close();
        }
    }
}
