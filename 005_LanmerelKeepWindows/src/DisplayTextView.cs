/*
 * Dialog window that focuses the DisplayName field on creation.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class DisplayTextView : DialogWindow
	{
		public DisplayTextView() : base()
		{
			InitializeComponent();
			DisplayName.Focus();
		}
	}
}
