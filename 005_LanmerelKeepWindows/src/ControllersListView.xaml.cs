/*
 * Code-behind for the controller grid: it prints the grid when a print request names its panel. It
 * stops listening for messages once its view model reports it is closed. The view model is taken
 * from each DataContext change, and the PropertyChanged subscription moves from the old one to the
 * new one.
 */
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Mvvm;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class ControllersListView : UserControl
    {
        private ControllersListViewModel ControllersListViewModel { get; set; }

        public ControllersListView()
        {
            InitializeComponent();

            // The Print token limits this handler to print requests, and the ItemKey check limits
            // it further to the panel this view belongs to.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key) GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)ControllersList.View, Properties.Resources.Controllers_List_Report + " " + Properties.Resources._in + " " + ControllersListViewModel.Folder.CommonName);
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the previous view model keeps its later IsClosed change from
            // unregistering this view while a new view model is in use.
            if (ControllersListViewModel != null)
                ControllersListViewModel.PropertyChanged -= PropertyChanged;
            // A null DataContext gives null; a DataContext of another type makes this cast throw.
            ControllersListViewModel = (ControllersListViewModel)DataContext;
            if (ControllersListViewModel != null)
                ControllersListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ControllersListViewModel.IsClosed))
            {
                if (ControllersListViewModel.IsClosed)
                {
                    // Unregister removes every registration of this view, including the print
                    // handler.
                    Messenger.Default.Unregister(this);
                }
            }
        }
    }
}
