/*
 * Dialog window for an email message template; it focuses the DisplayName field on creation.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public partial class EmailMessageTemplateDialogView : DialogWindow
	{
		public EmailMessageTemplateDialogView() : base()
		{
			InitializeComponent();
			DisplayName.Focus();
		}
	}
}
