/*
 * Code-behind whose constructor only loads the view's markup-defined components.
 */
namespace Lanmerel.Keep.Windows
{
	public partial class VideoPlayerLoginView
	{
		public VideoPlayerLoginView()
		{
			InitializeComponent();
		}
	}
}
