using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SplashScreenView.xaml
    /// </summary>
    public partial class SplashScreenView: UserControl
	{
		/// <summary>
		/// Shows static startup content with an indeterminate progress bar.
		/// </summary>
		public SplashScreenView()
		{
			this.InitializeComponent();
		}
	}
}
