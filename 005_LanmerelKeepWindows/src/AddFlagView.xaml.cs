/*
 * Code-behind for a DialogWindow whose constructor only loads its paired XAML markup.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public partial class AddFlagView : DialogWindow
	{
		public AddFlagView()
		{
			InitializeComponent();
		}
	}
}
