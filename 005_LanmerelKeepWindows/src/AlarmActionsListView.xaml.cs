/*
 * Code-behind for the alarm action grid. It prints the grid when a print request names its panel,
 * and it follows its view model so it can drop that registration once the panel closes. The
 * constructor registers the print handler under Tokens.Print, while DataContextChanged moves the
 * PropertyChanged subscription from the old view model to the new one.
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
    public partial class AlarmActionsListView : UserControl
    {
        AlarmActionsListViewModel AlarmActionsListViewModel { get; set; }

        public AlarmActionsListView()
        {
            InitializeComponent();

            // Only requests whose ItemKey equals this panel's key print, and the DataContext must
            // be a PanelViewModel or the cast throws.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)AlarmActionsList.View, $"{Properties.Resources.Alarm_Actions_List_Report} {Properties.Resources._in} {AlarmActionsListViewModel.Folder.CommonName}");
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old view model first stops a replaced model from still
            // reaching this control.
            if (AlarmActionsListViewModel != null)
                AlarmActionsListViewModel.PropertyChanged -= PropertyChanged;
            AlarmActionsListViewModel = (AlarmActionsListViewModel)DataContext;
            if (AlarmActionsListViewModel != null)
                AlarmActionsListViewModel.PropertyChanged += PropertyChanged;
        }

        void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PanelViewModel.IsClosed))
            {
                // When IsClosed turns true, every messenger registration of this control is
                // removed, so print requests no longer reach it.
                if (AlarmActionsListViewModel.IsClosed)
                    Messenger.Default.Unregister(this);
            }
        }
    }
}
