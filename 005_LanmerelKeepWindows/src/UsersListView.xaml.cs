/*
 * Code-behind for the users grid. It prints the grid in response to print requests under
 * Tokens.Print whose ItemKey matches the panel key, titling the report with the folder's common
 * name. The DataContext is cast to UsersListViewModel on every change, and the view drops all its
 * messenger registrations once that model reports IsClosed as true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for UsersListView.xaml
    /// </summary>
    public partial class UsersListView : UserControl
    {
        private UsersListViewModel UsersListViewModel { get; set; }
        public UsersListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) => {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)UsersList.View, Properties.Resources.Users_List_Report + " " + Properties.Resources._in+ " " + UsersListViewModel.Folder.CommonName);
                }
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhook the old model before taking the new one, so only the model now shown can
            // unregister this view.
            if (UsersListViewModel != null)
                UsersListViewModel.PropertyChanged -= PropertyChanged;
            UsersListViewModel = (UsersListViewModel)DataContext;
            if (UsersListViewModel != null)
                UsersListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(UsersListViewModel.IsClosed))
            {
                if (UsersListViewModel.IsClosed)
                {
                    Messenger.Default.Unregister(this);
                }
            }
        }
    }
}
