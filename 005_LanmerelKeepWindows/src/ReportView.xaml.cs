/*
 * Code-behind for a report grid that rebuilds its columns from the view model and prints the grid
 * when asked. Whenever the DataContext changes, it moves its ReportColumnChanged subscription to
 * the new ReportViewModel, so column rebuilds always follow the current model. Registration for
 * print messages is made in the constructor and again on each Loaded, and it is removed on
 * Unloaded. The view therefore reacts to printing only while it is shown. The DataContext is cast
 * both to PanelViewModel and to ReportViewModel, so it must work as both.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanmerel.Keep.Windows
{
    public partial class ReportView : UserControl
    {
        private ReportViewModel ReportViewModel { get; set; }

        public ReportView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            RegisterMessages();

            // Registration is repeated on each Loaded because LocalUnloaded removes it, so a view
            // that is unloaded and then loaded again still receives print messages. After that,
            // the panel's own Loaded is awaited.
            Loaded += async (sender, e) => { RegisterMessages(); await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += (sender, e) => LocalUnloaded();
        }

        private void RegisterMessages()
        {
            // Unregistering first stops a repeated call from adding a second handler, so one print
            // message prints only once.
            Messenger.Default.Unregister(this);

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // Print messages on the Print token reach every registered report view, and only
                // the one whose ItemKey matches this panel's Key acts on it.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    string header = "";
                    if(ReportViewModel.ReportFilterViewModel != null)
                    {
                        // The header is the plain caption only when InAndOut is false and no
                        // TimeAdjustment filter exists. Otherwise the selected week is added in
                        // brackets. A null Filters list counts as having no TimeAdjustment filter.
                        if(ReportViewModel.ReportFilterViewModel.InAndOut == false && ReportViewModel.ReportFilterViewModel.Filters?.Any(y => y.Type.Equals("TimeAdjustment")) != true)
                        {
                            header = ReportViewModel.Caption;
                        }
                        else
                        {
                            header = $"{ReportViewModel.Caption} ({ReportViewModel.ReportFilterViewModel.SelectedWeek})";
                        }
                    }
                    else
                    {
                        header = ReportViewModel.Caption;
                    }

                    // Prints the grid's current table view under the chosen header.
                    GlobalContext.PrintTableView((TableView)GridControl.View, header, true);
                }
            });
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous model before switching, so an old model can no longer
            // rebuild this grid.
            if (ReportViewModel != null)
                ReportViewModel.ReportColumnChanged -= ReportColumnChanged;
            ReportViewModel = (ReportViewModel)DataContext;
            if (ReportViewModel != null)
                ReportViewModel.ReportColumnChanged += ReportColumnChanged;
        }

        private void ReportColumnChanged(object sender, EventArgs e)
        {
            // Columns are fully replaced on each change rather than merged with the existing ones.
            GridControl.Columns.Clear();

            // Entries without a Key are skipped, since the key serves as the binding path.
            foreach (var item in ReportViewModel.AssignedColumns.Where(x => x.Key != null))
            {
                // OccurredOn gets a date editor that displays the general date-time pattern. Clock
                // In and Clock Out columns, matched by their localized header text, are disabled,
                // cannot be edited and use the Fadded style.
                var c = new GridColumn
                {
                    Header = item.CommonName,
                    Binding = new Binding(item.Key) { Mode = BindingMode.TwoWay },
                    EditSettings = item.Key == "OccurredOn" ? new DateEditSettings { Mask = "G", MaskUseAsDisplayFormat = true } : (TextEditSettings)new TextEditSettings { VerticalContentAlignment = VerticalAlignment.Top },
                    IsEnabled = !item.CommonName.Equals(Properties.Resources.Clock_In) && !item.CommonName.Equals(Properties.Resources.Clock_Out),
                    AllowEditing = !item.CommonName.Equals(Properties.Resources.Clock_In) && !item.CommonName.Equals(Properties.Resources.Clock_Out) ? DevExpress.Utils.DefaultBoolean.Default : DevExpress.Utils.DefaultBoolean.False,
                    CellStyle = !item.CommonName.Equals(Properties.Resources.Clock_In) && !item.CommonName.Equals(Properties.Resources.Clock_Out) ? new DefaultStyle() : (Style)Resources["Fadded"]
                };
                // Boolean columns keep default sorting. All other columns sort by their displayed
                // text, and sorting is then turned on if it was still left at Default.
                c.SortMode = c.FieldType == typeof(Boolean) ? DevExpress.XtraGrid.ColumnSortMode.Default : DevExpress.XtraGrid.ColumnSortMode.DisplayText;
                
                if (c.SortMode == DevExpress.XtraGrid.ColumnSortMode.DisplayText && c.AllowSorting == DevExpress.Utils.DefaultBoolean.Default)
                    c.AllowSorting = DevExpress.Utils.DefaultBoolean.True;

                GridControl.Columns.Add(c);
            }
        }

        private void AllowSort(object sender, ColumnHeaderClickEventArgs e)
        {
            // Marking the header click as handled when DisableSort is set stops the grid from
            // sorting on it.
            if(ReportViewModel.DisableSort)
            {
                e.Handled = true;
            }
        }

        public virtual void LocalUnloaded()
        {
            ((PanelViewModel)DataContext).IsLoaded = false;
            // Stops print handling until the next Loaded registers it again.
            Messenger.Default.Unregister(this);
        }
    }
}
