/*
 * Holds the list of elevator access levels for one folder. Create builds a POCO proxy through
 * ViewModelSource and sets Folder on it; Initialize calls LoadData, which fetches the folder's
 * levels through the Web API client and replaces ItemsCollection. The constructor subscribes to
 * RefreshRequired so that a change to ElevatorAccessLevelInfo items in the same folder reloads the
 * list. AddElevatorAccessLevel sends a request to open an editor document.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Lists the elevator access levels of a folder and reloads them when they change
    /// </summary>

    public class ElevatorAccessLevelsListViewModel : ListViewModel<ElevatorAccessLevelsListItemViewModel>
    {
        public ElevatorAccessLevelsListViewModel()
            : base()
        {
            //Reload data when RefreshRequired is sent for ElevatorAccessLevelInfo items
            //  in the parent Folder
            Messenger.Default.Register(this, async (RefreshRequired x) =>
            {
                // Messages for another folder or another item type are ignored.
                if (
                    x.FolderKey == Folder.Key && x.ForType == typeof(ElevatorAccessLevelInfo))
                {
                    await LoadData();
                }
            });
        }

        public static Task<ElevatorAccessLevelsListViewModel> Create(FolderInfo folder)
        {
            var result = ViewModelSource.Create(() => new ElevatorAccessLevelsListViewModel
            {
                Caption = Properties.Resources.Elevator_Access_Levels,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Mode/TouchMode_16x16.png")
            }
            );
            // Folder is set on the proxy after creation; LoadData and the refresh handler both
            // read it, so it must be set before either runs.
            result.Folder = folder;
            // Nothing here awaits, so an already completed task keeps the async factory signature.
            return Task.FromResult(result);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception e)
            {
                // Shows the text that HandleException returns, then Close takes the panel down
                // because it never loaded.
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ElevatorAccessLevelsListViewModel), nameof(Initialize))
                    , Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var elAccessLevels = await GlobalContext.Client.GetElevatorAccessLevelsAsync(Folder);
                // Clearing only after the request has returned leaves the previous items in place
                // if the fetch throws.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(elAccessLevels.Select(x => new ElevatorAccessLevelsListItemViewModel(x)));
            }
            catch (Exception e)
            {
                // After initialization, as on a messenger reload, the error is only handled and
                // the old list stays.
                if (!IsInitialized) throw e; // re-throws this exception in DataLoad so we don't improperly cache null view model
                else GlobalContext.HandleException(e, nameof(ElevatorAccessLevelsListViewModel), nameof(LoadData));
            }
        }

        public void AddElevatorAccessLevel()
        {
            // The editor view model is built only when the receiver invokes ViewModelFactory, with
            // this folder and null as arguments.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () =>
                {
                    return await ElevatorAccessLevelViewModel.Create(Folder, null);
                }
            });
        }
    }
}
