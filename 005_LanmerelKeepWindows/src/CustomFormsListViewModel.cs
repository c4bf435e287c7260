/*
 * Lists a folder's generic records of type "CustomForm". Initialize loads them once and closes the
 * view if that first load fails. Later RefreshRequired messages about custom forms in the same
 * folder reload the list. AddCustomForm asks for an editor to be opened.
 */
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class CustomFormsListViewModel: ListViewModel<CustomFormListItemViewModel>
    {
        public CustomFormsListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // All three must match, so refreshes for other generic types or other folders are
                // ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "CustomForm")
                {
                    try
                    {
                        await LoadData();
                    }
                    catch (Exception ex)
                    {
                        // LoadData only rethrows before initialization, so this catch covers a
                        // refresh that arrives before the first load has finished.
                        GlobalContext.HandleException(ex, nameof(CustomFormsListViewModel), nameof(LoadData));
                    }
                }
            });
        }

        public static Task<CustomFormsListViewModel> Create(FolderInfo folder)
        {
            var output = ViewModelSource.Create(() => new CustomFormsListViewModel { Caption = Resources.Custom_Forms, CaptionImage = DXImageHelper.GetImageSource("/Images/Data/RenameDataSource_16x16.png") });
            output.Folder = folder;

            return Task.FromResult(output);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.HandleException("CustomFormsListViewModel", "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var generic = await GlobalContext.Client.GetGenericsAsync(Folder, "CustomForm");
                ItemsCollection.Clear();
                // The list is cleared and rebuilt, so rows for deleted forms disappear.
                ItemsCollection.AddRange(generic.Select(x => new CustomFormListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization the error propagates to the caller; afterwards it is only
                // logged and the previous rows remain.
                if (!IsInitialized) throw ex;

                ex.HandleException("CustomFormsListViewModel", "LoadData");
            }
        }

        public void AddCustomForm()
        {
            // The editor is created later by whoever handles the request, for this list's Folder
            // and with null as its second argument.
            Messenger.Default.Send(new ShowDocumentRequest() { ViewModelFactory = async () => { return await CustomFormViewModel.Create(Folder, null); } });
        }
    }
}
