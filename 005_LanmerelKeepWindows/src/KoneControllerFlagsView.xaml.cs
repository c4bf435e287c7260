/*
 * Code-behind for a DialogWindow whose constructor does nothing beyond loading its XAML markup.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class KoneControllerFlagsView :  DialogWindow
	{
		public KoneControllerFlagsView()
		{
			InitializeComponent();
		}
	}
}
