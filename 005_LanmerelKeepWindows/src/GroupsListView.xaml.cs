/*
 * Prints the groups grid on request and drops its messenger registration once its view model
 * closes. The constructor subscribes to Print-token RefreshRequired messages, and each DataContext
 * change rewires a PropertyChanged handler that unregisters the view when IsClosed becomes true.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class GroupsListView
    {
        private GroupsListViewModel GroupsListViewModel { get; set; }

        public GroupsListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // Only the panel whose key matches the message's ItemKey prints. DataContext must
                // be a PanelViewModel here, or the cast throws.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView((TableView)GroupsList.View, "" + Properties.Resources.Groups_List_Report + " " + Properties.Resources._in + " " + GroupsListViewModel.Folder.CommonName, false);
                }
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (GroupsListViewModel != null)
                GroupsListViewModel.PropertyChanged -= PropertyChanged;
            GroupsListViewModel = (GroupsListViewModel)DataContext;
            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (GroupsListViewModel != null)
                GroupsListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Unregister removes every messenger registration of this view, so a closed view
            // ignores later print requests.
            if (e.PropertyName == nameof(GroupsListViewModel.IsClosed) && GroupsListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
