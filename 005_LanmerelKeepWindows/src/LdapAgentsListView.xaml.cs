/*
 * Prints this view's grid when a print message names its panel, and drops all of its messenger
 * listening once its view model reports closed. The constructor registers for print messages.
 * OnDataContextChanged keeps the current view model and moves the PropertyChanged subscription to
 * it. That subscription is what eventually unregisters the view.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
	/// <summary>
	/// Interaction logic for LdapAgentsListView.xaml
	/// </summary>
	public partial class LdapAgentsListView : UserControl
	{
		private LdapAgentsListViewModel LdapAgentsListViewModel { get; set; }

		public LdapAgentsListView()
		{
			InitializeComponent();

			// Only messages sent with the print token reach this handler. The key check keeps
			// other open panels from printing this grid. The report title uses the folder of the
			// view model stored on the last context change.
			Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
			{
				if (x.ItemKey == ((PanelViewModel) DataContext).Key)
				{
					GlobalContext.PrintTableView(
						(DevExpress.Xpf.Grid.TableView) LdapAgentsList.View,
						$"{Lanmerel.Keep.Windows.Properties.Resources.LDAP_Agents_List_Report} {Lanmerel.Keep.Windows.Properties.Resources._in} {LdapAgentsListViewModel.Folder.CommonName}",
						false);
				}
			});

			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (LdapAgentsListViewModel != null)
				LdapAgentsListViewModel.PropertyChanged -= PropertyChanged;
			LdapAgentsListViewModel = (LdapAgentsListViewModel) DataContext;
			// The handler moves to each new data context, and a context that is not this view
			// model type throws here.
			if (LdapAgentsListViewModel != null)
				LdapAgentsListViewModel.PropertyChanged += PropertyChanged;
		}

		private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Unregister(this) removes every messenger registration this view holds, so a closed
			// panel stops answering print requests.
			if (e.PropertyName == nameof(LdapAgentsListViewModel.IsClosed) && LdapAgentsListViewModel.IsClosed)
			{
				Messenger.Default.Unregister(this);
			}
		}
	}
}
