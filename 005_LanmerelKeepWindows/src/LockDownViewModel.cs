/*
 * Opens the lock-down window non-modally and returns its view model at once. Initialize does no
 * work. OnlineMode closes the window, but the close still passes through the view's confirmation
 * prompt.
 */
using DevExpress.Mvvm.POCO;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class LockDownViewModel : PanelViewModel
    {
        public LockDownView LockDownView { get;  set; }

        public static LockDownViewModel ShowDialog()
        {
            LockDownViewModel viewModel = ViewModelSource.Create<LockDownViewModel>();

            viewModel.LockDownView = new LockDownView { Owner = GlobalContext.MainView };
            viewModel.LockDownView.DataContext = viewModel;
            viewModel.LockDownView.Show();
            return viewModel;
        }

        protected override Task Initialize()
        {
             return Task.CompletedTask;
        }
        public void OnlineMode()
        {
            this.LockDownView.Close();
        }
    }
}
