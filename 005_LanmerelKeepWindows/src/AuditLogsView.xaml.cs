/*
 * Code-behind for the audit log grid that wires printing, context menus, paged loading and saved
 * column layouts to the AuditLogsViewModel held in DataContext. The constructor subscribes to
 * print messages and to DataContext changes, and each new context is stored in AuditLogViewModel.
 * When that view model reports IsClosed, the view drops its messenger registration and unregisters
 * the layout manager. The Loaded handler creates the GridLayoutManager, which the column and
 * layout menu handlers then use, so those handlers depend on Loaded having run first.
 * Right-clicking builds a menu from objects fetched from the server, and scrolling to the end asks
 * the view model for more rows.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AuditLogView.xaml
    /// </summary>
    public partial class AuditLogsView : UserControl
    {
        private const string APPLICATION = "GridLayout.Audit";

        public AuditLogsView()
        {
            InitializeComponent();
            // Print messages reach every registered view, so the ItemKey check limits printing to
            // the panel whose key matches. The report title is the localized label plus the folder
            // name.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
                {
                    GlobalContext.PrintTableView((TableView)AuditLogsList.View, Properties.Resources.Audit_Logs_Report + " " + Properties.Resources._in + " " + ((AuditLogsViewModel)this.DataContext).Folder.CommonName);
                }
            });
            this.DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Builds a context menu with one submenu per object connected to the clicked event, then a
        /// separator, then the event's own actions. Because the method is async void, exceptions
        /// from the server call or the casts must be caught here.
        /// </summary>
        private async void GridControlMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var grid = (GridControl)sender;

            var rowHandle = grid.View.GetRowHandleByMouseEventArgs(e);
            // Clicks on empty space or on group rows produce no menu.
            if (rowHandle != GridControl.InvalidRowHandle && !grid.IsGroupRowHandle(rowHandle))
            {
                try
                {
                    var eventMessage = (AuditLogItemViewModel)((RowData)grid.View.GetRowElementByRowHandle(rowHandle).DataContext).Row;
                    var objects = await GlobalContext.Client.GetConnectedObjectsAsync(eventMessage.Event);

                    var popupMenu = new PopupMenu();
                    popupMenu.Placement = PlacementMode.MousePoint;
                    foreach (var item in objects)
                    {
                        var behavior = new ObjectBehavior { Object = item };

                        // Event types are folder-local, so the present folder is passed along
                        behavior.Folder = item is EventTypeInfo ? AuditLogViewModel.Folder : null;

                        // LoadObjectBehavior fills behavior.PopupMenu, whose items are then moved
                        // into this object's submenu.
                        behavior.LoadObjectBehavior();

                        var subMenu = new BarSubItem
                        {
                            Content = item.CommonName,
                            Glyph = GlobalContext.GetImageForType(item)
                        };
                        foreach (var behaviorItem in behavior.PopupMenu.Items)
                        {
                            subMenu.Items.Add(behaviorItem);
                        }
                        popupMenu.Items.Add(subMenu);
                    }

                    // The separator is added only when at least one connected object produced a
                    // submenu.
                    if (popupMenu.Items.Any())
                    {
                        popupMenu.Items.Add(new BarItemSeparator());
                    }

                    var eventBehavior = new ObjectBehavior { Object = eventMessage, Folder = AuditLogViewModel.Folder };
                    eventBehavior.LoadObjectBehavior();
                    foreach (var item in eventBehavior.PopupMenu.Items)
                    {
                        popupMenu.Items.Add(item);
                    }

                    popupMenu.ShowPopup(grid);
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, "EventHistoryView", "GridControlMouseRightButtonUp");
                }
            }
        }

        private async void GridControlScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Paging fires only at the very end of the list. With VerticalOffset 120 and
            // ViewportHeight 30, bottom is 150, and data loads only if ExtentHeight is exactly
            // 150; the cast truncates any fraction. A zero offset skips loading, so a list that
            // fits without scrolling does not page.
            var bottom = (int)(e.VerticalOffset + e.ViewportHeight);
            if (e.VerticalOffset != 0 && e.ExtentHeight == bottom)
            {
                await ((AuditLogsViewModel)this.DataContext).LoadData(bottom);
            }
        }

        #region Grid Layout

        private AuditLogsViewModel AuditLogViewModel { get; set; }

        private GridLayoutManager GridLayoutManager { get; set; }

        private async void AuditLogLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The layout manager is created once per view, so a reattached view does not
                // register it twice; the stored layout is loaded only on the first load.
                if (this.GridLayoutManager == null)
                    this.GridLayoutManager = new GridLayoutManager(APPLICATION, this.AuditLogsList, this.LoadLayoutButton);

                if (!this.AuditLogViewModel.IsInitialized)
                {
                    var h = ((AuditLogsViewModel)this.DataContext);
                    await this.GridLayoutManager.LoadGridLayout();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user in a modal box with the text returned by
                // HandleException.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "AuditLogLoaded", "AuditLogLoaded"), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.AuditLogViewModel != null)
                this.AuditLogViewModel.PropertyChanged -= PropertyChanged;
            // The cast throws if DataContext is some other type, and a null DataContext leaves no
            // handler attached.
            this.AuditLogViewModel = (AuditLogsViewModel)this.DataContext;
            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (this.AuditLogViewModel != null)
                this.AuditLogViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Closing the view model unregisters this view from the messenger, which ends print
            // handling, and unregisters the layout manager. The null check covers a view closed
            // before Loaded created the manager.
            if (e.PropertyName == "IsClosed" && this.AuditLogViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
                this.GridLayoutManager?.Unregister();
            }
        }

        /// <summary>
        /// These menu handlers use the manager created in AuditLogLoaded and assume it already
        /// exists.
        /// </summary>
        private void AddColumn(object sender, ItemClickEventArgs e)
        {
            this.GridLayoutManager.AddColumn(sender);
        }

        private void RemoveColumn(object sender, ItemClickEventArgs e)
        {
            this.GridLayoutManager.RemoveColumn(sender);
        }

        private async void SaveLayout(object sender, ItemClickEventArgs e)
        {
            await this.GridLayoutManager.SaveLayout();
        }

        private async void Manage(object sender, ItemClickEventArgs e)
        {
            await this.GridLayoutManager.Manage();
        }

        #endregion Grid Layout
    }
}
