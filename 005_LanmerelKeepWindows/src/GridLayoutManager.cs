/*
 * Builds the columns of a DevExpress grid for one of three views chosen by the Application key,
 * keeps the user's named layouts for that key on the server, and fills a drop-down with a Default
 * entry plus one entry per saved layout. LoadGridLayout fetches the stored GridLayout, rebuilds
 * the menu, then RefreshGridLayout rebuilds the fixed columns and applies the chosen layout's
 * saved XML. IsInitialized is shared state: it gates whether LoadGridLayout does anything and
 * whether a selection is written back to the server. SaveLayout stores the grid's current XML
 * under a name, writes all layouts to the server and sends RefreshRequired, which makes each
 * registered manager, this one included, reload. Unregister removes that message handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;

using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Bars;

using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class GridLayoutManager
    {
        /// <summary>
        /// Server metadata key for this user's layouts; it also picks the fixed column set, and
        /// only "GridLayout.Events", "GridLayout.PeopleList" and "GridLayout.Audit" get one.
        /// </summary>
        private readonly string Application;

        /// <summary>
        /// False until the first LoadGridLayout finishes and again after a RefreshRequired message;
        /// while false, LoadGridLayout does its work and RefreshGridLayout does not write the
        /// selection to the server.
        /// </summary>
        private bool IsInitialized { get; set; }

        private GridControl GridControl { get; set; }

        private BarSubItem LoadLayoutButton { get; set; }

        /// <summary>
        /// Starts empty so the code still has a usable object when the server holds no layouts yet.
        /// </summary>
        private GridLayout GridLayout { get; set; } = new GridLayout();

        public GridLayoutManager(string application, GridControl gridControl, BarSubItem loadLayoutButton)
        {
            Application = application;

            GridControl = gridControl;

            LoadLayoutButton = loadLayoutButton;

            // Any RefreshRequired for GridLayout, including the one SaveLayout sends, clears
            // IsInitialized first, because LoadGridLayout otherwise returns at once without
            // reloading.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.ForType == typeof(GridLayout))
                {
                    IsInitialized = false;

                    await LoadGridLayout();
                }
            });
        }

        /// <summary>
        /// loadDefault opens the Default layout instead of the last-used one named in the server's
        /// SelectedItem.
        /// </summary>
        public async Task LoadGridLayout(bool loadDefault = false)
        {
            if (!IsInitialized)
            {
                // Load the layout saved on the server...
                await LoadData();

                // Populate the load button (w/ 'Default' + save'd layouts)...
                RefreshLoadButtons();

                // Load the grid with the last layout used...
                await RefreshGridLayout(loadDefault ? Resources.Default : GridLayout.SelectedItem);

                // Set only after the first restore, so opening the last-used layout on load is not
                // written straight back to the server.
                IsInitialized = true;
            }
        }

        private async Task LoadData()
        {
            try
            {
                // Replaces the whole object, including SelectedItem, the name of the layout the
                // user last chose.
                GridLayout = await GlobalContext.Client.GetMetadataAsync<GridLayout>(GlobalContext.CurrentUser, Application);
            }
            catch (FailedOutcomeException ex)
            {
                // A 404 means the user has no saved layouts yet, so the empty GridLayout created
                // at construction is kept; any other server failure goes to the caller, so the
                // layouts stored on the server are not overwritten with the ones held here.
                if (ex.HttpStatus != System.Net.HttpStatusCode.NotFound)
                {
                    throw;
                }
            }
        }
        
        private void RefreshLoadButtons()
        {
            // Must stay an ObservableCollection<BarItem>, because RefreshGridLayout casts
            // ItemLinksSource back to that type to update the check marks.
            var itemLinks = new ObservableCollection<BarItem>();

            // [Default]
            itemLinks.Add(new BarItem
            {
                Content = Resources.Default,
                Command = new DelegateCommand(async () => await RefreshGridLayout(null)),
                IsChecked = true
            });

            // [Separator]
            itemLinks.Add(new BarItem { IsSeparator = true });

            // [Add Saved Layouts]...
            LoadLayoutButton.ItemLinksSource = itemLinks;

            // Saved layouts are listed sorted by name after the Default entry and separator; each
            // command passes its name to RefreshGridLayout, while Default passes null, which
            // RefreshGridLayout maps to Resources.Default.
            foreach (var item in GridLayout.Items.OrderBy(x => x.CommonName))
            {
                itemLinks.Add(new BarItem
                {
                    Content = item.CommonName,
                    Command = new DelegateCommand(async () => await RefreshGridLayout(item.CommonName))
                });
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch: record the selection, move the check mark, rebuild the
        /// fixed columns, add any custom columns named in the saved XML, restore that XML, then
        /// store the selection once initialized. Any exception ends in ClearMetadata instead of
        /// reaching the caller.
        /// </summary>
        private async Task RefreshGridLayout(string selectedItem = null)
        {
            try
            {
                GridLayout.SelectedItem = selectedItem ?? Resources.Default;

                // Select the given item in the load button (e.g. bold) & deselect everything else...
                var itemLinks = (ObservableCollection<BarItem>)LoadLayoutButton.ItemLinksSource;

                // When the selected name has no menu entry, for example a layout that was deleted,
                // the Default entry is checked instead; if neither is found the next line throws
                // and the catch block runs.
                var selectedLayoutButtonItem = itemLinks.SingleOrDefault(x => x.Content == GridLayout.SelectedItem) ?? itemLinks.SingleOrDefault(x => x.Content == "Default" || x.Content == "Par défaut");
                selectedLayoutButtonItem.IsChecked = true;

                foreach (var itemLink in itemLinks.Where(x => x != selectedLayoutButtonItem))
                {
                    itemLink.IsChecked = false;
                }

                // Load the layout...
                GridControl.Columns.Clear();

                // Columns are cleared first so a switch of layout does not keep custom columns
                // from the previous one; for any other Application value, only columns named in a
                // saved layout are added.
                if (Application == "GridLayout.Events")
                {
                    // Columns with Visible = false are still created so that a saved layout can
                    // show them; the custom-field pass below skips any field whose binding path
                    // matches one of these.
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Priority, FixedWidth = true, Width = 50, Binding = new Binding("Priority") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Alarm_Status, FixedWidth = true, Width = 90, Binding = new Binding("Status") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Instance_Folder, Binding = new Binding("FolderCommonName") });
                    // New grids sort newest first on this column; Mask "G" shows the general date
                    // and long time pattern.
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Occurred_On, EditSettings = new DateEditSettings { Mask = "G", MaskUseAsDisplayFormat = true }, Binding = new Binding("OccurredOnLocal"), SortOrder = ColumnSortOrder.Descending });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Floorplan, Binding = new Binding("Floorplan"), FixedWidth = true, Width = 60, CellTemplate = GridControl.FindResource("FloorplanTemplate") as DataTemplate });

                    // The camera column exists only when at least one video player plugin is
                    // loaded.
                    if (GlobalContext.VideoPlayerPlugins?.Any() ?? false)
                    {
                        GridControl.Columns.Add(new GridColumn { Header = Resources.Camera, Binding = new Binding("Camera"), FixedWidth = true, Width = 50, CellTemplate = GridControl.FindResource("CameraTemplate") as DataTemplate, Visible = GlobalContext.VideoPlayerPlugins?.Any() ?? false });
                    }

                    GridControl.Columns.Add(new GridColumn { Header = Resources.Message, Binding = new Binding("MessageLong"), CellTemplate = System.Windows.Application.Current.FindResource("MessageTemplate") as DataTemplate });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Reader, Binding = new Binding("EventData.Reader"), AllowSorting = DefaultBoolean.False });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Card_Number, Binding = new Binding("EventData.DisplayedCardNumber"), AllowSorting = DefaultBoolean.False });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Person, Binding = new Binding("EventData.Person"), AllowSorting = DefaultBoolean.False });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Event_Type, Binding = new Binding("EventType"), Visible = false });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Application, Binding = new Binding("Application"), Visible = false });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Message_Short, Binding = new Binding("MessageShort"), CellTemplate = System.Windows.Application.Current.FindResource("MessageShortTemplate") as DataTemplate, Visible = false });
                }
                else if (Application == "GridLayout.PeopleList")
                {
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Last_Name, Binding = new Binding("Surname") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.First_Name, Binding = new Binding("GivenName") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Work_Address, Binding = new Binding("OfficeAddress") } );
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Work_Email, Binding = new Binding("OfficeEmail") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Work_Phone, Binding = new Binding("OfficePhone") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Mobile_Phone, Binding = new Binding("MobilePhone") });
                    // FieldName is set explicitly to CardNumber, and the custom-field pass below
                    // skips CardNumber entries so this column is not added a second time.
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Current_Cards, Binding = new Binding { Path = new PropertyPath("BadgeNumbersCurrent") }, FieldName = "CardNumber" });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Notes, Binding = new Binding("Note") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Badge_Type, Binding = new Binding("Badge") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Home_Address, Binding = new Binding("HomeAddress"), Visible = false });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Home_Email, Binding = new Binding("HomeEmail"), Visible = false });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Home_Phone, Binding = new Binding("HomePhone"), Visible = false });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Access_Levels, Binding = new Binding("AccessLevel"), Visible = false });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Tags, Binding = new Binding("Tags") });
                }
                else if (Application == "GridLayout.Audit")
                {
                    // Audit rows bind Instance rather than FolderCommonName for the same
                    // Instance_Folder header.
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Instance_Folder, Binding = new Binding("Instance") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Occurred_On, EditSettings = new DateEditSettings { Mask = "G", MaskUseAsDisplayFormat = true }, Binding = new Binding("OccurredOn"), SortOrder = ColumnSortOrder.Descending });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Message_Short, Binding = new Binding("Event.MessageShort") });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.User, Binding = new Binding("User"), AllowSorting = DefaultBoolean.False });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Action, Binding = new Binding("EventData.Action"), AllowSorting = DefaultBoolean.False });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Display_Name, Binding = new Binding("CommonName"), AllowSorting = DefaultBoolean.False });
                    GridControl.Columns.Add(new GridColumn { Header = Resources.Type, Binding = new Binding("Type"), AllowSorting = DefaultBoolean.False });
                }

                // Apply the saved layout...
                if (GridLayout.SelectedItem != Resources.Default)
                {
					// A null result, when the named layout no longer exists, leaves only the fixed
					// columns while SelectedItem keeps the missing name.
					var layout = GridLayout.Items.SingleOrDefault(x => x.CommonName == GridLayout.SelectedItem);

                    if (layout != null)
                    {
                        // https://docs.devexpress.com/WPF/9118/data-grid/gridcontrol/gridcontrol-object-model#layouts
                        var document = XDocument.Parse(layout.Value);

                        // If grid included custom fields, then add new columns to the grid...
                        foreach (var fieldName in document.Descendants()
                                                          .Where(x => x.Attribute("name")?.Value == "FieldName")
                                                          .Where(x => !GridControl.Columns.Select(y => ((Binding)y.Binding)?.Path.Path).Contains(x.Value) && x.Value != "CardNumber") ) // This column is added above...
                        { 
                            // Header is the last dotted segment of the field, e.g.
                            // "EventData.DoorName" gives "DoorName" before AddSpacesToSentence; a
                            // date editor is used when the layout's Settings list that field, as
                            // SaveLayout records for date columns. These columns are added before
                            // the restore so its saved settings have a column to apply to.
                            GridControl.Columns.Add(new GridColumn { Header = fieldName.Value.Split('.').Last().AddSpacesToSentence(preserveAcronyms: true), Binding = new Binding(fieldName.Value), AllowSorting = DefaultBoolean.False, EditSettings = layout.Settings?.Any(x => x.FieldName == fieldName.Value) ?? false ? new DateEditSettings { Mask = "G", MaskUseAsDisplayFormat = true } : null });
                        }

                        // The XML goes through a temporary file because RestoreLayoutFromXml is
                        // called here with a file path.
                        var tempFilePath = Path.GetTempFileName();

                        document.Save(tempFilePath);
                        
                        GridControl.RestoreLayoutFromXml(tempFilePath);
                    }
                }
                
                // Only selections made after initialization, such as a choice from the menu,
                // become the stored last-used layout.
                if (IsInitialized)
                {
                    // Store last layout selected (e.g. set per 'folder')...
                    await GlobalContext.Client.SetMetadataAsync(GlobalContext.CurrentUser, Application, GridLayout, false);
                }
            }
            catch
            {
                // Every failure in this method, from XML that does not parse to the server write,
                // is handled here rather than reported to the user.
                await ClearMetadata();

                return;
            }
        }

        private async Task ClearMetadata()
        {
            // Writes the layouts held here back with no selection, so the reload opens on Default
            // and the saved layouts are kept; if the reload fails again the same way, this path
            // runs again, so a persistent failure can repeat indefinitely.
            await GlobalContext.Client.SetMetadataAsync(GlobalContext.CurrentUser, Application, new GridLayout { Items = GridLayout.Items }, false);
            await LoadGridLayout();
        }

        /// <summary>
        /// The dialog is prefilled with the current name and the existing names; a confirmed save
        /// captures the grid's XML, overwrites or adds that name, writes every layout to the server
        /// and asks all managers to reload.
        /// </summary>
        public async Task SaveLayout()
        {
            var name = GridLayout.SelectedItem;
            var items = new ObservableCollection<GridLayoutsItemViewModel>(GridLayout.Items.Select(x => new GridLayoutsItemViewModel(x)).OrderBy(x => x.CommonName));

            // Reset the name if saving 'Default' to something else...
            if (GridLayout.SelectedItem == Resources.Default)
            {
                // Default is never overwritten: a new name built from New_Grid_Layout and the
                // existing names is offered instead.
                name = GlobalContext.GetNameWithNumber(Resources.New_Grid_Layout, items.Select(x => x.CommonName));
            }

            var result = SaveAsViewModel.ShowDialog(name, items, DXImageHelper.GetImageSource("/Images/Grid/Grid_16x16.png"));
            if (result.IsSaving)
            {
                try
                {
                    SetDefaultSortIfNone();

                    // Sloppy way of removing dummy columns if we're saving a card holder layout
                    var column = GridControl.Columns.SingleOrDefault(x => Application == "GridLayout.PeopleList" && ((ColumnBase)x).FieldName == "RowData.Row.CardNumber");
                    // SingleOrDefault throws if two columns match, and that exception is reported
                    // by the catch below.
                    if (column != null)
                    {
                        GridControl.Columns.Remove(column);
                    }

                    // https://docs.devexpress.com/WPF/9118/data-grid/gridcontrol/gridcontrol-object-model#layouts
                    var tempPath = Path.GetTempFileName();
                    // The grid writes its layout to a file, which is read back as text and stored
                    // in the item's Value.
                    GridControl.SaveLayoutToXml(tempPath);

                    var layout = File.ReadAllText(tempPath);

                    // The saved name becomes the selection, so it both finds the item to update
                    // and is stored on the server as the last-used layout.
                    GridLayout.SelectedItem = result.DisplayName;

                    var clientItem = GridLayout.Items.SingleOrDefault(x => x.CommonName == GridLayout.SelectedItem);

                    // Date columns are recorded by binding path so a later restore can give
                    // re-added custom fields a date editor; OccurredOnLocal is left out because
                    // the Events column set already builds it with one.
                    var clientItemSettings = GridControl.Columns.Where(x => x.EditSettings is DateEditSettings && ((Binding)x.Binding).Path.Path != "RowData.Row.OccurredOnLocal").Select(x =>
                        new GridLayoutItemSettings { FieldName = ((Binding)x.Binding).Path.Path, Type = nameof(DateTime) });
                   
                    // Saving under an existing name replaces that layout's XML and date settings;
                    // a new name adds an entry.
                    if (clientItem != null)
                    {
                        clientItem.Value = layout;
                        clientItem.Settings = clientItemSettings;
                    }
                    else
                    {
                        GridLayout.Items.Add(new GridLayoutItem
                        {
                            CommonName = result.DisplayName,
                            Value = layout,
                            Settings = clientItemSettings
                        });
                    }

                    await GlobalContext.Client.SetMetadataAsync(GlobalContext.CurrentUser, Application, GridLayout, false);

                    // The reload this triggers rebuilds the menu with the new entry and applies
                    // the saved layout again from the server copy.
                    Messenger.Default.Send(new RefreshRequired { ForType = typeof(GridLayout) });
                }
                catch (Exception ex)
                {
                    // A failed save is shown to the user, as the Manage dialog's save does; the
                    // layout is not stored on the server.
                    GlobalContext.DisplayError(nameof(GridLayoutManager), nameof(SaveLayout), ex);
                }
            }
        }

        /// <summary>
        /// The check looks only at visible columns, so a sort on a hidden column is cleared too,
        /// and then Occurred_On, matched by its localized header, is sorted descending. Views with
        /// no such column, such as PeopleList, end with no sort at all.
        /// </summary>
        private void SetDefaultSortIfNone()
        {
            // If we don't set this to something, then saving the layout won't persist edits...
            if (GridControl.Columns.Where(x => x.Visible).All(x => ((ColumnBase)x).SortOrder == ColumnSortOrder.None))
            {
                foreach (var column in GridControl.Columns)
                {
                    ((ColumnBase)column).SortOrder = ColumnSortOrder.None;
                }

                foreach (var column in GridControl.Columns.Where(x => x.Header is string && (string)x.Header == Resources.Occurred_On))
                {
                    ((ColumnBase)column).SortOrder = ColumnSortOrder.Descending;
                }
            }
        }

        /// <summary>
        /// sender must be a FrameworkContentElement whose DataContext is a PropertyViewModel, or
        /// the cast throws. A property already bound under the "RowData.Row." prefix is not added
        /// twice; DateTime values get a date editor, which SaveLayout then records in the layout's
        /// Settings.
        /// </summary>
        public void AddColumn(object sender)
        {
            var property = (PropertyViewModel)((FrameworkContentElement)sender).DataContext;

            if (!GridControl.Columns.Any(x => ((Binding)x.Binding).Path.Path == $"RowData.Row.{property.Path}"))
            {
                GridControl.Columns.Add(new GridColumn
                {
                    Header = property.Property,
                    Binding = new Binding { Path = new PropertyPath(property.Path) },
                    AllowSorting = DefaultBoolean.False,
                    EditSettings = property.Value is DateTime ? new DateEditSettings { Mask = "G", MaskUseAsDisplayFormat = true } : null
                });
            }
        }

        /// <summary>
        /// The column is found by header text, the same Property text AddColumn uses as Header, and
        /// only the first match is removed.
        /// </summary>
        public void RemoveColumn(object sender)
        {
            var property = (PropertyViewModel)((FrameworkContentElement)sender).DataContext;

            var column = GridControl.Columns.FirstOrDefault(x => (string)x.Header == property.Property);
            if (column != null)
            {
                GridControl.Columns.Remove(column);
            }
        }

        /// <summary>
        /// Layouts are managed in a dialog for the current folder and this Application key.
        /// </summary>
        public async Task Manage()
        {
            await GridLayoutsViewModel.ShowDialog(GlobalContext.CurrentFolder, Application);
        }

        /// <summary>
        /// Removes every messenger registration held by this instance, so later saves no longer
        /// reload this grid.
        /// </summary>
        public void Unregister()
        {
            Messenger.Default.Unregister(this);
        }
    }
}
