using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Reads a card on a desktop reader that types what it reads ("hex;...;...;number") into the focused box.
    /// AcceptInput says whether the user kept what was read.
    /// </summary>
    public class ScanCardViewModel : ViewModel
    {
        private ScanCardView ScanCardView { get; set; }

        public virtual string Input { get; set; }

        public bool AcceptInput { get; set; }

        /// <summary>
        /// Shows the dialog modally and returns once it is closed.
        /// </summary>
        public static ScanCardViewModel ShowDialog()
        {
            var vm = ViewModelSource.Create(() => new ScanCardViewModel());
            vm.ScanCardView = new ScanCardView { Owner = GlobalContext.MainView, DataContext = vm };
            vm.ScanCardView.ShowDialog();
            return vm;
        }

        public void Ok()
        {
            AcceptInput = true;
            ScanCardView?.Close();
        }

        public void Cancel()
        {
            AcceptInput = false;
            ScanCardView?.Close();
        }
    }
}
