/*
 * Shows a modal confirmation window with a message and records the chosen button in Result.
 * ShowDialog blocks until Ok or Cancel sets Result and closes the view, so callers read Result and
 * DontShow from the returned view model.
 */
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows
{
    public class ConfirmCloseViewModel : ViewModelBase
    {
        private ConfirmCloseView ConfirmCloseView { get; set; }

        public string Message { get; set; }

        public bool DontShow { get; set; }

        public MessageBoxResult Result { get; set; }

        public static ConfirmCloseViewModel ShowDialog(string message)
        {
            var viewModel = ViewModelSource.Create(() => new ConfirmCloseViewModel());
            viewModel.Message = message;

            viewModel.ConfirmCloseView = new ConfirmCloseView
            {
                Owner = GlobalContext.MainView,
                DataContext = viewModel,
            };

            // Closing the window any other way leaves Result at its default,
            // MessageBoxResult.None.
            viewModel.ConfirmCloseView.ShowDialog();
            return viewModel;
        }

        public void Ok()
        {
            Result = MessageBoxResult.OK;
            ConfirmCloseView.Close();
        }

        public void Cancel()
        {
            Result = MessageBoxResult.Cancel;
            ConfirmCloseView.Close();
        }
    }
}
