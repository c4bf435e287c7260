/*
 * Shows the floorplan list grid and prints it, titled with the folder name, when a Print message
 * carries this panel's key. The messenger registration is dropped once the view model reports it
 * is closed. The PropertyChanged handler is moved to each new DataContext.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows {

    public partial class ViewFloorplansListView : UserControl
    {
        private ViewFloorplansListViewModel ViewFloorplansListViewModel { get; set; }
        public ViewFloorplansListView() {
            InitializeComponent();
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // Every registered view receives each Print message, so only the one whose panel
                // key matches prints.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)ViewFloorplansList.View,
                    $"{Properties.Resources.View_Floorplans_List_Report} {Properties.Resources._in} {ViewFloorplansListViewModel.Folder.CommonName}");
                }
            });
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is detached from the old view model first, so a replaced context stops
            // driving this view.
            if (ViewFloorplansListViewModel != null)
                ViewFloorplansListViewModel.PropertyChanged -= PropertyChanged;
            ViewFloorplansListViewModel = (ViewFloorplansListViewModel)DataContext;
            if (ViewFloorplansListViewModel != null)
                ViewFloorplansListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewFloorplansListViewModel.IsClosed) )
            {
                if (ViewFloorplansListViewModel.IsClosed)
                {
                    Messenger.Default.Unregister(this);
                }
            }
        }
    }
}
