/*
 * Backs the event destinations list. It prints the grid when a print message names this panel. It
 * also tracks its view model so it can drop its messenger registrations once that view model
 * closes.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows;

/// <summary>
/// Interaction logic for EventDestinationsListView.xaml
/// </summary>
public partial class EventDestinationsListView : UserControl
{
    private EventDestinationsListViewModel EventDestinationsListViewModel { get; set; }

    public EventDestinationsListView()
    {
        InitializeComponent();

        // Print support.
        Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
        {
            // Print messages reach every registered view, so only the view whose panel key matches
            // the requested item prints.
            if (x.ItemKey == ((PanelViewModel)DataContext).Key)
            {
                GlobalContext.PrintTableView(
                    ItemsList.View as TableView,
                    $"{Properties.Resources.Items_List_Report} {Properties.Resources._in} {EventDestinationsListViewModel.Folder.CommonName}",
                    false);
            }
        });

        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unhooking the previous view model stops a replaced data context from still raising this
        // view's handler.
        if (EventDestinationsListViewModel != null)
            EventDestinationsListViewModel.PropertyChanged -= PropertyChanged;
        EventDestinationsListViewModel = (EventDestinationsListViewModel)DataContext;
        if (EventDestinationsListViewModel != null)
        {
            EventDestinationsListViewModel.PropertyChanged += PropertyChanged;
        }
    }

    private void PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Unregistering removes the print handler, so a closed panel no longer answers print
        // requests.
        if (e.PropertyName == nameof(EventDestinationsListViewModel.IsClosed) && EventDestinationsListViewModel.IsClosed)
        {
            Messenger.Default.Unregister(this);
        }
    }
}
