/*
 * Code-behind for the service-container grid. The constructor subscribes to print requests sent
 * under Tokens.Print and prints the grid when a request targets this panel. It then follows
 * whichever view model becomes the DataContext. Once that view model reports IsClosed as true,
 * every messenger registration held by this view is dropped, so a closed panel no longer answers
 * print requests.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ServiceContainersListView.xaml
    /// </summary>
    public partial class ServiceContainersListView : UserControl
    {
        private ServiceContainersListViewModel ServiceContainersListViewModel { get; set; }

        public ServiceContainersListView()
        {
            InitializeComponent();

            // Print requests are matched on ItemKey against the panel key. The DataContext must
            // cast to PanelViewModel here, or the cast throws.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) => {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)ServiceContainersList.View, Properties.Resources.Bosch_Services_List_Report + " " + Properties.Resources._in + " " + ServiceContainersListViewModel.Folder.CommonName);
                }
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the previous view model first, so its IsClosed change cannot unregister
            // a view that now shows another model.
            if (ServiceContainersListViewModel != null)
                ServiceContainersListViewModel.PropertyChanged -= PropertyChanged;
            ServiceContainersListViewModel = (ServiceContainersListViewModel)DataContext;
            if (ServiceContainersListViewModel != null)
                ServiceContainersListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ServiceContainersListViewModel.IsClosed))
            {
                if (ServiceContainersListViewModel.IsClosed)
                {
                    Messenger.Default.Unregister(this);
                }
            }
        }

    }
}
