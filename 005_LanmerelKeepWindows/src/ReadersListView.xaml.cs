/*
 * Code-behind for the readers grid. Print requests sent with the print token are acted on only
 * when their item key equals this panel's key. The grid is then printed under a "readers in
 * folder" title. The view re-subscribes to each new DataContext. Once the readers view model's
 * IsClosed becomes true, the view unregisters from the messenger.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.Windows.Properties;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class ReadersListView : UserControl
    {
        ReadersListViewModel ReadersListViewModel { get; set; }

        public ReadersListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // Every open reader view receives the print message; the key match makes sure only
                // the requesting panel prints.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintTableView(ReadersList.View, Properties.Resources.Readers_List_Report + " " + Properties.Resources._in + " " + ReadersListViewModel.Folder.CommonName);
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (ReadersListViewModel != null)
                ReadersListViewModel.PropertyChanged -= PropertyChanged;
            ReadersListViewModel = (ReadersListViewModel)DataContext;

            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (ReadersListViewModel != null)
                ReadersListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Unregistering here also removes the print handler, so nothing stays registered after
            // the panel closes.
            if (e.PropertyName == nameof(ReadersListViewModel.IsClosed) && ReadersListViewModel.IsClosed)
                Messenger.Default.Unregister(this);
        }
    }
}
