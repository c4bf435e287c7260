/*
 * Hosts the floorplan grid and prints it when a print message carries the same key as the panel
 * bound to DataContext, with the report titled by the folder's common name. It follows DataContext
 * changes, moving its PropertyChanged handler from the old view model to the new one. Once the
 * view model reports IsClosed, it removes every messenger registration of this view.
 */
namespace Lanmerel.Keep.Windows
{
	using System.ComponentModel;
	using System.Windows.Controls;
	using DevExpress.Mvvm;
	using DevExpress.Xpf.Core;
	using DevExpress.Xpf.Grid;
	using DevExpress.Xpf.Printing;
	using Keep.Windows.Properties;

	/// <summary>
	/// Interaction logic for EditFloorplansListView.xaml
	/// </summary>
	public partial class EditFloorplansListView : UserControl
	{
		private EditFloorplansListViewModel EditFloorplansListViewModel { get; set; }

		public EditFloorplansListView()
		{
			InitializeComponent();
			Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
			{
				if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
				{
					GlobalContext.PrintTableView((TableView)this.EditFloorplansList.View, $"{Properties.Resources.Edit_Floorplans_List_Report} {Properties.Resources._in} {this.EditFloorplansListViewModel.Folder.CommonName}");
				}
			});
			this.DataContextChanged += this.OnDataContextChanged;
		}
		
		private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Detaching first means a replaced view model no longer calls back into this view, and
			// setting the same model again does not subscribe it twice.
			if (this.EditFloorplansListViewModel != null)
				this.EditFloorplansListViewModel.PropertyChanged -= this.PropertyChanged;
			this.EditFloorplansListViewModel = (EditFloorplansListViewModel)this.DataContext;
			if (this.EditFloorplansListViewModel != null)
				this.EditFloorplansListViewModel.PropertyChanged += this.PropertyChanged;
		}

		private void PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(EditFloorplansListViewModel.IsClosed) && this.EditFloorplansListViewModel.IsClosed)
			{
				Messenger.Default.Unregister(this);
			}
		}
	}
}
