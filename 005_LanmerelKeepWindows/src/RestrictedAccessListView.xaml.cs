/*
 * Code-behind for a DevExpress grid that lists restricted visitors. It builds a table view in code
 * and swaps between that and the card view when the layout button is clicked. It opens the
 * selected person on double-click. It prints the grid when a print message arrives for its panel.
 * Whenever the DataContext changes it follows the new view model's PropertyChanged, and it
 * unregisters from the messenger once that model reports it is closed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for RestrictedAccessListView.xaml
    /// </summary>
    public partial class RestrictedAccessListView : UserControl
    {
        /// <summary>
        /// Holds the view model whose PropertyChanged handler is attached, so the handler can be
        /// removed from that same instance when the DataContext changes.
        /// </summary>
        private RestrictedAccessListViewModel RestrictedAccessListViewModel { get; set; }
        public TableView Table { get; set; }

        public RestrictedAccessListView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;

            // This table view is built in code rather than in markup, and ChangeLayout assigns it
            // to GridControl.View when the card layout is turned off.
            Table = new TableView
            {
                ShowColumnHeaders = true,
                AllowResizing = false,
                VerticalAlignment = VerticalAlignment.Stretch,
                ShowGroupPanel = false,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ShowSearchPanelMode = ShowSearchPanelMode.Never,
                AutoWidth = true,
            };
            Table.MouseDoubleClick += OnMouseDoubleClick;

            // Only Print-token messages whose ItemKey equals the Key of this control's DataContext
            // (read as a PanelViewModel) print anything. The report title ends with the name of
            // the layout currently showing, card or grid.
            Messenger.Default.Register<RefreshRequired>(
                this,
                Tokens.Print,
                x =>
                {
                    if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                        GlobalContext.PrintTableView(
                            GridControl.View,
                            Properties.Resources.Restricted_Visitor_Report + " (" + (GridControl.View is CardView ? Properties.Resources.Card_Layout : Properties.Resources.Grid_Layout) + ")");
                });
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (RestrictedAccessListViewModel != null)
                RestrictedAccessListViewModel.PropertyChanged -= PropertyChanged;
            RestrictedAccessListViewModel = (RestrictedAccessListViewModel)DataContext;
            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (RestrictedAccessListViewModel != null)
                RestrictedAccessListViewModel.PropertyChanged += PropertyChanged;
        }

        /// <summary>
        /// Once the view model reports IsClosed as true, every messenger registration made for this
        /// control is dropped, so a closed panel no longer answers print requests.
        /// </summary>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ListViewModel<RestrictedAccessListItemViewModel>.IsClosed)
                && RestrictedAccessListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens unless the selected row wraps a PersonInfo and the DataContext is
            // the restricted-access list view model.
            if (GridControl.SelectedItem is RestrictedAccessListItemViewModel item
                && item.Item is Lanmerel.Keep.WebApi.Model.PersonInfo person
                && DataContext is RestrictedAccessListViewModel vm)
            {
                vm.OpenVisitor(person);
            }
        }

        private void ChangeLayout(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var vm = (RestrictedAccessListViewModel)DataContext;
            // The view model flips IsCardView first, so the check below reads the new state.
            // Starting from true, it becomes false and the table view is shown.
            vm.ChangeLayout();
            GridControl.View = vm.IsCardView ? Card : (DataViewBase)Table;
        }
    }
}
