/*
 * Prints the scheduled reports grid when a RefreshRequired message sent with the Print token names
 * this panel's key. It also follows the view model bound as DataContext, so it can unregister from
 * the messenger once that view model reports IsClosed.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System;
using System.Windows.Controls;



namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ScheduledReportsListView.xaml
    /// </summary>
    public partial class ScheduledReportsListView : UserControl
    {
        ScheduledReportListViewModel ScheduledReportListViewModel { get; set; }

        public ScheduledReportsListView()
        {
            InitializeComponent();
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                // Print requests carry the key of the target panel, so only the view whose
                // DataContext has that key prints. The title joins the report name with the
                // folder's CommonName.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView(ScheduledReportList.View as TableView, Properties.Resources.Scheduled_Reports_List_Report + " " + Properties.Resources._in + " " + ScheduledReportListViewModel.Folder.CommonName);
                }
            });
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old view model to the new one, so a view
        /// model that has been replaced no longer affects this view.
        /// </summary>
        void OnDataContextChanged(Object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (ScheduledReportListViewModel != null)
                ScheduledReportListViewModel.PropertyChanged -= PropertyChanged;
            ScheduledReportListViewModel = (ScheduledReportListViewModel)DataContext;
            if (ScheduledReportListViewModel != null)
                ScheduledReportListViewModel.PropertyChanged += PropertyChanged;
        }

        void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ScheduledReportListViewModel.IsClosed) && ScheduledReportListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
