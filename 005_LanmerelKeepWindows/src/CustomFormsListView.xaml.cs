/*
 * Code-behind for the custom-form grid: it prints the grid on a print request for its panel. It
 * unregisters from the messenger once its view model closes, and follows DataContext changes to
 * keep one PropertyChanged subscription.
 */
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Mvvm;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class CustomFormsListView : UserControl
    {
        private CustomFormsListViewModel CustomFormsListViewModel { get; set; }

        public CustomFormsListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                // The report title joins two resource strings with the folder's CommonName, so the
                // view model must be set before printing.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key) GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)CustomFormsList.View, Properties.Resources.Custom_Forms_List_Report + " " + Properties.Resources._in + " " + CustomFormsListViewModel.Folder.CommonName);
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old view model stops its closing from unregistering this view
            // after the DataContext has moved on.
            if (CustomFormsListViewModel != null)
                CustomFormsListViewModel.PropertyChanged -= PropertyChanged;
            CustomFormsListViewModel = (CustomFormsListViewModel)DataContext;
            if (CustomFormsListViewModel != null)
                CustomFormsListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CustomFormsListViewModel.IsClosed))
            {
                if (CustomFormsListViewModel.IsClosed)
                {
                    // Removes every messenger registration of this view, the print handler
                    // included.
                    Messenger.Default.Unregister(this);
                }
            }
        }
    }
}
