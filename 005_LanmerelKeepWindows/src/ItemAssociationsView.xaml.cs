/*
 * Dialog window code-behind whose only logic is the constructor loading its XAML layout.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
	public partial class ItemAssociationsView : DialogWindow
	{
		#region Components
		#endregion
		public ItemAssociationsView()
		{
			InitializeComponent();
		}
	}
}
