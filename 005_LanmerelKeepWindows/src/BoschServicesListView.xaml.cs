/*
 * Code-behind for the services list: it prints its grid when a Print-token request carries this
 * panel's key, and it drops its messenger registrations once the bound view model sets IsClosed.
 */
using System.Windows.Controls;
using System.Windows;
using DevExpress.Mvvm;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public partial class BoschServicesListView : UserControl
    {
        private BoschServicesListViewModel BoschServicesListViewModel { get; set; }

        public BoschServicesListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // The title is built from resource strings plus the folder's CommonName, which is
                // read from the model at print time.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintTableView(BoschServicesList.View,
                        Properties.Resources.Bosch_Services_List_Report + " " + Properties.Resources._in + " " + BoschServicesListViewModel.Folder.CommonName);
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (BoschServicesListViewModel != null)
                BoschServicesListViewModel.PropertyChanged -= PropertyChanged;
            // A DataContext of any other non-null type throws on this cast, while null simply
            // leaves the view with no model.
            BoschServicesListViewModel = (BoschServicesListViewModel)DataContext;
            if (BoschServicesListViewModel != null)
                BoschServicesListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the current model reaches this handler, since the old one was detached on each
            // DataContext change.
            if (e.PropertyName == nameof(BoschServicesListViewModel.IsClosed) && BoschServicesListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
