/*
 * Code-behind for the badge types list: it prints the grid when a print request names this panel,
 * and it tracks its view model so it stops listening once that model reports it is closed. The
 * print handler is registered in the constructor, while the link to the view model is remade on
 * each DataContext change.
 */
using DevExpress.Mvvm;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class BadgeTypesListView : UserControl
    {
        private BadgeTypesListViewModel BadgeTypesListViewModel { get; set; }

        public BadgeTypesListView()
        {
            InitializeComponent();

            // Print requests arrive as RefreshRequired on the Print token. ItemKey picks which
            // open panel prints, and the report title ends with the folder's CommonName.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintTableView(BadgeTypesList.View, Properties.Resources.Badge_Types_List_Report + " " + Properties.Resources._in + " " + BadgeTypesListViewModel.Folder.CommonName);
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The view detaches from the previous model first, so a replaced DataContext no longer
            // drives this view.
            if (BadgeTypesListViewModel != null)
                BadgeTypesListViewModel.PropertyChanged -= PropertyChanged;
            BadgeTypesListViewModel = (BadgeTypesListViewModel)DataContext;
            if (BadgeTypesListViewModel != null)
                BadgeTypesListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BadgeTypesListViewModel.IsClosed) && BadgeTypesListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
