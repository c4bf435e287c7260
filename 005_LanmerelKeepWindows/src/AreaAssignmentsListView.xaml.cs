/*
 * Displays the area assignment grid and prints it on request: the constructor listens for
 * RefreshRequired messages sent under the print token and prints the grid's table view when the
 * message's item key matches the bound panel's key. The report title names the folder's common
 * name. The view follows its view model through DataContext changes and drops every messenger
 * subscription once that view model reports IsClosed.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AreaAssignmentsListView.xaml
    /// </summary>
    public partial class AreaAssignmentsListView : UserControl
    {
        private AreaAssignmentsListViewModel AreaAssignmentsListViewModel { get; set; }

        public AreaAssignmentsListView()
        {
            InitializeComponent();

            // Print requests reuse the RefreshRequired message type under a separate token, so
            // only messages sent with Tokens.Print reach this handler.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView(
                        (TableView)AreaAssignmentsList.View, Properties.Resources.Area_Assignments_List_Report + " "
                        + Properties.Resources._in + " " + AreaAssignmentsListViewModel.Folder.CommonName, false);
                }
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the previous view model first keeps a replaced one from still driving
            // this view.
            if (AreaAssignmentsListViewModel != null)
                AreaAssignmentsListViewModel.PropertyChanged -= PropertyChanged;
            AreaAssignmentsListViewModel = (AreaAssignmentsListViewModel)DataContext;
            if (AreaAssignmentsListViewModel != null)
                AreaAssignmentsListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AreaAssignmentsListViewModel.IsClosed) && AreaAssignmentsListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
