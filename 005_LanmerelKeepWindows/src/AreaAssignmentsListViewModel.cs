/*
 * Loads the area assignments of one folder from the web API client into the list's item
 * collection. It reloads whenever a RefreshRequired message names that folder and the
 * AreaAssignmentInfo type. Create builds the instance and assigns the folder, and Initialize
 * performs the first load, showing any failure in a message box and closing. AddAreaAssignment
 * asks, by message, for a new document whose view model is created for the same folder.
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
    public class AreaAssignmentsListViewModel : ListViewModel<AreaAssignmentsListItemViewModel>
    {
        public AreaAssignmentsListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(AreaAssignmentInfo))
                {
                    await LoadData();
                }
            });
        }

        public static Task<AreaAssignmentsListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource.Create returns a generated subclass whose virtual properties raise
            // change notifications. The folder is set after creation, and the result is wrapped in
            // a completed task to fit an asynchronous factory signature.
            var ViewModel = ViewModelSource.Create(() => new AreaAssignmentsListViewModel
            {
                Caption = Properties.Resources.Area_Assignments,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Spreadsheet/AllowUsersToEditRanges_16x16.png")
            });

            ViewModel.Folder = folder;

            return Task.FromResult(ViewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "AreaAssignmentsListViewModel", "Initialize"),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.GetAreaAssignmentInfoAsync(Folder);
                // The list is cleared only after the fetch completes, so the previous rows stay
                // visible during the request and remain if the request fails.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(items.Select(x => new AreaAssignmentsListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization completes the error is rethrown for Initialize to report
                // and close; afterwards it is only passed to HandleException, whose result is
                // discarded.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, "AreaAssignmentsListViewModel", "LoadData");
            }
        }

        public void AddAreaAssignment()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await AreaAssignmentViewModel.Create(Folder, null)
            });
        }
    }
}
