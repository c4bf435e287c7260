/*
 * Code-behind for the holidays grid that prints the table when a print message targets this panel.
 * It tracks the current view model so it can stop listening once that model closes.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class HolidaysListView : UserControl
    {
        private HolidaysListViewModel HolidaysListViewModel { get; set; }

        public HolidaysListView()
        {
            InitializeComponent();

            // The handler casts DataContext to PanelViewModel and compares its Key with the
            // message's ItemKey, so only the panel that was targeted prints. The report title is
            // the report name, the localized "in", and the folder's CommonName, separated by
            // spaces.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView((TableView)HolidaysList.View,
                                                Properties.Resources.Holidays_List_Report + " " +
                                                Properties.Resources._in + " " + HolidaysListViewModel.Folder.CommonName, false);
                }
            });
            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (HolidaysListViewModel != null)
                HolidaysListViewModel.PropertyChanged -= PropertyChanged;
            HolidaysListViewModel = (HolidaysListViewModel)this.DataContext;
            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (HolidaysListViewModel != null)
                HolidaysListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to IsClosed matter here, and only a change to true causes any action.
            if (e.PropertyName == "IsClosed")
            {
                if (HolidaysListViewModel.IsClosed)
                {
                    // Removes every messenger registration held by this view, including the print
                    // handler, so a closed panel no longer reacts to print requests.
                    Messenger.Default.Unregister(this);
                }
            }
        }
    }
}
