/*
 * Code-behind for the servers grid. It prints the grid on a Print-token RefreshRequired message
 * whose ItemKey matches the bound panel. It drops its messenger registrations when the bound
 * ServersListViewModel closes, and it follows DataContext changes to know which view model to
 * watch.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System;
using System.Windows.Controls;



namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ServersListView.xaml
    /// </summary>
    public partial class ServersListView : UserControl
    {
        ServersListViewModel ServersListViewModel { get; set; }

        public ServersListView()
        {
            InitializeComponent();
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                // Only the panel whose key the message names prints, and the title is built from
                // the report name and the folder's CommonName.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView(ServersList.View as TableView, Properties.Resources.Servers_List_Report + " " + Properties.Resources._in + " " + ServersListViewModel.Folder.CommonName);
                }
            });
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Unhooks the old view model before hooking the new one, so a single close event governs
        /// unregistration.
        /// </summary>
        void OnDataContextChanged(Object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (ServersListViewModel != null)
                ServersListViewModel.PropertyChanged -= PropertyChanged;
            ServersListViewModel = (ServersListViewModel)DataContext;
            if (ServersListViewModel != null)
                ServersListViewModel.PropertyChanged += PropertyChanged;
        }

        void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ServersListViewModel.IsClosed) && ServersListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
