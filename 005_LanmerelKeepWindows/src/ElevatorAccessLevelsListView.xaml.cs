/*
 * Code-behind for the elevator access levels grid: it prints the grid when a Print message carries
 * this panel's key, follows whichever view model is its DataContext, and drops its messenger
 * registrations once that view model reports that it is closed.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ElevatorAccessLevelsListView.xaml
    /// </summary>
    public partial class ElevatorAccessLevelsListView : UserControl
    {
        /// <summary>
        /// The DataContext cast to the list view model; the print title and the IsClosed check both
        /// read it, so it must be set by DataContextChanged first.
        /// </summary>
        ElevatorAccessLevelsListViewModel ElevatorAccessLevelsListViewModel
        {
            get; set;
        }

        public ElevatorAccessLevelsListView()
        {
            InitializeComponent();
            //Enables printing 
            Messenger.Default.Register(this, Tokens.Print, (RefreshRequired x) =>
            {
                // Every open view registers for the same Print token, so only the panel whose key
                // matches the message prints.
                if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
                {
                    // The title is the report name, the word for "in", then the folder's
                    // CommonName, separated by spaces.
                    GlobalContext.PrintTableView(ElevatorAccessLevelsList.View as DevExpress.Xpf.Grid.TableView, Properties.Resources.Elevator_Access_Levels_List_Report
                        + " " + Properties.Resources._in + " "
                            + ElevatorAccessLevelsListViewModel.Folder.CommonName
                        , false);
                }
            });

            this.DataContextChanged += ElevatorAccessLevelsListView_DataContextChanged;
        }

        private void ElevatorAccessLevelsListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing first keeps an earlier view model from closing this view.
            if (ElevatorAccessLevelsListViewModel != null)
                ElevatorAccessLevelsListViewModel.PropertyChanged -= PropertyChanged;
            ElevatorAccessLevelsListViewModel = (ElevatorAccessLevelsListViewModel)this.DataContext;
            // The handler moves from the previous view model, if any, to the new one.
            if (ElevatorAccessLevelsListViewModel != null)
                ElevatorAccessLevelsListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to IsClosed that leaves it true unregisters; other property changes
            // are ignored.
            if ((e.PropertyName == "IsClosed") && ElevatorAccessLevelsListViewModel.IsClosed)
            {
                // Removes every registration of this view, including Print, so a closed panel no
                // longer prints.
                Messenger.Default.Unregister(this);
            }
        }
    }
}
