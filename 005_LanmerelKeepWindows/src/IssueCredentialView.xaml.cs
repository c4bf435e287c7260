/*
 * Declares the issue-credential window as a DialogWindow; its constructor loads the XAML content.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public partial class IssueCredentialView : DialogWindow
	{
		#region Components
		#endregion
		public IssueCredentialView()
		{
			InitializeComponent();
		}
	}
}
