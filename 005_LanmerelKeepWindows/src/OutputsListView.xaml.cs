/*
 * Code-behind for the outputs grid. It answers print requests for its own panel and releases its
 * messenger registration once the bound view model closes. The view model reference is refreshed
 * on each DataContext change, and both the print title and the close check read it.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for OutputsListView.xaml
    /// </summary>
    public partial class OutputsListView : UserControl
    {
        OutputsListViewModel OutputsListViewModel { get; set; }

        public OutputsListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // The keys match only for this view's panel, and the printed title is the report
                // name, a separator resource and the folder's common name.
                if (x.ItemKey == (DataContext as PanelViewModel).Key)
                    Windows.GlobalContext.PrintTableView((TableView)OutputsList.View, $"{Properties.Resources.Outputs_List_Report} {Properties.Resources._in} {OutputsListViewModel.Folder.CommonName}");
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (OutputsListViewModel != null)
                OutputsListViewModel.PropertyChanged -= PropertyChanged;
            // The explicit cast means DataContext must be an OutputsListViewModel or null,
            // otherwise this throws.
            OutputsListViewModel = (OutputsListViewModel)DataContext;

            if (OutputsListViewModel != null)
                OutputsListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OutputsListViewModel.IsClosed) && OutputsListViewModel.IsClosed)
                Messenger.Default.Unregister(this);
        }
    }
}
