/*
 * Code-behind for the event history grid. The constructor subscribes to print requests through the
 * messenger and tracks the view model through DataContextChanged. When the view model reports
 * IsClosed, the messenger registration and the grid layout manager are released. On load it
 * creates the layout manager and may restore the saved layout, and the toolbar handlers forward to
 * that manager. Right-clicking a row builds a context menu from the row's connected objects and
 * the event itself, and scrolling to the bottom loads more events.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using Lanmerel.Keep.WebApi.Model;
using DXMessageBox = DevExpress.Xpf.Core.DXMessageBox;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for EventHistoryView.xaml
    /// </summary>
    public partial class EventHistoryView : UserControl
    {
        /// <summary>
        /// Passed as the first argument to GridLayoutManager when the layout manager is created on
        /// load.
        /// </summary>
        const string APPLICATION = "GridLayout.Events";

        private EventHistoryViewModel EventHistoryViewModel { get; set; }
        private GridLayoutManager GridLayoutManager { get; set; }

        public EventHistoryView()
        {
            InitializeComponent();
            // Print requests are broadcast under Tokens.Print, and only one whose ItemKey matches
            // this panel's Key is handled, so other open panels ignore it.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, async x =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    // When not all events are loaded, the user chooses: Yes loads everything
                    // before printing, No prints only what is loaded, and Cancel, which is also
                    // the default, aborts. When all events are already loaded, No is assumed and
                    // printing goes straight ahead.
                    var result = !EventHistoryViewModel.IsAllEventsLoaded ? 
                        DXMessageBox.Show(Properties.Resources.This_page_does_not_contain_all_available_items_Would_you_like_to_load_a_maximum_of_10000_events_for_printing,
                            Properties.Resources.Print,MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk,MessageBoxResult.Cancel) :
                        MessageBoxResult.No;

                    if (result != MessageBoxResult.Cancel)
                    {
                        LoadingDecorator.IsSplashScreenShown = true;
                        try
                        {
                            if (result == MessageBoxResult.Yes)
                                await EventHistoryViewModel.LoadAllData();

                            // The report title joins the report caption, the word for "in" and the
                            // folder's CommonName, separated by spaces.
                            GlobalContext.PrintTableView((TableView)GridControl.View,
                                      Properties.Resources.Event_History_Report + " " + Properties.Resources._in + " " + EventHistoryViewModel.Folder.CommonName);
                        }
                        catch (Exception ex)
                        {
                            GlobalContext.DisplayError(nameof(EventHistoryView), nameof(Tokens.Print), ex);
                        }
                        finally
                        {
                            // Runs even if loading or printing throws, so the splash screen is
                            // always hidden.
                            LoadingDecorator.IsSplashScreenShown = false;
                        }
                    }
                    
                }
            });

            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// The handler is detached from the previous view model before it is attached to the new
        /// one, so a replaced view model no longer drives this view.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (EventHistoryViewModel != null)
                EventHistoryViewModel.PropertyChanged -= PropertyChanged;
            EventHistoryViewModel = (EventHistoryViewModel)DataContext;
            if (EventHistoryViewModel != null)
                EventHistoryViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Once the panel is closed, every messenger registration for this view is dropped so
            // print requests stop reaching it. The layout manager is released too; the null check
            // covers a view that never loaded.
            if (e.PropertyName == nameof(EventHistoryViewModel.IsClosed) && EventHistoryViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
                GridLayoutManager?.Unregister();
            }
        }

        private async void EventHistoryLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The layout manager is created once per view; the stored layout is loaded only
                // when the view model is not yet initialized.
                if (GridLayoutManager == null)
                    GridLayoutManager = new GridLayoutManager(APPLICATION, GridControl, LoadLayoutButton);

                if (!EventHistoryViewModel.IsInitialized)
                {
                    await GridLayoutManager.LoadGridLayout();
                }
            }
            catch (Exception ex)
            {
                // Load failures are shown in a message box with the text returned by
                // HandleException, because an exception left to escape an async void handler would
                // not be observed by any caller.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EventHistoryView), nameof(EventHistoryLoaded)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AddColumn(object sender, ItemClickEventArgs e)
        {
            GridLayoutManager.AddColumn(sender);
        }

        private void RemoveColumn(object sender, ItemClickEventArgs e)
        {
            GridLayoutManager.RemoveColumn(sender);
        }

        private async void SaveLayout(object sender, ItemClickEventArgs e)
        {
            await GridLayoutManager.SaveLayout();
        }

        private async void Manage(object sender, ItemClickEventArgs e)
        {
            await GridLayoutManager.Manage();
        }

        private async void GridControlMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var gridControl = (GridControl)sender;
            var rowHandle = gridControl.View.GetRowHandleByMouseEventArgs(e);
            
            // Clicks outside any row and clicks on group rows produce no menu; only data rows are
            // handled.
            if (rowHandle != GridControl.InvalidRowHandle && !gridControl.IsGroupRowHandle(rowHandle))
            {
                try
                {
                    var rowElement = gridControl.View.GetRowElementByRowHandle(rowHandle);
                    // The row element's data context is RowData, and its Row is the
                    // EventMessageViewModel of the clicked line.
                    var eventMessage = (EventMessageViewModel)((RowData)rowElement.DataContext).Row;

                    // Objects connected to the event's Item are fetched from the client, and each
                    // one becomes a submenu labelled with its CommonName and its type image.
                    var connectedObjects = await GlobalContext.Client.GetConnectedObjectsAsync(eventMessage.Item);

                    var popupMenu = new PopupMenu();
                    popupMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;

                    foreach (var keepObject in connectedObjects)
                    {
                        var objectBehavior = new ObjectBehavior {Object = keepObject};

                        // Only EventTypeInfo objects receive the current folder; other connected
                        // objects get a null folder.
                        objectBehavior.Folder = keepObject is EventTypeInfo ? EventHistoryViewModel.Folder : null;
                        objectBehavior.LoadObjectBehavior();

                        var subItem = new BarSubItem
                        {
                            Content = keepObject.CommonName,
                            Glyph = GlobalContext.GetImageForType(keepObject)
                        };

                        foreach (var item in objectBehavior.PopupMenu.Items)
                        {
                            subItem.Items.Add(item);
                        }

                        popupMenu.Items.Add(subItem);
                    }

                    // The separator is added only when at least one connected-object submenu
                    // exists, so it splits those submenus from the event's own actions that
                    // follow.
                    if (popupMenu.Items.Any())
                        popupMenu.Items.Add(new BarItemSeparator());

                    var objectBehaviorForEvent = new ObjectBehavior {Object = eventMessage, Folder = EventHistoryViewModel.Folder };
                    objectBehaviorForEvent.LoadObjectBehavior();
                    
                    foreach (var item in objectBehaviorForEvent.PopupMenu.Items)
                    {
                        popupMenu.Items.Add(item);
                    }
  
                    popupMenu.ShowPopup(gridControl);
                }
                catch (System.Exception ex)
                {
                    // The message returned by HandleException is not used here, so a failure
                    // simply leaves no menu shown.
                    GlobalContext.HandleException(ex, nameof(EventHistoryView), nameof(GridControlMouseRightButtonUp));
                }
            }
               
        }

        private async void GridControlScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Example: an offset of 400 with a viewport of 200 gives bottomEdge 600. When
            // ExtentHeight is also 600, the grid sits at its end and LoadData(600) is called. A
            // zero offset is skipped, so a list that is shown at the top does not trigger loading.
            var bottomEdge = (int)(e.VerticalOffset + e.ViewportHeight);
            if (e.VerticalOffset != 0 && e.ExtentHeight == bottomEdge && !EventHistoryViewModel.IsAllEventsLoaded)
            {
                await ((EventHistoryViewModel)GridControl.DataContext).LoadData(bottomEdge);
            } 
        }

        private void GridControlSelectedItemChanged(object sender,
             DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            // Bulk acknowledge is enabled only while at least one selected item is an
            // EventMessageViewModel.
            BulkAcknowledge.IsEnabled = GridControl.SelectedItems.OfType<EventMessageViewModel>().Any();
        }
    }

}
