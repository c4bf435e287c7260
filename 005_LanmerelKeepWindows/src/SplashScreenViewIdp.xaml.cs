using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
	/// <summary>
	/// Interaction logic for SplashScreenViewIdp.xaml
	/// </summary>
	public partial class SplashScreenViewIdp : UserControl
	{
		/// <summary>
		/// Like the standard splash, but with no image or footer, only the info text and the
		/// progress bar.
		/// </summary>
		public SplashScreenViewIdp()
		{
			this.InitializeComponent();
		}
	}
}
