/*
 * Code-behind for the panels grid. It prints the grid when a print message carries its panel key,
 * and it unregisters from the messenger when its view model reports IsClosed. The
 * DataContextChanged handler moves the PropertyChanged subscription from the previous view model
 * to the new one.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for PanelsListView.xaml
    /// </summary>
    public partial class PanelsListView : UserControl
    {
        PanelsListViewModel PanelsListViewModel { get; set; }

        public PanelsListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == (DataContext as PanelViewModel).Key)
                    Windows.GlobalContext.PrintTableView((TableView)PanelsList.View, $"{Properties.Resources.Panels_List_Report} {Properties.Resources._in} {PanelsListViewModel.Folder.CommonName}");
            });
                        
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (PanelsListViewModel != null)
                PanelsListViewModel.PropertyChanged -= PropertyChanged;
            PanelsListViewModel = (PanelsListViewModel)DataContext;

            if (PanelsListViewModel != null)
                PanelsListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both conditions are needed: the property name alone would also fire when IsClosed
            // changes to false. Unregister(this) removes every message this view registered for.
            if (e.PropertyName == nameof(PanelsListViewModel.IsClosed) && PanelsListViewModel.IsClosed)
                Messenger.Default.Unregister(this);
        }
    }
}
