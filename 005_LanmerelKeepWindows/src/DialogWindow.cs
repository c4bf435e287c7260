/*
 * Base dialog window that re-activates its owner while it closes.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public class DialogWindow : DevExpress.Xpf.Core.DXDialogWindow
	{
		public DialogWindow()
		{
			Closing += (s, e) =>
			{
				Owner?.Activate();
			};
		}
	}
}
