/*
 * Code-behind for the visits grid. It registers with the default messenger to print the grid when
 * a print request carries this panel's key, and removes that registration once its view model
 * reports IsClosed. It also reloads the list after a valid date change, opens the visit editor on
 * a double-click outside the Visitors column, and widens the grid search to visitor names.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for VisitsListView.xaml
    /// </summary>
    public partial class VisitsListView : UserControl
    {
        VisitsListViewModel VisitsListViewModel { get; set; }

        public VisitsListView()
        {
            InitializeComponent();

            // Messages with another key are ignored, so each open panel prints only its own list,
            // titled with its folder name.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print,
                    x =>
                    {
                        if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                        { 
                            GlobalContext.PrintTableView((TableView)VisitsList.View, $"{Properties.Resources.Visits_List_Report} {Properties.Resources._in} {VisitsListViewModel.Folder.CommonName}", false);
                        }
                    }
                 );

            DataContextChanged += OnDataContextChanged;
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model before attaching the new one keeps only one
            // handler subscribed; the cast throws if DataContext is another type.
            if (VisitsListViewModel != null)
                VisitsListViewModel.PropertyChanged -= PropertyChanged;
            VisitsListViewModel = (VisitsListViewModel)DataContext;
            if (VisitsListViewModel != null)
                VisitsListViewModel.PropertyChanged += PropertyChanged;
        }

        void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(VisitsListViewModel.IsClosed) && VisitsListViewModel.IsClosed)
            {
                // Removes all of this control's messenger registrations, including the print
                // handler.
                Messenger.Default.Unregister(this);
            }
        }

        private void DateEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Changes made while the control is not loaded, or that leave FromDate after ToDate,
            // trigger no reload.
            if (VisitsListViewModel.FromDate <= VisitsListViewModel.ToDate && IsLoaded)
            {
                VisitsListViewModel.OnDateChanged();
            }
        }

        private void VisitsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GridControl control = (GridControl)sender;
            // Double-clicks in the Visitors column are ignored; elsewhere the selected row, or
            // null if it is not a visit item, is passed to EditVisit.
            if (!(control).CurrentColumn.ActualColumnChooserHeaderCaption.Equals(Properties.Resources.Visitors))
            {
                ((VisitsListViewModel)DataContext).EditVisit((control)?.SelectedItem as VisitsListItemViewModel);
            }
        }

        private void CustomRowFilter(object sender, DevExpress.Xpf.Grid.RowFilterEventArgs e)
        {
            VisitsListItemViewModel row = ((GridControl)sender).GetRowByListIndex(e.ListSourceRowIndex) as VisitsListItemViewModel;
            // With no search text the grid's own filtering applies unchanged.
            if (String.IsNullOrEmpty(TableView.SearchString)) 
                { 
                    return;
                }
            
            // Rows where no visitor name contains the text, compared in upper case, keep the
            // grid's own result; a null row falls through and is shown.
            if (row != null && !row.Visitors.Any(x => x.CommonName.ToUpper().Contains(TableView.SearchString.ToUpper())))
            { return; }

            //show the row
            e.Visible = true;
            // Example: the search "ann" matches visitor "Joanna" because "JOANNA" contains "ANN",
            // so the row stays visible even if none of its columns match.
            e.Handled = true;

        }
    }
}
