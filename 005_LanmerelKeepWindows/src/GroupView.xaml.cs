namespace Lanmerel.Keep.Windows
{
	using DevExpress.Xpf.Editors;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Interaction logic for GroupView.xaml
	/// </summary>
	public partial class GroupView : UserControl
	{
		public GroupView()
		{
			InitializeComponent();

			Loaded += async (object sender, RoutedEventArgs e) =>
			{
				// Loading and unloading are passed to the panel model, so the DataContext must be
				// a PanelViewModel.
				await ((PanelViewModel)DataContext).Loaded();
			};

			Unloaded += (object sender, RoutedEventArgs e) =>
			{
				((PanelViewModel)DataContext).Unloaded();
			};
		}

		// This stops the enabling of all checkboxes for a group when the user in editing the process timezone grid. Using snippets from https://www.devexpress.com/support/examples/E4355
		void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Space typed into the text box is swallowed so it cannot toggle checkboxes in the
			// grid.
			if (e.Key == Key.Space && e.OriginalSource is TextBox)
			{
				e.Handled = true;
				object value = ((ComboBoxEdit)sender).EditValue;
				((ComboBoxEdit)sender).DoValidate();
				// When validation leaves the value unchanged, it is reset to null and back so the
				// binding still sees a change and commits it.
				if (((ComboBoxEdit)sender).EditValue == value)
				{
					((ComboBoxEdit)sender).EditValue = null;
					((ComboBoxEdit)sender).EditValue = value;
				}
			}
		}
	}
}
