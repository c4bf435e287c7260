/*
 * Holds the badge types of one folder for a list panel, loading them through the shared client and
 * reloading when a RefreshRequired message names the same folder and BadgeTypeInfo. Create builds
 * the model and sets Folder, and Initialize does the first load. Errors in that first load show a
 * message box and close the panel, while errors in later loads only go to the shared handler.
 */
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class BadgeTypesListViewModel : ListViewModel<BadgeTypesListItemViewModel>
    {
        public BadgeTypesListViewModel()
        {
            // Folder.Key is read only when a message arrives, so Folder must be set before any
            // refresh is handled.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BadgeTypeInfo))
                    await LoadData();
            });
        }

        public static Task<BadgeTypesListViewModel> Create(FolderInfo folder)
        {
            var badgeTypesListVM = ViewModelSource.Create(() =>
                new BadgeTypesListViewModel()
                {
                    Caption = Properties.Resources.Badge_Types,
                    CaptionImage = DXImageHelper.GetImageSource("/Images/Mail/EditContact_16x16.png"),
                });

            badgeTypesListVM.Folder = folder;
            return Task.FromResult(badgeTypesListVM);
        }


        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(BadgeTypesListViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var badgeTypes = await GlobalContext.Client.GetBadgeTypesAsync(Folder);
                // The list is cleared only after the fetch returns, so a failed call leaves the
                // current rows in place.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(badgeTypes.Select(x => new BadgeTypesListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization the error is passed up so Initialize can report it and
                // close the panel; afterwards it is handled here and the list keeps its old
                // content.
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(BadgeTypesListViewModel), nameof(LoadData));
            }
        }

        public void AddBadgeType()
        {
            // The factory is deferred, so BadgeTypeViewModel.Create is called only when the
            // request is handled, with null for the badge type.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await BadgeTypeViewModel.Create(Folder, null)
            });
        }
    }
}
