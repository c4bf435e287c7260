/*
 * Lists event types for a folder, either for one application or for every application in the
 * folder. Create sets the caption, icon, folder and optional app through ViewModelSource.
 * Initialize calls LoadData and closes the panel with a message if that first load fails. A
 * RefreshRequired message for the same folder and exactly EventTypeInfo reloads the list.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows;

/// <summary>
/// This view model represents a listview of event types.
/// </summary>
public class EventTypesListViewModel : ListViewModel<EventTypesListItemViewModel>
{
    /// <summary>
    /// Appending the app key keeps a per-application list distinct from the folder-wide one. The
    /// folder-wide list keeps the base key because App?.Key is null.
    /// </summary>
    public override string Key => base.Key + App?.Key;

    private AppInfo App { get; set; }

    public EventTypesListViewModel()
    {
        Messenger.Default.Register<RefreshRequired>(this, async x =>
        {
            if (x.FolderKey == Folder.Key && x.ForType == typeof(EventTypeInfo))
            {
                await LoadData();
            }
        });
    }

    public static Task<EventTypesListViewModel> Create(FolderInfo folder, AppInfo app = null)
    {
        // With an app, the caption gets the For text and the app's name appended. Without one, it
        // is just the Event_Definitions text.
        return Task.FromResult(ViewModelSource.Create(() => new EventTypesListViewModel
        {
            Caption = $"{Properties.Resources.Event_Definitions}{(app != null ? $" {Properties.Resources.For} {app.CommonName}" : string.Empty)}",
            CaptionImage = DXImageHelper.GetImageSource("Images/Toolbox Items/Subreport_16x16.png"),
            Folder = folder,
            App = app
        }));
    }

    #region Initializers

    protected override async Task Initialize()
    {
        try
        {
            await LoadData();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EventTypesListViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            Close();
        }
    }

    #endregion

    #region Methods

    public async Task LoadData()
    {
        try
        {
            // Clearing happens before the awaits, so a failed load leaves the list empty or
            // holding only the applications read so far.
            ItemsCollection.Clear();

            if (App is not null)
            {
                var eventTypesList = await GlobalContext.Client.GetEventTypesAsync(App);

                ItemsCollection.AddRange(eventTypesList.Select(x => new EventTypesListItemViewModel(x, App.CommonName)));
            }
            else
            {
                // Without an app, each application is queried in turn and its rows are appended,
                // tagged with that application's name.
                var appsList = await GlobalContext.Client.GetAppsAsync(Folder);

                foreach (var app in appsList)
                {
                    var eventTypesList = await GlobalContext.Client.GetEventTypesAsync(app);

                    ItemsCollection.AddRange(eventTypesList.Select(x => new EventTypesListItemViewModel(x, app.CommonName)));
                }
            }
        }
        catch (Exception ex)
        {
            if (!IsInitialized)
            {
                throw;
            }

            GlobalContext.HandleException(ex, nameof(EventTypesListViewModel), nameof(LoadData));
        }
    }

    public void Applications()
    {
        // Both the document key and the list come from GlobalContext.CurrentFolder, not from this
        // list's Folder.
        Messenger.Default.Send(new ShowDocumentRequest
        {
            Key = nameof(ApplicationsListViewModel) + GlobalContext.CurrentFolder.Key,
            ViewModelFactory = async () => await ApplicationsListViewModel.Create(GlobalContext.CurrentFolder)
        });
    }
    
    #endregion
}
