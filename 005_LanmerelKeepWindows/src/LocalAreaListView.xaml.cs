/*
 * Code-behind for the local area grid. It prints the grid on request and ties its messenger
 * subscription to the life of its view model. The constructor listens for print-token
 * RefreshRequired messages, DataContextChanged keeps a PropertyChanged handler on the current list
 * view model, and that handler drops this view's registrations once the model reports it is
 * closed.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for LocalAreaListView.xaml
    /// </summary>
    public partial class LocalAreaListView : UserControl
    {
        LocalAreaListViewModel LocalAreaListViewModel { get; set; }

        public LocalAreaListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // Only the view whose panel key equals the message's ItemKey prints, so a print
                // request reaches one open list; the title adds the folder's common name.
                if (x.ItemKey == (DataContext as PanelViewModel).Key)
                    Windows.GlobalContext.PrintTableView((TableView)LocalAreaList.View, $"{Properties.Resources.Area_Assignments_List_Report} {Properties.Resources._in} {LocalAreaListViewModel.Folder.CommonName}");
            });
                     
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (LocalAreaListViewModel != null)
                LocalAreaListViewModel.PropertyChanged -= PropertyChanged;
            LocalAreaListViewModel = (LocalAreaListViewModel)DataContext;
            
            if (LocalAreaListViewModel != null)
                LocalAreaListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LocalAreaListViewModel.IsClosed) && LocalAreaListViewModel.IsClosed)
                Messenger.Default.Unregister(this);
        }
    }
}
