/*
 * Code-behind for the license agreement window; it only loads the XAML-defined content.
 */
namespace Lanmerel.Keep.Windows
{
    public partial class LicenseAgreementView
    {
        public LicenseAgreementView()
        {
            InitializeComponent();
        }
    }
}
