/*
 * Shows the license agreement modally and reports whether the user accepted it. ShowDialog blocks
 * until the window closes, so IsAccepted is final when the view model is returned. Only Ok sets it
 * to true, and any other way of closing leaves it false.
 */
using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows
{
    public class LicenseAgreementViewModel : ViewModel
    {
        private LicenseAgreementView LicenseAgreementView { get; set; }
        public bool IsAccepted { get; set; }

        public static LicenseAgreementViewModel ShowDialog()
        {
          

            LicenseAgreementViewModel viewModel = ViewModelSource.Create<LicenseAgreementViewModel>();
            viewModel.LicenseAgreementView = new LicenseAgreementView { Owner = GlobalContext.MainView };
            viewModel.LicenseAgreementView.DataContext = viewModel;
            viewModel.LicenseAgreementView.ShowDialog();
            return viewModel;
        }

        public void Ok()
        {
            IsAccepted = true;
            LicenseAgreementView.Close();
        }

    }
}
