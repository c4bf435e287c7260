/*
 * Opens a modal export-or-print prompt with the caller's title and message and keeps the passed
 * grid on the view model. Export asks the user for a save path with csv as the default extension,
 * stores it in File and closes the prompt. File stays null when the save dialog is cancelled.
 * Errors go to GlobalContext.HandleException along with the class and method names.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using Microsoft.Win32;


using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows
{
    public class ExportOrPrintViewModel : ViewModel
    {

        private ExportOrPrintView ExportOrPrintView { get; set; }

        /// <summary>
        /// Designer properties.
        /// </summary>
        public virtual string Title { get; set; }
        public virtual string Message { get; set; }

        public GridControl GridControl { get; set; }
        public string File { get; set; }

        public PromptButtons ButtonResult { get; set; }

        public static ExportOrPrintViewModel ShowDialog(string title, string message, DevExpress.Xpf.Grid.GridControl grid)
        {
            var vm = ViewModelSource.Create(() => new ExportOrPrintViewModel());
            vm.Title = title;
            vm.Message = message;
            vm.GridControl = grid;

            vm.ExportOrPrintView = new ExportOrPrintView { Owner = (Window)GlobalContext.MainView, Title = title };
            vm.ExportOrPrintView.DataContext = vm;
            vm.ExportOrPrintView.ShowDialog();

            return vm;
        }

        public void Export()
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = "csv";
                // SaveFileDialog.ShowDialog returns a nullable bool, so comparing with true treats
                // both false and null as a cancel.
                if (saveFileDialog.ShowDialog() == true)
                {

                    this.File = saveFileDialog.FileName;
                }

                // The prompt closes whether or not a path was picked.
                this.ExportOrPrintView.Close();
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, typeof(ExportOrPrintViewModel).Name, nameof(Export));
            }
        }
    }
}
