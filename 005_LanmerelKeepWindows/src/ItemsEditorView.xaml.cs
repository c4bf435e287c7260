
/*
 * Dialog window code-behind whose only work is the constructor loading its XAML layout.
 */
namespace Lanmerel.Keep.Windows
{
	public partial class ItemsEditorView : DialogWindow
	{
		#region Components
		#endregion
		public ItemsEditorView()
		{
			InitializeComponent();
		}
	}
}
