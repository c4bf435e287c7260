/*
 * Hosts the area occupants grid: it prints the grid when a RefreshRequired message under the print
 * token carries the bound panel's key, follows its view model across DataContext changes, and
 * drops all messenger subscriptions when that view model reports IsClosed. It also pushes
 * update-frequency edits into the view model's error flag and countdown. When a spin editor's text
 * box is double-clicked, it selects all of the editor's text.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AreaOccupantsListView.xaml
    /// </summary>
    public partial class AreaOccupantsListView : UserControl
    {
        private AreaOccupantsListViewModel AreaOccupantsListViewModel { get; set; }

        public AreaOccupantsListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    // The report title names the area held in AreaInfo; in a multi-area view that
                    // is still the single area passed to Create.
                    GlobalContext.PrintTableView(
                        (TableView)AreaList.View, Properties.Resources.Area_Occupants_List_Report + " "
                        + Properties.Resources._in + " " + AreaOccupantsListViewModel.AreaInfo.CommonName, false);
                }
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AreaOccupantsListViewModel != null)
                AreaOccupantsListViewModel.PropertyChanged -= PropertyChanged;
            AreaOccupantsListViewModel = (AreaOccupantsListViewModel)DataContext;
            if (AreaOccupantsListViewModel != null)
                AreaOccupantsListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AreaOccupantsListViewModel.IsClosed) && AreaOccupantsListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }

        /// <summary>
        /// Edits made before the view model is initialized are ignored. A value below 5 sets Error,
        /// so 3 gives true and 7 gives false, and Countdown restarts from the new value either way.
        /// </summary>
        private void OnUpdateFrequencyChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (sender is SpinEdit spinEdit)
            {
                if (AreaOccupantsListViewModel?.IsInitialized == true)
                {
                    ((AreaOccupantsListViewModel)DataContext).Error = (int)spinEdit.EditValue < 5;
                    ((AreaOccupantsListViewModel)DataContext).Countdown = (int)spinEdit.EditValue;
                }
            }
        }

        private void SpinEdit_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is SpinEdit spinEdit)
            {
                // Only double-clicks landing inside the editor's text box count; selecting is
                // queued on the dispatcher so it runs after the current mouse event has been
                // processed.
                if (LayoutTreeHelper.GetVisualParents((DependencyObject)e.OriginalSource, spinEdit).Any(x => x is System.Windows.Controls.TextBox))
                {
                    Dispatcher.BeginInvoke((Action)spinEdit.SelectAll);
                }
            }
        }
    }
}
