/*
 * Modal dialog model: ShowDialog opens the window over the main window, binds itself as its data
 * context and blocks until it closes. The caller then reads Floors and ButtonResult.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public class AddFlagViewModel : ViewModelBase
    {
        public AddFlagView AddFlagView { get; set; }
        public string Floors { get; set; }
        /// <summary>
        /// Starts as Cancel, so any close other than Ok reads as cancelled.
        /// </summary>
        public DialogButtons ButtonResult { get; set; } = DialogButtons.Cancel;

        public static AddFlagViewModel ShowDialog()
        {
            AddFlagViewModel viewModel = ViewModelSource.Create(() => new AddFlagViewModel());
            viewModel.AddFlagView = new AddFlagView() { Owner = System.Windows.Application.Current.MainWindow };
            viewModel.AddFlagView.DataContext = viewModel;
            viewModel.AddFlagView.ShowDialog();
            return viewModel;
        }

        public void Ok()
        {
            ButtonResult = DialogButtons.Ok;
            AddFlagView.Close();
        }

        public void Cancel()
        {
            AddFlagView.Close();
        }
    }
}
