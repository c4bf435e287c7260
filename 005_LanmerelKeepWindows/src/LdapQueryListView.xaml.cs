/*
 * Prints the LDAP query grid when a print message carries this panel's key, and stops listening to
 * the messenger after its view model closes. The view tracks its current view model through
 * DataContextChanged. That view model's IsClosed change triggers the unregistering, so the print
 * handler lives only as long as the panel.
 */
using DevExpress.Mvvm;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
	/// <summary>
	/// Interaction logic for LdapQueryListView.xaml
	/// </summary>
	public partial class LdapQueryListView : UserControl
	{
		private LdapQueryListViewModel LdapQueryListViewModel { get; set; }

		public LdapQueryListView()
		{
			InitializeComponent();

			// The print token keeps ordinary refresh messages out. Comparing ItemKey with the
			// panel key means only the targeted panel prints. The title's folder name comes from
			// the view model stored in OnDataContextChanged.
			Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
			{
				if (x.ItemKey == ((PanelViewModel)DataContext).Key)
				{
					GlobalContext.PrintTableView(
						(DevExpress.Xpf.Grid.TableView)LdapQueryList.View,
						$"{Lanmerel.Keep.Windows.Properties.Resources.LDAP_Query_List_Report} {Lanmerel.Keep.Windows.Properties.Resources._in} {LdapQueryListViewModel.Folder.CommonName}",
						false);
				}
			});

			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (LdapQueryListViewModel != null)
				LdapQueryListViewModel.PropertyChanged -= PropertyChanged;
			LdapQueryListViewModel = (LdapQueryListViewModel)DataContext;
			// The cast throws for a context of another type, and each context change moves the
			// subscription.
			if (LdapQueryListViewModel != null)
				LdapQueryListViewModel.PropertyChanged += PropertyChanged;
		}

		private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Acts only when IsClosed turns true. Unregister(this) removes all of this view's
			// messenger registrations at once.
			if (e.PropertyName == nameof(LdapQueryListViewModel.IsClosed) && LdapQueryListViewModel.IsClosed)
			{
				Messenger.Default.Unregister(this);
			}
		}
	}
}
