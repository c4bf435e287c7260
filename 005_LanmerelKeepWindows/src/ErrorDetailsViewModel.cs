/*
 * Shows error text in a modal window and lets the user copy it. ShowDialog builds the POCO view
 * model and binds it to a new window owned by the main view. It returns only after that window
 * closes.
 */
using DevExpress.Mvvm.POCO;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public class ErrorDetailsViewModel : ViewModel
    {

        private ErrorDetails ErrorDetailsView { get; set; }

        /// <summary>
        /// Designer properties.
        /// </summary>
        public virtual string ErrorDetails { get; set; }

        public static ErrorDetailsViewModel ShowDialog(string errorDetails)
        {
            var vm = ViewModelSource.Create(() => new ErrorDetailsViewModel());

            vm.ErrorDetails = errorDetails;

            vm.ErrorDetailsView = new ErrorDetails
            {
                Owner = (Window)GlobalContext.MainView,
                Title = Properties.Resources.Stack_Trace
            };
            vm.ErrorDetailsView.DataContext = vm;
            vm.ErrorDetailsView.ShowDialog();

            return vm;
        }

        public void Copy()
        {
            // Copies the ErrorDetails text that ShowDialog set to the system clipboard.
            Clipboard.SetText(ErrorDetails);
        }
    }
}
