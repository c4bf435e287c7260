/*
 * Code-behind for the schedules grid. A Print-token RefreshRequired message whose ItemKey equals
 * the bound panel's key prints the grid with a folder-specific title. Messenger registrations are
 * dropped once the current view model's IsClosed turns true.
 */
using System;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SchedulesListView.xaml
    /// </summary>
    public partial class SchedulesListView : UserControl
    {
        SchedulesListViewModel SchedulesListViewModel { get; set; }

        public SchedulesListView()
        {
            InitializeComponent();
            // The cast assumes DataContext is a PanelViewModel, and the key match ensures that
            // only the requested panel prints.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView(SchedulesList.View as TableView, Properties.Resources.Schedules_List_Report + " " + Properties.Resources._in + " " + SchedulesListViewModel.Folder.CommonName);
                }
            });
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Keeps exactly one PropertyChanged subscription, on whichever view model is currently
        /// bound, and removes the one on the old view model first.
        /// </summary>
        void OnDataContextChanged(Object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (SchedulesListViewModel != null)
                SchedulesListViewModel.PropertyChanged -= PropertyChanged;
            SchedulesListViewModel = (SchedulesListViewModel)DataContext;
            if (SchedulesListViewModel != null)
                SchedulesListViewModel.PropertyChanged += PropertyChanged;
        }

        void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SchedulesListViewModel.IsClosed) && SchedulesListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
