/*
 * Backs the event types list. A print message whose item key equals this panel's key prints the
 * grid, titled with the folder name. Once the view model reports IsClosed, the view drops its
 * messenger registrations.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows;

/// <summary>
/// Interaction logic for EventTypesListView.xaml
/// </summary>
public partial class EventTypesListView : UserControl
{
    private EventTypesListViewModel EventTypesListViewModel { get; set; }

    public EventTypesListView()
    {
        InitializeComponent();

        // Print support.
        Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
        {
            // Every registered view receives each print message, and the key check picks the one
            // panel asked to print.
            if (x.ItemKey == ((PanelViewModel)DataContext).Key)
            {
                GlobalContext.PrintTableView(
                    EventTypesList.View as TableView,
                    $"{Properties.Resources.Event_Types_List_Report} {Properties.Resources._in} {EventTypesListViewModel.Folder.CommonName}",
                    false);
            }
        });

        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The old view model is unhooked first, so only the current data context can trigger the
        // unregister.
        if (EventTypesListViewModel != null)
            EventTypesListViewModel.PropertyChanged -= PropertyChanged;
        EventTypesListViewModel = (EventTypesListViewModel)DataContext;
        if (EventTypesListViewModel != null)
            EventTypesListViewModel.PropertyChanged += PropertyChanged;
    }

    private void PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(EventTypesListViewModel.IsClosed) && EventTypesListViewModel.IsClosed)
        {
            Messenger.Default.Unregister(this);
        }
    }
}
