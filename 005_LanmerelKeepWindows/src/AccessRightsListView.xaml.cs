/*
 * Shows the access-rights grid for the AccessRightsListViewModel in its DataContext and prints it
 * on request. It listens for Print messages from the messenger. It tracks the current view model
 * so it can see when that view model closes, and then unregisters from the messenger.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AccessRightsListView.xaml
    /// </summary>
    public partial class AccessRightsListView : UserControl
    {
        private AccessRightsListViewModel AccessRightsListViewModel { get; set; }

        public AccessRightsListView()
        {
            InitializeComponent();
            // A Print message is handled only when its ItemKey equals this panel's Key. The report
            // title is built from resource strings, the item's name and the folder's name.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintTableView((TableView)AccessRightsList.View, $"{Properties.Resources.Access_Rights_List_Report} {Properties.Resources.For} {AccessRightsListViewModel.Item.CommonName} {Properties.Resources._in} {AccessRightsListViewModel.Folder.CommonName}", false);
            });
            DataContextChanged += OnDataContextChanged;
        }
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is detached from the previous view model before the new one is attached,
            // so a replaced DataContext no longer raises closing events here.
            if (AccessRightsListViewModel != null)
                AccessRightsListViewModel.PropertyChanged -= PropertyChanged;
            AccessRightsListViewModel = (AccessRightsListViewModel)DataContext;
            if (AccessRightsListViewModel != null)
                AccessRightsListViewModel.PropertyChanged += PropertyChanged;
        }
        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Once the view model reports IsClosed as true, the view unregisters from every
            // message so it stops receiving print requests.
            if (e.PropertyName == nameof(AccessRightsListViewModel.IsClosed) && AccessRightsListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
