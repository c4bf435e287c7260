/*
 * Ties the applications grid to printing. A print message for this panel's key prints the grid
 * with a title built from the folder name. The control follows DataContext changes so that one
 * PropertyChanged subscription stays on its current view model, and through it the control removes
 * all its messenger registrations after the panel reports IsClosed.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Mvvm;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public partial class ApplicationsListView : UserControl
    {
		ApplicationsListViewModel ApplicationsListViewModel { get; set; }

        public ApplicationsListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
			{
                // ItemKey is compared with the key of the DataContext cast to PanelViewModel, so a
                // print message reaches only the panel it names.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)ApplicationsList.View, $"{Properties.Resources.Applications_List_Report} {Properties.Resources._in} {ApplicationsListViewModel.Folder.CommonName}");
			});

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model loses this handler before the new DataContext is taken, which may
            // be null.
            if (ApplicationsListViewModel != null)
                ApplicationsListViewModel.PropertyChanged -= PropertyChanged;
            ApplicationsListViewModel = (ApplicationsListViewModel)DataContext;
            if (ApplicationsListViewModel != null)
                ApplicationsListViewModel.PropertyChanged += PropertyChanged;
        }

		void PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(PanelViewModel.IsClosed))
            {
				if (ApplicationsListViewModel.IsClosed)
					Messenger.Default.Unregister(this);
            }
		}
    }
}
