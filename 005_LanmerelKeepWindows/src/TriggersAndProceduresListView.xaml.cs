/*
 * Code-behind for the triggers-and-procedures grid. It listens for print requests under
 * Tokens.Print and sends the grid to GlobalContext.PrintTableView with a report title naming the
 * folder, but only when the request's ItemKey equals this panel's key. It keeps a typed reference
 * to the current DataContext and watches it for IsClosed. When that turns true, all messenger
 * registrations of the view are removed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for TriggersAndProceduresListView.xaml
    /// </summary>
    public partial class TriggersAndProceduresListView : UserControl
    {
        private TriggersAndProceduresListViewModel TriggersAndProceduresListViewModel { get; set; }

        public TriggersAndProceduresListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) => {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    // The title reads the folder from the typed reference, which
                    // OnDataContextChanged must already have set.
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)TriggersAndProceduresList.View, Properties.Resources.Triggers_and_Procedures_List_Report + " " + Properties.Resources._in + " " + TriggersAndProceduresListViewModel.Folder.CommonName);
                }
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (TriggersAndProceduresListViewModel != null)
                TriggersAndProceduresListViewModel.PropertyChanged -= PropertyChanged;
            TriggersAndProceduresListViewModel = (TriggersAndProceduresListViewModel)DataContext;
            if (TriggersAndProceduresListViewModel != null)
                TriggersAndProceduresListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TriggersAndProceduresListViewModel.IsClosed))
            {
                // Only a change to true unregisters; reopening does not register again.
                if (TriggersAndProceduresListViewModel.IsClosed)
                {
                    Messenger.Default.Unregister(this);
                }
            }
        }

    }
}
