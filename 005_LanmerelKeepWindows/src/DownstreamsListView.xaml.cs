/*
 * Hosts the downstream grid and prints it on request. A print message whose item key equals the
 * panel's key sends the grid's table view to GlobalContext.PrintTableView, with a title naming the
 * folder. The view follows its view model through DataContext changes and drops all its messenger
 * registrations once that model reports IsClosed.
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
	/// Interaction logic for DownstreamsListView.xaml
	/// </summary>
	public partial class DownstreamsListView : UserControl
	{
		private DownstreamsListViewModel DownstreamsListViewModel { get; set; }

		public DownstreamsListView()
		{
			InitializeComponent();
			Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
			{
				// DataContext must be a PanelViewModel here and also a DownstreamsListViewModel
				// for the cast in OnDataContextChanged, or these casts throw.
				if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
				{
					GlobalContext.PrintTableView((TableView)this.DownstreamsList.View, $"{Properties.Resources.Downstreams_List_Report} {Properties.Resources._in} {this.DownstreamsListViewModel.Folder.CommonName}");
				}
			});

			this.DataContextChanged += this.OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (this.DownstreamsListViewModel != null)
				this.DownstreamsListViewModel.PropertyChanged -= this.PropertyChanged;
			this.DownstreamsListViewModel = (DownstreamsListViewModel)this.DataContext;
			if (this.DownstreamsListViewModel != null)
				this.DownstreamsListViewModel.PropertyChanged += this.PropertyChanged;
		}

		private void PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(DownstreamsListViewModel.IsClosed) && this.DownstreamsListViewModel.IsClosed)
			{
				Messenger.Default.Unregister(this);
			}

		}
	}
}
