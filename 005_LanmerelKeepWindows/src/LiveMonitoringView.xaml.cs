/*
 * Hosts the live monitoring event grid, wiring it to its LiveMonitoringViewModel and to a
 * GridLayoutManager that loads, saves and edits column layouts. The view follows its DataContext:
 * it subscribes to the current view model's PropertyChanged, reapplies the priority filter when
 * Priority changes, and unregisters from the messenger and the layout manager once IsClosed
 * becomes true. A print request sent through the messenger is honoured only when its key matches
 * this panel. Right-clicking a data row fetches the message's connected objects from the server
 * and builds a context menu combining their behaviours with the message's own.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public partial class LiveMonitoringView : UserControl
    {
        /// <summary>
        /// Key passed to every GridLayoutManager this view creates.
        /// </summary>
        private const string APPLICATION = "GridLayout.Events";
        
        public LiveMonitoringView()
        {
            InitializeComponent();
            // Each instance of this view registers for the same Print token, so a print message
            // reaches all of them and only the panel whose key matches prints; the registration
            // lasts until the view is closed.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
                        {
                            // DataContext is cast to PanelViewModel here, so it must be one
                            // whenever a print message arrives.
                            if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                            {
                                GlobalContext.PrintTableView(TableView, Properties.Resources.Live_Monitoring_Report + " " + Properties.Resources._in + " " +
                                          LiveMonitoringViewModel.Folder.CommonName);
                            }
                        });
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Assumes the new DataContext is a LiveMonitoringViewModel or null; the PropertyChanged handler
        /// moves from the old view model to the new one.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the previous view model first so it no longer drives this view and a
            // second subscription is never added to the same object.
            if (LiveMonitoringViewModel != null)
                LiveMonitoringViewModel.PropertyChanged -= PropertyChanged;
            LiveMonitoringViewModel = (LiveMonitoringViewModel) DataContext;
            if (LiveMonitoringViewModel != null)
            {
                LiveMonitoringViewModel.PropertyChanged += PropertyChanged;
            }
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the transition to closed matters; the value is re-read because the event
            // carries just the property name.
            if (e.PropertyName == nameof(LiveMonitoringViewModel.IsClosed) && LiveMonitoringViewModel.IsClosed)
            {
                // Drops every messenger registration held by this view, including the print
                // handler.
                Messenger.Default.Unregister(this);
                // The null check covers a view closed before its Loaded handler ever created the
                // manager.
                GridLayoutManager?.Unregister();
            }
            if (e.PropertyName == nameof(LiveMonitoringViewModel.Priority))
            {
                SetPriority();
            }
        }

        private LiveMonitoringViewModel LiveMonitoringViewModel { get; set; }                  
        
        private GridLayoutManager GridLayoutManager { get; set; }
        
        /// <summary>
        /// Being async void, its failures surface only through this try block, which shows them in
        /// a message box.
        /// </summary>
        private async void LiveMonitoringLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The layout manager is made once per view; the stored layout is loaded only
                // when the view-model is not yet initialized.
                if (GridLayoutManager == null)
                    GridLayoutManager = new GridLayoutManager(APPLICATION, GridControl, LoadLayoutButton);

                // Relies on DataContext having already set LiveMonitoringViewModel by the time the
                // view loads.
                if (!LiveMonitoringViewModel.IsInitialized)
                {
                    await GridLayoutManager.LoadGridLayout();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(LiveMonitoringView), nameof(LiveMonitoringLoaded)),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Column, layout and manage commands forward to GridLayoutManager, which exists only after
        /// the view has loaded.
        /// </summary>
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

        private void SetPriority()
        {
            // FixedFilter applies on top of any user filter, so rows below the chosen Priority
            // stay hidden; for example Priority 3 keeps messages of priority 3 and higher.
            GridControl.FixedFilter = new BinaryOperator("Priority", LiveMonitoringViewModel.Priority, BinaryOperatorType.GreaterOrEqual);
        }

        
        private async void GridControlMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var gridControl = (GridControl) sender;
            // Resolves the row under the pointer; clicks on empty space or on group headers are
            // rejected by the next check.
            var rowHandle = gridControl.View.GetRowHandleByMouseEventArgs(e);
            if (rowHandle != GridControl.InvalidRowHandle && !gridControl.IsGroupRowHandle(rowHandle))
            {
                try
                {
                    // The grid's rows must be EventMessageViewModel objects, otherwise this cast
                    // throws into the catch below.
                    var eventMessage = (EventMessageViewModel) ((RowData) gridControl.View
                        .GetRowElementByRowHandle(rowHandle).DataContext).Row;
                    // The menu is built only after the connected objects arrive from the server.
                    var connectedObjects = await GlobalContext.Client.GetConnectedObjectsAsync(eventMessage.Item);
                    var popupMenu = new PopupMenu {Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint};

                    foreach (var dto in connectedObjects)
                    {
                        // Create behaviours for the connected objects

                        var connectedObjectBehavior = new ObjectBehavior
                        {
                            Object = dto, Folder = dto is EventTypeInfo
                                ? LiveMonitoringViewModel.Folder
                                : null
                        };
                        // Folder is set only for EventTypeInfo objects, so other connected objects
                        // load their behaviour without the monitoring folder.
                        connectedObjectBehavior.LoadObjectBehavior();

                        // Create a parent item with the name/icon of the connected object

                        var texture = new BarSubItem
                        {
                            Content = dto.CommonName,
                            Glyph = dto.GetImageForType()
                        };

                        // Add the contents of the popup from the connected object's behavior

                        foreach (IBarItem barItem in connectedObjectBehavior.PopupMenu.Items)
                        {
                            // Each behaviour item is placed under a submenu named and iconed after
                            // its connected object.
                            texture.Items.Add(barItem);
                        }

                        // Add the whole shebang to this connected objects popup

                        popupMenu.Items.Add(texture);
                    }

                    // If there are any connected object behavious, add separator

                    if (popupMenu.Items.Any())
                    {
                        // The separator goes in only when at least one connected object produced a
                        // submenu, so it never sits alone at the top.
                        popupMenu.Items.Add(new BarItemSeparator());
                    }

                    // Create the event message behavior

                    var messageBehavior = new ObjectBehavior
                    {
                        Object = eventMessage,
                        Folder = LiveMonitoringViewModel.Folder
                    };
                    messageBehavior.LoadObjectBehavior();

                    // Add the contents of the popup from the event message behavior

                    foreach (IBarItem barItem in messageBehavior.PopupMenu.Items)
                    {
                        popupMenu.Items.Add(barItem);
                    }

                    // Opens at the mouse point chosen in Placement, with the grid as its owner.
                    popupMenu.ShowPopup(gridControl);
                }
                catch (Exception ex)
                {
                    // Failures here are passed to HandleException but, unlike the Loaded handler,
                    // no message box is shown.
                    GlobalContext.HandleException(ex, nameof (LiveMonitoringView), nameof (GridControlMouseRightButtonUp));
                }
            }
        }

        private void GridControlSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Enabled when at least one selected row is an event message; any other selection, or
            // none, disables it.
            BulkAcknowledge.IsEnabled =
                GridControl.SelectedItems.OfType<EventMessageViewModel>().Any();
        }
    }
}
