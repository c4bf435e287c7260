/*
 * Code-behind for a gateway grid that prints itself on request and follows its view model's
 * lifetime. The constructor subscribes to print messages, and a DataContext hook tracks the
 * current GatewaysListViewModel. When that model closes, the messenger subscription is dropped.
 * The DataContext must be both a PanelViewModel and a GatewaysListViewModel, since each cast
 * assumes it.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public partial class GatewaysListView : UserControl
    {
        GatewaysListViewModel GatewaysListViewModel { get; set; }

        public GatewaysListView()
        {
            InitializeComponent();

            // Print requests carry a panel key, so only the view whose panel matches prints. The
            // report title joins two resource strings and the folder's common name.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
                {
                    GlobalContext.PrintTableView((TableView)GatewaysList.View, Properties.Resources.Bosch_Services_List_Report + " " + Properties.Resources._in + " " + GatewaysListViewModel.Folder.CommonName);
                }
            });

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.GatewaysListViewModel != null)
                this.GatewaysListViewModel.PropertyChanged -= PropertyChanged;
            this.GatewaysListViewModel = (GatewaysListViewModel)this.DataContext;

            // The handler moves from the old view model to the new one.
            if (this.GatewaysListViewModel != null)
                this.GatewaysListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GatewaysListViewModel.IsClosed))
                if (this.GatewaysListViewModel.IsClosed)
                    Messenger.Default.Unregister(this);
        }
    }
}
